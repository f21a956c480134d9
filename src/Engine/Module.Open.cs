/*
 * Recognizes an image file by its first sector, or for one kind its last, and wraps it in the
 * matching DecodeState. OpenImage opens the file and Detect tries each signature in a fixed order,
 * handing the stream to the state it builds. Opened then records that state and type in the
 * FaultInfo, with ErrorCode naming what the caller must still supply. A failed or non-image result
 * disposes the stream and closes the image. Further entry points open a VDI chain, attach a key to
 * an encrypted qcow, guess a geometry, and put a flat base under a redolog.
 */
using System;
using System.IO;
using System.Text;

namespace Storage
{
	internal static partial class Module
	{
		/// <summary>
		/// Opens an image file of any kind the engine reads; flag 1 opens it read-only. 0 with
		/// ErrorCode 0: readable; 0 with another ErrorCode: it needs a password, geometry or a
		/// base file first; StatusNotImage: no image (ErrorCode UnreadableKind: a kind that
		/// cannot be read); StatusSettingsFile: a text file that may list disks.
		/// </summary>
		public static int OpenImage(FaultInfo image, NativeString path, int flag)
		{
			InitializeImage(image);
			string name = path.ToString();
			FileStream stream = OpenFile(name, flag);
			if (stream == null)
			{
				return StatusCannotOpen;
			}
			int status;
			try
			{
				// Any exception from a malformed file becomes StatusFailed and takes the cleanup
				// below.
				status = Detect(image, stream, name, flag);
			}
			catch (Exception)
			{
				status = StatusFailed;
			}
			// On failure, or when no state took the stream over, the stream is disposed here.
			if (status != 0 || image.Context == null)
			{
				stream.Dispose();
				CloseImage(image);
			}
			return status;
		}

		private static int Detect(FaultInfo image, FileStream stream, string path, int flag)
		{
			byte[] head = new byte[512];
			// The checks below run in order and the first match wins, so a signature tested early
			// takes precedence.
			BlockImageState.ReadFile(stream, 0, head, 0, 512);
			string text = Encoding.ASCII.GetString(head);
			if (BitConverter.ToUInt32(head, 0) == VmdkSparseExtent.Magic)
			{
				VmdkSparseExtent extent = new VmdkSparseExtent(stream);
				if (!extent.Open(head))
				{
					return StatusFailed;
				}
				// An extent with no embedded descriptor gets a one-line one: a read-write sparse
				// extent covering the whole sector count.
				string descriptor = extent.Descriptor ?? "RW " + extent.Geometry.SectorCount + " SPARSE \"\"";
				// Compressed extents open as TypeVmdk, which GetImageFlags does not count as
				// rewritable.
				return OpenVmdk(image, descriptor, path, extent, flag, extent.Compressed ? TypeVmdk : TypeVmdkSparse);
			}
			if (text.StartsWith("# Disk DescriptorFile"))
			{
				stream.Position = 0;
				// Reads at most 1 MB of descriptor text. The stream is then closed, and VmdkState
				// receives only the text and the file's folder.
				string descriptor = Encoding.ASCII.GetString(new BinaryReader(stream).ReadBytes((int)Math.Min(stream.Length, 1 << 20)));
				stream.Dispose();
				return OpenVmdk(image, descriptor, path, null, flag, TypeVmdk);
			}
			if (head[0] == 'Q' && head[1] == 'F' && head[2] == 'I' && head[3] == 0xfb)
			{
				QcowState qcow = new QcowState(stream);
				// A qcow over a backing file is one whose parent the engine does not open.
				if (Bytes.Big32(head, 4) != 1 || Bytes.Big64(head, 8) != 0 || !qcow.Open(head))
				{
					return Unreadable(image);
				}
				// An encrypted image opens with NeedsPassword; OpenEncryptedImage then supplies
				// the key.
				return Opened(image, qcow, TypeQcow, qcow.Encrypted ? NeedsPassword : 0);
			}
			if (BitConverter.ToUInt32(head, 64) == VdiState.Signature)
			{
				VdiState vdi = new VdiState(stream);
				// ImageKind 2 opens as fixed and lower kinds as dynamic; kinds above 2 are refused
				// as unreadable.
				if (BitConverter.ToUInt32(head, 68) != 0x00010001 || !vdi.Open(head) || vdi.ImageKind > 2)
				{
					return Unreadable(image);
				}
				return Opened(image, vdi, vdi.ImageKind == 2 ? TypeVdiFixed : TypeVdiDynamic, 0);
			}
			if (text.StartsWith("conectix"))
			{
				VhdState vhd = new VhdState(stream);
				if (Bytes.Big32(head, 60) != 3 || !vhd.Open(head))
				{
					return Unreadable(image);
				}
				return Opened(image, vhd, TypeVhdDynamic, 0);
			}
			// No leading signature matched, so the last 512 bytes are checked. A footer there that
			// ReadFooter reports as kind 2 is read as a raw file from offset 0.
			byte[] footer = new byte[512];
			BlockImageState.ReadFile(stream, stream.Length - 512, footer, 0, 512);
			if (stream.Length >= 1024 && Bytes.Ascii(footer, 0, 8) == "conectix")
			{
				DiskInfo geometry = default(DiskInfo);
				if (VhdState.ReadFooter(footer, ref geometry) != 2)
				{
					return Unreadable(image);
				}
				return Opened(image, new RawFileState(stream, 0, geometry), TypeVhdFixed, 0);
			}
			string magic = Bytes.Ascii(head, 0, 16);
			if (magic == ParallelsState.OldMagic || magic == ParallelsState.NewMagic)
			{
				ParallelsState parallels = new ParallelsState(stream);
				return parallels.Open(head) ? Opened(image, parallels, TypeParallels, 0) : Unreadable(image);
			}
			if (Bytes.Ascii(head, 0, 32) == BochsState.Magic)
			{
				BochsState bochs = new BochsState(stream);
				if (Bytes.Ascii(head, 32, 16) != "Redolog" || !bochs.Open(head))
				{
					return Unreadable(image);
				}
				return Opened(image, bochs, TypeBochs, NeedsBochsGeometry);
			}
			if (BitConverter.ToUInt32(head, 0) == BochsSparseState.Magic)
			{
				BochsSparseState sparse = new BochsSparseState(stream);
				return sparse.Open(head) ? Opened(image, sparse, TypeBochsSparse, NeedsBochsGeometry) : Unreadable(image);
			}
			// Text beginning with '<' after whitespace is reported as a possible settings file and
			// is not opened.
			if (text.TrimStart().StartsWith("<"))
			{
				return StatusSettingsFile;
			}
			return StatusNotImage;
		}

		private static int OpenVmdk(FaultInfo image, string descriptor, string path, VmdkSparseExtent file, int flag, uint type)
		{
			VmdkState vmdk = new VmdkState();
			int status = vmdk.Open(descriptor, Path.GetDirectoryName(path), file, flag);
			if (status == UnreadableKind)
			{
				vmdk.Close();
				return Unreadable(image);
			}
			string parentPath;
			// The parent named by parentFileNameHint is opened read-only through OpenImage, so any
			// detected kind can serve as parent. Path.Combine returns the hint unchanged when it
			// is absolute, which is the form CreateDifference writes.
			if (status == 0 && vmdk.Values.TryGetValue("parentFileNameHint", out parentPath))
			{
				FaultInfo parent = CreateImage();
				TextBuffer parentName = new TextBuffer(Path.Combine(Path.GetDirectoryName(path), parentPath), TextBuffer.LegacyCodePage);
				status = OpenImage(parent, parentName.Data, 1);
				if (status == 0)
				{
					vmdk.SetParent((DecodeState)parent.Context);
				}
			}
			// Any failure here, the parent's included, is reported as StatusFailed rather than its
			// own code.
			if (status != 0)
			{
				vmdk.Close();
				return StatusFailed;
			}
			return Opened(image, vmdk, type, 0);
		}

		private static int Opened(FaultInfo image, DecodeState state, uint type, int errorCode)
		{
			image.Context = state;
			image.ImageType = type;
			state.ImageType = type;
			image.ErrorCode = errorCode;
			// An ErrorCode already set, such as NeedsPassword, takes precedence. Only when none is
			// set are missing heads or sectors per track flagged.
			if (errorCode == 0 && (state.Geometry.Heads == 0 || state.Geometry.SectorsPerTrack == 0))
			{
				image.ErrorCode = NeedsGeometry;
			}
			return 0;
		}

		private static int Unreadable(FaultInfo image)
		{
			image.ErrorCode = UnreadableKind;
			return StatusNotImage;
		}

		/// <summary>
		/// Opens a differencing VDI over its parents, nearest first; the last one holds all it reads.
		/// </summary>
		public static int OpenImageChain(FaultInfo image, NativeString path, int flag, uint parentCount, ElementSpan parents)
		{
			InitializeImage(image);
			VdiState child = null;
			BlockImageState last = null;
			// Index -1 is the child, opened with flag; the parents follow read-only, nearest
			// first. Each file becomes the Parent of the one before it, giving child, parent 0,
			// parent 1 and so on.
			for (int i = -1; i < (int)parentCount; i++)
			{
				string name = (i < 0 ? path : parents.Items[parents.Offset + i]).ToString();
				FileStream stream = OpenFile(name, i < 0 ? flag : 1);
				VdiState vdi = stream == null ? null : new VdiState(stream);
				byte[] head = vdi == null ? null : vdi.ReadBytes(0, 512);
				// Every file must be a VDI; one failure disposes its stream, closes the child and
				// fails the whole chain.
				if (vdi == null || BitConverter.ToUInt32(head, 64) != VdiState.Signature || !vdi.Open(head))
				{
					if (stream != null)
					{
						stream.Dispose();
					}
					if (child != null)
					{
						child.Close();
					}
					return StatusFailed;
				}
				if (last == null)
				{
					child = vdi;
				}
				else
				{
					last.Parent = vdi;
				}
				last = vdi;
			}
			return Opened(image, child, child.ImageKind == 2 ? TypeVdiFixed : TypeVdiDynamic, 0);
		}

		/// <summary>
		/// Opens an encrypted qcow image with its key.
		/// </summary>
		public static int OpenEncryptedImage(FaultInfo image, NativeString path, int flag, NativeString key, int keyLength)
		{
			int status = OpenImage(image, path, flag);
			QcowState qcow = image.Context as QcowState;
			if (status != 0 || qcow == null || !qcow.Encrypted)
			{
				CloseImage(image);
				return StatusFailed;
			}
			qcow.SetKey(key.ToArray(keyLength));
			// ErrorCode becomes NeedsGeometry whatever the header holds, so the caller supplies
			// geometry next.
			image.ErrorCode = NeedsGeometry;
			return 0;
		}

		/// <summary>
		/// The heads and sectors per track the image holds or, where it holds none, a guess.
		/// </summary>
		public static void GuessGeometry(DecodeState state, ref DiskInfo info)
		{
			info = state.Geometry;
			if (info.Heads == 0 || info.SectorsPerTrack == 0)
			{
				// Above 1024 × 16 × 63 = 1,032,192 sectors the guess is 255 heads, else 16. For
				// example, 2,000,000 sectors give 255 heads and 63 sectors per track.
				info.Heads = info.SectorCount > 1024u * 16 * 63 ? 255u : 16u;
				info.SectorsPerTrack = 63;
			}
		}

		public static int NeedsBaseImage(DecodeState state)
		{
			BochsState bochs = state as BochsState;
			return bochs != null && bochs.NeedsBase ? 1 : 0;
		}

		/// <summary>
		/// Opens the flat image that an undoable Bochs redolog lies over.
		/// </summary>
		public static int OpenBaseImage(DecodeState state, NativeString path)
		{
			FileStream stream = OpenFile(path.ToString(), 1);
			if (stream == null)
			{
				return StatusFailed;
			}
			// The base is read as a flat file from offset 0 with the redolog's geometry; state
			// must be a BochsState or the cast throws.
			DiskInfo geometry = state.Geometry;
			((BochsState)state).Parent = new RawFileState(stream, 0, geometry);
			return 0;
		}
	}
}

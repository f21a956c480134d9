using System;
using System.IO;

namespace Storage
{
	/// <summary>
	/// The conversion engine: opens images of every kind the wizard offers, reads their
	/// sectors and writes them out in another format.
	/// </summary>
	internal static partial class Module
	{
		// OpenImage's answers
		public const int StatusNotImage = -210;
		public const int StatusCannotOpen = -201;
		public const int StatusSettingsFile = -203;
		public const int StatusFailed = -1;

		// FaultInfo.ErrorCode after an open
		public const int UnreadableKind = 17;
		public const int NeedsPassword = 1;
		public const int NeedsGeometry = 2;
		public const int NeedsBochsGeometry = 3;

		// FaultInfo.ImageType
		public const uint TypeVmdkSparse = 0;
		public const uint TypeVmdk = 1;
		public const uint TypeVhdFixed = 2;
		public const uint TypeParallels = 3;
		public const uint TypeBochs = 4;
		public const uint TypeBochsSparse = 5;
		public const uint TypeVdiFixed = 6;
		public const uint TypeRawFile = 7;
		public const uint TypeBlank = 8;
		public const uint TypeVhdDynamic = 9;
		public const uint TypeDevice = 10;
		public const uint TypeVdiDynamic = 14;
		public const uint TypeQcow = 18;
		public const uint TypeNone = uint.MaxValue;

		public static FaultInfo CreateImage()
		{
			return new FaultInfo();
		}

		public static void InitializeImage(FaultInfo image)
		{
			image.ErrorCode = 0;
			image.ImageType = TypeNone;
			image.Context = null;
		}

		public static void CloseImage(FaultInfo image)
		{
			DecodeState state = image.Context as DecodeState;
			if (state != null)
			{
				state.Close();
			}
			image.Context = null;
		}

		/// <summary>
		/// Lets go of an image, a reader or a segment; an image still open is closed.
		/// </summary>
		public static void Release(object handle)
		{
			FaultInfo image = handle as FaultInfo;
			if (image != null)
			{
				CloseImage(image);
			}
		}




		/// <summary>
		/// Opens the drive of that name, read-only, with the geometry it reports.
		/// </summary>
		public static int OpenDevice(FaultInfo image, object device, NativeString name, int flag)
		{
			InitializeImage(image);
			HostDrive drive = (HostDrive)device;
			Stream stream;
			try
			{
				stream = drive.Open(name.ToString());
			}
			catch (Exception)
			{
				stream = null;
			}
			if (stream == null)
			{
				return StatusCannotOpen;
			}
			image.Context = new RawFileState(stream, 0, drive.Geometry(stream));
			image.ImageType = TypeDevice;
			return 0;
		}

		/// <summary>The drive of the host, or null where there is none.</summary>
		public static object FindDevice()
		{
			return HostDrive.Find();
		}

		/// <summary>
		/// Opens a file of no known kind as a disk that starts offset bytes in.
		/// </summary>
		public static int OpenRawImage(FaultInfo image, NativeString path, int flag, uint offset, ref DiskInfo geometry)
		{
			InitializeImage(image);
			if (geometry.SectorCount == 0 || geometry.SectorSize == 0)
			{
				return StatusFailed;
			}
			FileStream stream = OpenFile(path.ToString(), flag);
			if (stream == null)
			{
				return StatusCannotOpen;
			}
			if ((ulong)offset + (ulong)geometry.SectorCount * geometry.SectorSize > (ulong)stream.Length)
			{
				stream.Dispose();
				return StatusFailed;
			}
			image.Context = new RawFileState(stream, offset, geometry);
			image.ImageType = TypeRawFile;
			return 0;
		}

		/// <summary>
		/// Makes the image a new blank disk of the given size, all zeros.
		/// </summary>
		public static void CreateBlankImage(FaultInfo image, ref DiskInfo geometry)
		{
			BlankImageState state = new BlankImageState();
			state.Geometry = geometry;
			image.Context = state;
			image.ImageType = TypeBlank;
			image.ErrorCode = 0;
		}

		public static void ReadDiskInfo(FaultInfo image, ref DiskInfo info)
		{
			info = ((DecodeState)image.Context).Geometry;
		}

		public static void WriteDiskInfo(DecodeState state, ref DiskInfo info)
		{
			state.Geometry = info;
		}


		public static void SetGeometry(DecodeState state, uint heads, uint sectorsPerTrack)
		{
			state.Geometry.Heads = heads;
			state.Geometry.SectorsPerTrack = sectorsPerTrack;
		}



		/// <summary>
		/// Hands on the image that a LoadContext holds.
		/// </summary>
		public static FaultInfo ExtractImage(LoadContext context)
		{
			FaultInfo image = context.Image;
			context.Image = null;
			return image;
		}

		public static SectorReader CreateReader(FaultInfo image, Segment unused)
		{
			return new SectorReader((DecodeState)image.Context, unused);
		}

		public static void CloseReader(SectorReader reader)
		{
		}

		public static void LoadText(ref TextBuffer text, NativeString value)
		{
			text.Data = value;
			text.ByteLength = (uint)value.Length;
		}

		public static int GetFileLength(NativeString path, ref long length)
		{
			FileInfo file = new FileInfo(path.ToString());
			if (!file.Exists)
			{
				return 0;
			}
			length = file.Length;
			return 1;
		}

		public static void InitStringBuffer(ref StringBuffer buffer, BufferPointer storage, uint offset, uint capacity)
		{
			buffer.Buffer = BufferPointer.AddOffset(ref storage, (int)offset);
			buffer.Capacity = capacity;
		}

		/// <summary>
		/// Writes path, taken from the folder of the file basePath names, into result.
		/// </summary>
		public static int ResolvePath(ref TextBuffer path, ref TextBuffer basePath, ref StringBuffer work, ref StringBuffer result)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(basePath.GetString()));
			string full = Path.GetFullPath(Path.Combine(folder, path.GetString()));
			return PutString(full, ref result);
		}

		public static int CheckPath(ref StringBuffer buffer)
		{
			return File.Exists(BufferPointer.ToSlice(ref buffer.Buffer).ToString()) ? 1 : 0;
		}

		private static int PutString(string text, ref StringBuffer buffer)
		{
			TextBuffer encoded = new TextBuffer(text, TextBuffer.LegacyCodePage);
			if (encoded.ByteLength + 1 > buffer.Capacity)
			{
				return 0;
			}
			BufferPointer.CopyInto(ref encoded.Data, ref buffer.Buffer, (int)encoded.ByteLength + 1);
			return 1;
		}

		/// <summary>
		/// Opens a file read-only (flag 1) or for writing; null when it cannot be opened.
		/// </summary>
		internal static FileStream OpenFile(string path, int flag)
		{
			try
			{
				if (flag == 1)
				{
					return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
				return new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}

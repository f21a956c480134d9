using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Storage
{
	internal static partial class Module
	{
		private static TextBuffer resultText;

		public static ref TextBuffer GetResultText()
		{
			return ref resultText;
		}

		public static Segment CreateSegment()
		{
			return new Segment();
		}

		public static void ClearSegment(Segment segment)
		{
			segment.Offset = 0;
			segment.Entries = new SegmentEntry[0];
			segment.Unused.Clear();
		}

		public static void ReleaseSegment(Segment segment)
		{
			ClearSegment(segment);
		}

		/// <summary>
		/// Fills the segment from the image's MBR: an entry for each partition, its Position set
		/// where a FAT12, FAT16 or FAT32 file system is understood, whose free clusters become
		/// unused runs. Fails (-1) only when the image cannot be read.
		/// </summary>
		public static int FillSegment(Segment segment, FaultInfo image)
		{
			DecodeState disk = (DecodeState)image.Context;
			byte[] sector = new byte[512];
			if (!disk.Read(0, 1, sector, 0))
			{
				return StatusFailed;
			}
			List<SegmentEntry> entries = new List<SegmentEntry>();
			if (sector[510] == 0x55 && sector[511] == 0xaa)
			{
				for (int i = 0; i < 4; i++)
				{
					int entry = 446 + i * 16;
					uint start = BitConverter.ToUInt32(sector, entry + 8);
					if (sector[entry + 4] == 0 || BitConverter.ToUInt32(sector, entry + 12) == 0)
					{
						continue;
					}
					SegmentEntry found = new SegmentEntry();
					found.Position = ReadFat(disk, start, segment.Unused) ? start : uint.MaxValue;
					entries.Add(found);
				}
			}
			segment.Entries = entries.ToArray();
			segment.Offset = (uint)entries.Count;
			segment.Unused.Sort((a, b) => a.Start.CompareTo(b.Start));
			return 0;
		}

		/// <summary>Adds the free clusters of the FAT file system at start to unused; false when there is none.</summary>
		private static bool ReadFat(DecodeState disk, uint start, List<SectorRange> unused)
		{
			byte[] boot = new byte[512];
			if (!disk.Read(start, 1, boot, 0) || boot[510] != 0x55 || boot[511] != 0xaa || BitConverter.ToUInt16(boot, 11) != 512)
			{
				return false;
			}
			uint clusterSectors = boot[13];
			uint reserved = BitConverter.ToUInt16(boot, 14);
			uint fats = boot[16];
			uint rootSectors = (BitConverter.ToUInt16(boot, 17) * 32u + 511) / 512;
			uint total = BitConverter.ToUInt16(boot, 19) != 0 ? BitConverter.ToUInt16(boot, 19) : BitConverter.ToUInt32(boot, 32);
			uint fatSectors = BitConverter.ToUInt16(boot, 22) != 0 ? BitConverter.ToUInt16(boot, 22) : BitConverter.ToUInt32(boot, 36);
			uint dataStart = reserved + fats * fatSectors + rootSectors;
			if (clusterSectors == 0 || (clusterSectors & (clusterSectors - 1)) != 0 || fats == 0 || fatSectors == 0 || total <= dataStart)
			{
				return false;
			}
			uint clusters = (total - dataStart) / clusterSectors;
			int bits = clusters < 4085 ? 12 : clusters < 65525 ? 16 : 32;
			byte[] fat = new byte[fatSectors * 512];
			if (!disk.Read(start + reserved, fatSectors, fat, 0) || (ulong)(clusters + 2) * (ulong)bits / 8 > (ulong)fat.Length)
			{
				return false;
			}
			for (uint cluster = 2; cluster < clusters + 2; cluster++)
			{
				uint value;
				if (bits == 12)
				{
					ushort pair = BitConverter.ToUInt16(fat, (int)(cluster * 3 / 2));
					value = (uint)((cluster & 1) != 0 ? pair >> 4 : pair & 0xfff);
				}
				else
				{
					value = bits == 16 ? BitConverter.ToUInt16(fat, (int)cluster * 2) : BitConverter.ToUInt32(fat, (int)cluster * 4) & 0x0fffffff;
				}
				if (value == 0)
				{
					ulong first = start + dataStart + (ulong)(cluster - 2) * clusterSectors;
					int last = unused.Count - 1;
					if (last >= 0 && unused[last].Start + unused[last].Count == first)
					{
						unused[last] = new SectorRange { Start = unused[last].Start, Count = unused[last].Count + clusterSectors };
					}
					else
					{
						unused.Add(new SectorRange { Start = first, Count = clusterSectors });
					}
				}
			}
			return true;
		}

		/// <summary>
		/// 1 for the images that can be rewritten in place without what they do not use: those of
		/// the image tool (types 0, 9 and 14, with no parent) and a qcow (18, never over a parent), with no key.
		/// </summary>
		public static int CanTrim(FaultInfo image)
		{
			return (GetImageFlags((DecodeState)image.Context) == 0 || image.ImageType == TypeQcow) && image.ErrorCode != NeedsPassword ? 1 : 0;
		}

		/// <summary>The segment of the image's unused space; count is the number of file systems understood.</summary>
		public static Segment CreateTrimSegment(FaultInfo image, ref int status, ref uint count)
		{
			Segment segment = CreateSegment();
			status = FillSegment(segment, image);
			if (status != 0)
			{
				return null;
			}
			count = 0;
			foreach (SegmentEntry entry in segment.Entries)
			{
				count += entry.Position != uint.MaxValue ? 1u : 0u;
			}
			return segment;
		}

		/// <summary>
		/// A file of the image's name in a folder beside it (a VMDK names itself inside), to be put in its place.
		/// </summary>
		private static OperationStatus Rewrite(NativeString path)
		{
			OperationStatus status = new OperationStatus();
			status.TargetPath = path.ToString();
			string folder = Path.Combine(Path.GetDirectoryName(status.TargetPath), ".garvetra");
			try
			{
				Directory.CreateDirectory(folder);
				status.TemporaryPath = Path.Combine(folder, Path.GetFileName(status.TargetPath));
			}
			catch (IOException)
			{
				status.TemporaryPath = null;
			}
			return status;
		}

		/// <summary>Writes the image anew, in its own format, to the status's temporary file; failure without one.</summary>
		private static int Rewrite(ref OperationStatus status, FaultInfo image, SectorReader reader, ReadCallback progress, object parameter)
		{
			if (status.TemporaryPath == null)
			{
				return StatusFailed;
			}
			NativeString temporary = new TextBuffer(status.TemporaryPath, TextBuffer.LegacyCodePage).Data;
			int result = StatusFailed;
			switch (image.ImageType)
			{
			case TypeVmdkSparse:
				VmdkState vmdk = (VmdkState)image.Context;
				string adapter;
				string version;
				uint hardware;
				Table table = CreateTable(1u);
				table.PartList[0].Length = vmdk.Geometry.SectorCount;
				vmdk.Values.TryGetValue("ddb.adapterType", out adapter);
				table.Revision = (uint)Math.Max(0, Array.IndexOf(adapterTypes, adapter));
				table.Padding = vmdk.Values.TryGetValue("ddb.virtualHWVersion", out version) && uint.TryParse(version, out hardware) && hardware >= 3 ? Math.Min(4, hardware - 3) : 1;
				result = ConvertToVmware(temporary, image, reader, progress, parameter, table);
				break;
			case TypeVhdDynamic:
				VhdState vhd = (VhdState)image.Context;
				result = WriteVhd(status.TemporaryPath, vhd.Geometry, vhd.Geometry.SectorCount, reader, progress, parameter, 0, vhd.BlockSize);
				break;
			case TypeVdiDynamic:
				result = ConvertToVirtualBox(temporary, image, reader, progress, parameter, new ImageOptions());
				break;
			case TypeQcow:
				result = ConvertToQemuQcow(temporary, image, reader, progress, parameter, 0, default(NativeString));
				break;
			}
			if (result == 0)
			{
				KeepIdentity(image, status.TemporaryPath);
			}
			return result;
		}

		/// <summary>
		/// Gives the rewritten file what the image it replaces is known by, which a new image does
		/// not have: the VMDK's CID, the VHD's footer (creator, size, unique id), the VDI's text and UUIDs.
		/// </summary>
		private static void KeepIdentity(FaultInfo image, string path)
		{
			using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
			{
				string cid;
				if (image.ImageType == TypeVmdkSparse && ((VmdkState)image.Context).Values.TryGetValue("CID", out cid))
				{
					byte[] descriptor = new byte[20 * 512];
					BlockImageState.ReadFile(file, 512, descriptor, 0, descriptor.Length);
					string text = Regex.Replace(Encoding.ASCII.GetString(descriptor), "^CID=\\w*", "CID=" + cid, RegexOptions.Multiline);
					WriteAt(file, 512, Encoding.ASCII.GetBytes(text.PadRight(descriptor.Length, '\0')), 0, descriptor.Length);
				}
				else if (image.ImageType == TypeVhdDynamic)
				{
					byte[] footer = ((VhdState)image.Context).ReadBytes(0, 512);
					WriteAt(file, 0, footer, 0, 512);
					WriteAt(file, file.Length - 512, footer, 0, 512);
				}
				else if (image.ImageType == TypeVdiDynamic)
				{
					byte[] header = ((VdiState)image.Context).ReadBytes(0, 512);
					WriteAt(file, 0, header, 0, 64);
					WriteAt(file, 392, header, 392, 32);
				}
			}
		}

		public static int RestoreType0(NativeString path, FaultInfo source, SectorReader reader, ref Type0RestoreState state, ReadCallback progress, object parameter)
		{
			state.Status = Rewrite(path);
			return Rewrite(ref state.Status, source, reader, progress, parameter);
		}

		public static int RestoreType9(NativeString path, FaultInfo source, SectorReader reader, ref Type9RestoreState state, ReadCallback progress, object parameter)
		{
			state.Status = Rewrite(path);
			return Rewrite(ref state.Status, source, reader, progress, parameter);
		}

		public static int RestoreType14(NativeString path, FaultInfo source, SectorReader reader, ref Type14RestoreState state, ReadCallback progress, object parameter)
		{
			state.Status = Rewrite(path);
			return Rewrite(ref state.Status, source, reader, progress, parameter);
		}

		public static int RestoreType18(NativeString path, FaultInfo source, SectorReader reader, ref Type18RestoreState state, ReadCallback progress, object parameter)
		{
			state.Status = Rewrite(path);
			return Rewrite(ref state.Status, source, reader, progress, parameter);
		}

		/// <summary>Puts the rewritten file in place of the image; result names it.</summary>
		private static void Commit(ref OperationStatus status, ref TextBuffer result)
		{
			File.Delete(status.TargetPath);
			File.Move(status.TemporaryPath, status.TargetPath);
			RemoveFolder(status.TemporaryPath);
			result = new TextBuffer(status.TargetPath, TextBuffer.LegacyCodePage);
		}

		private static void Discard(ref OperationStatus status)
		{
			if (status.TemporaryPath != null)
			{
				File.Delete(status.TemporaryPath);
				RemoveFolder(status.TemporaryPath);
				status.TemporaryPath = null;
			}
		}

		/// <summary>Removes the folder of the rewritten file when nothing else is left in it.</summary>
		private static void RemoveFolder(string temporaryPath)
		{
			string folder = Path.GetDirectoryName(temporaryPath);
			if (Directory.GetFileSystemEntries(folder).Length == 0)
			{
				Directory.Delete(folder);
			}
		}

		public static void CommitType0(ref Type0RestoreState state, ref TextBuffer result) { Commit(ref state.Status, ref result); }

		public static void CommitType9(ref Type9RestoreState state, ref TextBuffer result) { Commit(ref state.Status, ref result); }

		public static void CommitType14(ref Type14RestoreState state, ref TextBuffer result) { Commit(ref state.Status, ref result); }

		public static void CommitType18(ref Type18RestoreState state, ref TextBuffer result) { Commit(ref state.Status, ref result); }

		public static void DiscardType0(ref Type0RestoreState state) { Discard(ref state.Status); }

		public static void DiscardType9(ref Type9RestoreState state) { Discard(ref state.Status); }

		public static void DiscardType14(ref Type14RestoreState state) { Discard(ref state.Status); }

		public static void DiscardType18(ref Type18RestoreState state) { Discard(ref state.Status); }
	}
}

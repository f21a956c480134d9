using System;
using System.IO;

namespace Storage
{
	internal static partial class Module
	{
		/// <summary>Sectors read and written at a time, and between two progress reports.</summary>
		private const uint ChunkSectors = 2048;

		/// <summary>Writes count sectors from sector on, held in data.</summary>
		private delegate void SectorWriter(ulong sector, uint count, byte[] data);

		public static int CheckBasicConvertible(ref DiskInfo info)
		{
			if (info.SectorCount == 0 || info.SectorSize == 0)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>VMDK holds any disk of 512-byte sectors.</summary>
		public static int CheckAdapterConversion(ref DiskInfo info)
		{
			return CheckBasicConvertible(ref info) != 0 || info.SectorSize != 512 ? -1 : 0;
		}

		public static int CheckVersionBlockSizeConversion(ref DiskInfo info)
		{
			return CheckWholeGeometry(ref info, MaximumVhdSectors);
		}

		public static int CheckVersionConversion(ref DiskInfo info)
		{
			return CheckWholeGeometry(ref info, MaximumVhdSectors);
		}

		public static int CheckVirtualBoxConvertible(ref DiskInfo info)
		{
			return CheckAdapterConversion(ref info);
		}

		/// <summary>
		/// -1 when the format cannot hold the disk, 0 when its size is a whole number of
		/// cylinders of its heads and sectors, 1 when it must grow or shrink to one.
		/// </summary>
		private static int CheckWholeGeometry(ref DiskInfo info, ulong maximumSectors)
		{
			if (CheckAdapterConversion(ref info) != 0 || info.Heads == 0 || info.SectorsPerTrack == 0 || info.SectorCount > maximumSectors)
			{
				return -1;
			}
			return info.SectorCount % (info.Heads * info.SectorsPerTrack) == 0 ? 0 : 1;
		}

		/// <summary>
		/// The sector count of whole cylinders: increased (option 0) or decreased (option 1) to fit.
		/// </summary>
		private static ulong FitGeometry(DiskInfo info, int option)
		{
			ulong cylinder = (ulong)info.Heads * info.SectorsPerTrack;
			ulong cylinders = (option & 1) == 0 ? (info.SectorCount + cylinder - 1) / cylinder : info.SectorCount / cylinder;
			return Math.Max(1, cylinders) * cylinder;
		}

		/// <summary>The heads and sectors per track that VirtualPC gives a disk of this size.</summary>
		public static void ComputeGeometry(long byteLength, ref DiskInfo info)
		{
			ulong cylinders;
			ComputeVhdGeometry((ulong)byteLength / 512, out cylinders, out info.Heads, out info.SectorsPerTrack);
		}

		private const ulong MaximumVhdSectors = 65535ul * 16 * 255;

		private static void ComputeVhdGeometry(ulong sectors, out ulong cylinders, out uint heads, out uint sectorsPerTrack)
		{
			sectors = Math.Min(sectors, MaximumVhdSectors);
			ulong cylindersTimesHeads;
			if (sectors >= 65535ul * 16 * 63)
			{
				sectorsPerTrack = 255;
				heads = 16;
			}
			else
			{
				sectorsPerTrack = 17;
				cylindersTimesHeads = sectors / sectorsPerTrack;
				heads = (uint)Math.Max(4, (cylindersTimesHeads + 1023) / 1024);
				if (cylindersTimesHeads >= heads * 1024ul || heads > 16)
				{
					sectorsPerTrack = 31;
					heads = 16;
				}
				if (sectors / sectorsPerTrack >= heads * 1024ul)
				{
					sectorsPerTrack = 63;
					heads = 16;
				}
			}
			cylinders = sectors / sectorsPerTrack / heads;
		}

		public static void InitDiskGeometry(long byteLength, ref DiskInfo info)
		{
			info.Heads = 16;
			info.SectorsPerTrack = 63;
		}

		/// <summary>A new blank disk: IDE gets 16 heads, SCSI the heads VMware gives its size.</summary>
		public static void BuildAdapterHeader(long byteLength, uint adapter, ref DiskInfo info)
		{
			info.Heads = adapter == 0 ? 16u : byteLength < 1L << 30 ? 64u : byteLength < 2L << 30 ? 128u : 255u;
			info.SectorsPerTrack = adapter == 0 || info.Heads == 255 ? 63u : 32u;
		}

		/// <summary>A new blank disk: the VirtualPC geometry, its size grown to whole cylinders.</summary>
		public static void BuildVersionBlockSizeHeader(long byteLength, ref DiskInfo info)
		{
			ComputeGeometry(byteLength, ref info);
			info.SectorCount = (uint)FitGeometry(info, 0);
		}

		public static void BuildVersionHeader(long byteLength, ref DiskInfo info)
		{
			BuildVersionBlockSizeHeader(byteLength, ref info);
		}

		public static Table CreateTable(uint partCount)
		{
			Table table = new Table();
			table.PartList = new TablePart[partCount];
			for (uint index = 0; index < partCount; index++)
			{
				table.PartList[index].FileName = new BufferPointer(260u);
			}
			return table;
		}

		public static uint GetPartCount(uint sectorCount, uint partSectors)
		{
			if (partSectors == 0)
			{
				return 1;
			}
			return Math.Max(1u, (uint)(((ulong)sectorCount + partSectors - 1) / partSectors));
		}

		public static void FreeSettings(object settings)
		{
		}

		/// <summary>
		/// Writes every sector of the source, one after another, to a plain file.
		/// </summary>
		public static int ConvertToPlainImage(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter)
		{
			DiskInfo info = default(DiskInfo);
			ReadDiskInfo(source, ref info);
			FileStream output = CreateOutput(path.ToString());
			if (output == null)
			{
				return StatusFailed;
			}
			int result;
			using (output)
			{
				result = CopySectors(reader, info.SectorCount, ChunkSectors, progress, parameter, delegate(ulong sector, uint count, byte[] data)
				{
					output.Write(data, 0, (int)(count * info.SectorSize));
				});
			}
			return FinishOutput(path.ToString(), result);
		}

		/// <summary>
		/// Reads sectorCount sectors through the reader and hands them to write, chunkSectors at a
		/// time, reporting progress at every megabyte: 0 done, 1 stopped by the callback, -1 failed.
		/// </summary>
		private static int CopySectors(SectorReader reader, ulong sectorCount, uint chunkSectors, ReadCallback progress, object parameter, SectorWriter write)
		{
			uint sectorSize = reader.Geometry.SectorSize;
			byte[] buffer = new byte[chunkSectors * sectorSize];
			try
			{
				for (ulong sector = 0; sector < sectorCount; )
				{
					uint count = (uint)Math.Min(chunkSectors, sectorCount - sector);
					if (!reader.Read(sector, count, buffer, 0))
					{
						return StatusFailed;
					}
					write(sector, count, buffer);
					sector += count;
					if ((sector % ChunkSectors < count || sector == sectorCount) && progress((uint)sector, (uint)sectorCount, parameter) == 0)
					{
						return 1;
					}
				}
			}
			catch (IOException)
			{
				return StatusFailed;
			}
			return 0;
		}

		/// <summary>Set while the image tool decompresses: growing formats then write every block.</summary>
		[ThreadStatic]
		private static bool allocateAll;

		/// <summary>Whether a growing format leaves out a block of these bytes: one of zeros, unless every block is written.</summary>
		internal static bool SkipBlock(byte[] data, int length)
		{
			return !allocateAll && IsZero(data, 0, length);
		}

		private static bool IsZero(byte[] data, int offset, int length)
		{
			for (int i = offset; i < offset + length; i++)
			{
				if (data[i] != 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>Writes bytes at position in the file.</summary>
		private static void WriteAt(FileStream file, long position, byte[] data, int offset, int length)
		{
			file.Position = position;
			file.Write(data, offset, length);
		}

		private static byte[] NewIdentifier()
		{
			return Guid.NewGuid().ToByteArray();
		}

		private static FileStream CreateOutput(string path)
		{
			try
			{
				return new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Removes the output of a run that was stopped or failed; passes the result on.
		/// </summary>
		private static int FinishOutput(string path, int result)
		{
			if (result != 0)
			{
				try
				{
					File.Delete(path);
				}
				catch (Exception)
				{
				}
			}
			return result;
		}
	}
}

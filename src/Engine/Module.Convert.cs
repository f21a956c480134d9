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

		public static int CheckAdapterConversion(ref DiskInfo info) { return -1; }

		public static int CheckVersionBlockSizeConversion(ref DiskInfo info) { return -1; }

		public static int CheckVersionConversion(ref DiskInfo info) { return -1; }

		public static int CheckCompatibilityConversion(ref DiskInfo info) { return -1; }

		public static int CheckIncDecConversion(ref DiskInfo info) { return -1; }

		public static int CheckResizable(ref DiskInfo info) { return -1; }

		public static int CheckCompressible(ref DiskInfo info) { return -1; }

		public static int CheckVirtualBoxConvertible(ref DiskInfo info) { return -1; }

		public static void ComputeGeometry(long byteLength, ref DiskInfo info) { }

		public static void InitDiskGeometry(long byteLength, ref DiskInfo info) { }

		public static void BuildAdapterHeader(long byteLength, uint adapter, ref DiskInfo info) { }

		public static void BuildVersionBlockSizeHeader(long byteLength, ref DiskInfo info) { }

		public static void BuildVersionHeader(long byteLength, ref DiskInfo info) { }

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

		public static int ConvertToVmware(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, object options) { return StatusFailed; }

		public static int ConvertToVirtualPc(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, object options, int option) { return StatusFailed; }

		public static int ConvertToVirtualServer(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, object options, int option) { return StatusFailed; }

		public static int ConvertToParallels(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, int option) { return StatusFailed; }

		public static int ConvertToBochs(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, int option) { return StatusFailed; }

		public static int ConvertToRawImage(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, int option) { return StatusFailed; }

		public static int ConvertToQemuQcow(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, int option, NativeString key) { return StatusFailed; }

		public static int ConvertToVirtualBox(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, object options) { return StatusFailed; }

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
				result = CopySectors(reader, info.SectorCount, progress, parameter, delegate(ulong sector, uint count, byte[] data)
				{
					output.Write(data, 0, (int)(count * info.SectorSize));
				});
			}
			return FinishOutput(path.ToString(), result);
		}

		/// <summary>
		/// Reads sectorCount sectors through the reader and hands them to write, a chunk at a
		/// time, reporting progress after each: 0 done, 1 stopped by the callback, -1 failed.
		/// </summary>
		private static int CopySectors(SectorReader reader, ulong sectorCount, ReadCallback progress, object parameter, SectorWriter write)
		{
			uint sectorSize = reader.Geometry.SectorSize;
			byte[] buffer = new byte[ChunkSectors * sectorSize];
			try
			{
				for (ulong sector = 0; sector < sectorCount; )
				{
					uint count = (uint)Math.Min(ChunkSectors, sectorCount - sector);
					if (!reader.Read(sector, count, buffer, 0))
					{
						return StatusFailed;
					}
					write(sector, count, buffer);
					sector += count;
					if (progress((uint)sector, (uint)sectorCount, parameter) == 0)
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

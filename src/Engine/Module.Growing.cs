/*
 * Writes three growing image kinds that store only the kept blocks of the source disk, and checks
 * a disk's shape before conversion. Each Convert method reads the source geometry, fits it with
 * FitGeometry, and builds the header and block table in one array. WriteBlocks then streams the
 * disk through CopySectors and appends each kept block after dataOffset. For each kept block it
 * calls the place callback, which records the block's position in that array. The header is
 * fetched and written at offset 0 only after the copy, so it carries every entry placed.
 */
using System;
using System.IO;

namespace Storage
{
	internal static partial class Module
	{
		/// <summary>
		/// The sector limit that the three whole-geometry checks pass on: the largest 32-bit value.
		/// </summary>
		private const ulong MaximumSectors = uint.MaxValue;

		/// <summary>Parallels: the disk must be whole cylinders, one track a cluster.</summary>
		public static int CheckCompatibilityConversion(ref DiskInfo info)
		{
			return CheckWholeGeometry(ref info, MaximumSectors);
		}

		/// <summary>Bochs growing: the disk must be whole cylinders.</summary>
		public static int CheckIncDecConversion(ref DiskInfo info)
		{
			return CheckWholeGeometry(ref info, MaximumSectors);
		}

		/// <summary>Bochs sparse: the disk must be whole cylinders.</summary>
		public static int CheckResizable(ref DiskInfo info)
		{
			return CheckWholeGeometry(ref info, MaximumSectors);
		}

		/// <summary>qcow holds any disk of 512-byte sectors.</summary>
		public static int CheckCompressible(ref DiskInfo info)
		{
			// Only the adapter rule applies here, with no whole-cylinder requirement.
			return CheckAdapterConversion(ref info);
		}

		/// <summary>
		/// Writes a growing image: the header (filled in at the end), then the blocks of blockSectors
		/// that hold data, each behind a prefix of prefixBytes; place(block, offset) records where one went.
		/// </summary>
		private static int WriteBlocks(string path, SectorReader reader, ulong sectors, uint blockSectors, long dataOffset, int prefixBytes,
			ReadCallback progress, object parameter, Action<ulong, long> place, Func<byte[]> header)
		{
			FileStream output = CreateOutput(path);
			if (output == null)
			{
				return StatusFailed;
			}
			int result;
			using (output)
			{
				long next = dataOffset;
				byte[] prefix = new byte[prefixBytes];
				// The prefix is a sector bitmap with blockSectors / 8 bytes set to 0xff. For 1024
				// sectors that is 128 bytes of a 512-byte prefix, marking every sector present.
				// With prefixBytes 0 nothing is set.
				for (int i = 0; i < prefixBytes && i < blockSectors / 8; i++)
				{
					prefix[i] = 0xff;
				}
				result = CopySectors(reader, sectors, blockSectors, progress, parameter, delegate(ulong sector, uint count, byte[] data)
				{
					// A block that SkipBlock accepts takes no file space and leaves its table
					// entry as it was initialized.
					if (!SkipBlock(data, (int)count * 512))
					{
						place(sector / blockSectors, next);
						WriteAt(output, next, prefix, 0, prefixBytes);
						// Writes blockSectors * 512 bytes whatever count is, so every slot has the
						// same length and next stays on slot boundaries.
						output.Write(data, 0, (int)blockSectors * 512);
						next += prefixBytes + blockSectors * 512L;
					}
				});
				byte[] bytes = header();
				WriteAt(output, 0, bytes, 0, bytes.Length);
				// If every block was skipped, this still extends the file to dataOffset, past the
				// header, the table and the padding.
				output.SetLength(Math.Max(output.Length, dataOffset));
			}
			return FinishOutput(path, result);
		}

		/// <summary>
		/// Parallels: one track a cluster; Option bit 2 writes the older header ("WithoutFreeSpace"),
		/// whose table counts sectors, else the newer one, whose table counts clusters.
		/// </summary>
		public static int ConvertToParallels(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, int option)
		{
			DiskInfo info = default(DiskInfo);
			ReadDiskInfo(source, ref info);
			ulong sectors = FitGeometry(info, option);
			bool old = (option & 2) != 0;
			// One cluster per track, rounded up: 1,008,000 sectors at 63 per track give 16,000
			// clusters, each a 4-byte table entry after the 64-byte header.
			uint clusters = (uint)((sectors + info.SectorsPerTrack - 1) / info.SectorsPerTrack);
			long align = old ? 512 : info.SectorsPerTrack * 512L;
			// Rounds header plus table up to align. For example, 64 + 64,000 = 64,064 bytes
			// becomes 64,512: 126 sectors for the older header, or two 32,256-byte tracks for the
			// newer.
			long dataOffset = (64 + clusters * 4L + align - 1) / align * align;
			byte[] header = new byte[64 + clusters * 4];
			System.Text.Encoding.ASCII.GetBytes(old ? ParallelsState.OldMagic : ParallelsState.NewMagic).CopyTo(header, 0);
			Bytes.PutLittle32(header, 16, 2);
			Bytes.PutLittle32(header, 20, info.Heads);
			// The division truncates, so sectors beyond whole cylinders are not counted in this
			// field.
			Bytes.PutLittle32(header, 24, (uint)(sectors / info.Heads / info.SectorsPerTrack));
			Bytes.PutLittle32(header, 28, info.SectorsPerTrack);
			Bytes.PutLittle32(header, 32, clusters);
			Bytes.PutLittle64(header, 36, sectors);
			Bytes.PutLittle32(header, 48, (uint)(dataOffset / 512));
			// Entries are offset / align, counting sectors or tracks. The division is exact
			// because dataOffset is a multiple of align and each block is one track long.
			return WriteBlocks(path.ToString(), reader, sectors, info.SectorsPerTrack, dataOffset, 0, progress, parameter,
				(block, offset) => Bytes.PutLittle32(header, 64 + (int)block * 4, (uint)(offset / align)), () => header);
		}

		/// <summary>A Bochs growing redolog: 512 KB extents, each behind a one-sector bitmap.</summary>
		public static int ConvertToBochs(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, int option)
		{
			DiskInfo info = default(DiskInfo);
			ReadDiskInfo(source, ref info);
			ulong sectors = FitGeometry(info, option);
			const uint extentSectors = 1024;
			// Extents are rounded up, then up to a multiple of 128 so the catalog fills whole
			// 512-byte sectors. For example, 1,008,000 sectors need 985 extents, giving 1024
			// entries.
			uint catalog = (uint)((sectors + extentSectors - 1) / extentSectors + 127) / 128 * 128;
			byte[] header = new byte[512 + catalog * 4];
			System.Text.Encoding.ASCII.GetBytes(BochsState.Magic).CopyTo(header, 0);
			System.Text.Encoding.ASCII.GetBytes("Redolog").CopyTo(header, 32);
			System.Text.Encoding.ASCII.GetBytes("Growing").CopyTo(header, 48);
			Bytes.PutLittle32(header, 64, 0x00020000);
			Bytes.PutLittle32(header, 68, 512);
			Bytes.PutLittle32(header, 72, catalog);
			Bytes.PutLittle32(header, 76, extentSectors / 8);
			Bytes.PutLittle32(header, 80, extentSectors * 512);
			Bytes.PutLittle64(header, 88, sectors * 512);
			// Absent extents read 0xffffffff; zero cannot mark them, because the first extent
			// written gets index 0.
			for (int i = 512; i < header.Length; i++)
			{
				header[i] = 0xff;
			}
			long dataOffset = header.Length;
			// Catalog values number extents in write order: the file offset past dataOffset
			// divided by the 512-byte bitmap plus the 512 KB extent.
			return WriteBlocks(path.ToString(), reader, sectors, extentSectors, dataOffset, 512, progress, parameter,
				(block, offset) => Bytes.PutLittle32(header, 512 + (int)block * 4, (uint)((offset - dataOffset) / (512 + extentSectors * 512L))), () => header);
		}

		/// <summary>A Bochs sparse image of 64 KB pages.</summary>
		public static int ConvertToRawImage(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, int option)
		{
			DiskInfo info = default(DiskInfo);
			ReadDiskInfo(source, ref info);
			ulong sectors = FitGeometry(info, option);
			const uint pageSectors = 128;
			uint pages = (uint)((sectors + pageSectors - 1) / pageSectors);
			// Rounds the page table up to a whole 64 KB page: 7,875 pages need 256 + 31,500 bytes,
			// which becomes 65,536.
			long dataOffset = (256 + pages * 4L + pageSectors * 512 - 1) / (pageSectors * 512) * (pageSectors * 512);
			byte[] header = new byte[256 + pages * 4];
			Bytes.PutLittle32(header, 0, BochsSparseState.Magic);
			Bytes.PutLittle32(header, 4, 2);
			Bytes.PutLittle32(header, 8, pageSectors * 512);
			Bytes.PutLittle32(header, 12, pages);
			Bytes.PutLittle64(header, 16, sectors * 512);
			for (int i = 256; i < header.Length; i++)
			{
				header[i] = 0xff;
			}
			// Entries are page numbers in write order; pages carry no prefix.
			return WriteBlocks(path.ToString(), reader, sectors, pageSectors, dataOffset, 0, progress, parameter,
				(block, offset) => Bytes.PutLittle32(header, 256 + (int)block * 4, (uint)((offset - dataOffset) / (pageSectors * 512))), () => header);
		}
	}
}

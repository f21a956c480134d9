/*
 * Writes the source as a fixed or dynamic VHD. Both entry points take the geometry from
 * VhdGeometry and a sector count from FitGeometry, then hand them to WriteVhd. A fixed image is
 * the raw sectors followed by the footer. A dynamic one is a footer copy, a 1024-byte header at
 * 512, a block table at 1536, then each kept block behind its sector bitmap, with the footer last.
 * The footer and the dynamic header both use VhdChecksum.
 */
using System;
using System.IO;

namespace Storage
{
	internal static partial class Module
	{
		// The creator of the footer, by the version combo: Virtual PC 2004, Virtual Server 2005, Virtual PC 2007.
		private static readonly string[] vhdCreators = { "vpc ", "vs  ", "vpc " };
		/// <summary>
		/// Indexed by the same version as vhdCreators, so both arrays need an entry for every
		/// version passed in.
		/// </summary>
		private static readonly uint[] vhdCreatorVersions = { 0x00050000, 0x00010000, 0x00060000 };

		/// <summary>
		/// A VirtualPC dynamic VHD: only the blocks (Bounds.High sectors) that hold data are written.
		/// </summary>
		public static int ConvertToVirtualPc(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, object options, int option)
		{
			Bounds bounds = (Bounds)options;
			DiskInfo info = VhdGeometry(source);
			// Low picks the creator entries and High becomes blockSectors; a High of 0 would give
			// a fixed image.
			return WriteVhd(path.ToString(), info, FitGeometry(info, option), reader, progress, parameter, bounds.Low, bounds.High);
		}

		/// <summary>
		/// A VirtualPC fixed VHD: every sector, then the footer.
		/// </summary>
		public static int ConvertToVirtualServer(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, object options, int option)
		{
			DiskInfo info = VhdGeometry(source);
			return WriteVhd(path.ToString(), info, FitGeometry(info, option), reader, progress, parameter, ((Counter)options).Count, 0);
		}

		/// <summary>The source's size with the heads and sectors that VirtualPC gives it.</summary>
		private static DiskInfo VhdGeometry(FaultInfo source)
		{
			DiskInfo info = default(DiskInfo);
			ReadDiskInfo(source, ref info);
			ComputeGeometry((long)info.SectorCount * 512, ref info);
			return info;
		}

		/// <summary>A VHD of sectors, whole cylinders of info's geometry: fixed when blockSectors is 0, else dynamic.</summary>
		private static int WriteVhd(string path, DiskInfo info, ulong sectors, SectorReader reader, ReadCallback progress, object parameter, uint version, uint blockSectors)
		{
			// The type is 2 when blockSectors is 0 and 3 otherwise, and VhdFooter also chooses its
			// value at offset 16 from it.
			byte[] footer = VhdFooter(sectors, info, version, blockSectors == 0 ? 2u : 3u);
			FileStream output = CreateOutput(path);
			if (output == null)
			{
				return StatusFailed;
			}
			int result;
			using (output)
			{
				if (blockSectors == 0)
				{
					result = CopySectors(reader, sectors, ChunkSectors, progress, parameter, delegate(ulong sector, uint count, byte[] data)
					{
						output.Write(data, 0, (int)count * 512);
					});
					output.Write(footer, 0, 512);
					return FinishOutput(path, result);
				}
				// With 10000 sectors and 4096-sector blocks, this gives 3 blocks, a 12-byte table
				// padded to 512, and a 512-byte bitmap.
				uint blocks = (uint)((sectors + blockSectors - 1) / blockSectors);
				long tableBytes = (blocks * 4L + 511) / 512 * 512;
				int bitmapBytes = (int)((blockSectors / 8 + 511) / 512 * 512);
				// Entries start as all ones, and only blocks that are written get an offset in
				// their place.
				byte[] table = new byte[tableBytes];
				for (int i = 0; i < table.Length; i++)
				{
					table[i] = 0xff;
				}
				byte[] bitmap = new byte[bitmapBytes];
				// One set bit per sector of the block; the padding after blockSectors / 8 bytes
				// stays zero.
				for (int i = 0; i < blockSectors / 8; i++)
				{
					bitmap[i] = 0xff;
				}
				// The first block goes after the footer copy (512 bytes), the header (1024 bytes)
				// and the table.
				long next = 1536 + tableBytes;
				result = CopySectors(reader, sectors, blockSectors, progress, parameter, delegate(ulong sector, uint count, byte[] data)
				{
					if (!SkipBlock(data, (int)count * 512))
					{
						// The entry is the sector of the block's bitmap, not of its data.
						Bytes.PutBig32(table, (int)(sector / blockSectors) * 4, (uint)(next / 512));
						WriteAt(output, next, bitmap, 0, bitmapBytes);
						output.Write(data, 0, (int)blockSectors * 512);
						// For 4096-sector blocks, each kept block takes 512 + 2097152 bytes.
						next += bitmapBytes + blockSectors * 512L;
					}
				});
				// The checksum at 36 must be taken after every other field is set.
				byte[] header = new byte[1024];
				System.Text.Encoding.ASCII.GetBytes("cxsparse").CopyTo(header, 0);
				Bytes.PutBig64(header, 8, ulong.MaxValue);
				Bytes.PutBig64(header, 16, 1536);
				Bytes.PutBig32(header, 24, 0x00010000);
				Bytes.PutBig32(header, 28, blocks);
				Bytes.PutBig32(header, 32, blockSectors * 512);
				Bytes.PutBig32(header, 36, VhdChecksum(header, 36, 1024));
				WriteAt(output, 0, footer, 0, 512);
				output.Write(header, 0, 1024);
				output.Write(table, 0, table.Length);
				WriteAt(output, next, footer, 0, 512);
			}
			return FinishOutput(path, result);
		}

		/// <summary>The 512-byte footer (big-endian) of a disk of the given sectors, whole cylinders of info's geometry.</summary>
		private static byte[] VhdFooter(ulong sectors, DiskInfo info, uint version, uint type)
		{
			byte[] footer = new byte[512];
			System.Text.Encoding.ASCII.GetBytes("conectix").CopyTo(footer, 0);
			Bytes.PutBig32(footer, 8, 2);
			Bytes.PutBig32(footer, 12, 0x00010000);
			Bytes.PutBig64(footer, 16, type == 2 ? ulong.MaxValue : 512);
			// Seconds since 2000-01-01 UTC, cut to 32 bits.
			Bytes.PutBig32(footer, 24, (uint)(DateTime.UtcNow - new DateTime(2000, 1, 1)).TotalSeconds);
			System.Text.Encoding.ASCII.GetBytes(vhdCreators[version]).CopyTo(footer, 28);
			Bytes.PutBig32(footer, 32, vhdCreatorVersions[version]);
			System.Text.Encoding.ASCII.GetBytes("Wi2k").CopyTo(footer, 36);
			Bytes.PutBig64(footer, 40, sectors * 512);
			Bytes.PutBig64(footer, 48, sectors * 512);
			// Needs nonzero heads and sectors per track. Cylinders are stored in two bytes and
			// heads and sectors in one each, so larger values keep only their low bits.
			ulong cylinders = sectors / info.Heads / info.SectorsPerTrack;
			footer[56] = (byte)(cylinders >> 8);
			footer[57] = (byte)cylinders;
			footer[58] = (byte)info.Heads;
			footer[59] = (byte)info.SectorsPerTrack;
			Bytes.PutBig32(footer, 60, type);
			// The identifier goes in before the checksum so that the sum covers it.
			NewIdentifier().CopyTo(footer, 68);
			Bytes.PutBig32(footer, 64, VhdChecksum(footer, 64, 512));
			return footer;
		}

		/// <summary>
		/// Returns the ones' complement of the byte sum over length bytes. The four bytes at
		/// checksumOffset are left out, so an old value there does not count: bytes summing to 5
		/// give 0xFFFFFFFA.
		/// </summary>
		private static uint VhdChecksum(byte[] data, int checksumOffset, int length)
		{
			uint sum = 0;
			for (int i = 0; i < length; i++)
			{
				if (i < checksumOffset || i >= checksumOffset + 4)
				{
					sum += data[i];
				}
			}
			return ~sum;
		}
	}
}

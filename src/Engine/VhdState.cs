using System;
using System.IO;

namespace Storage
{
	/// <summary>
	/// A VirtualPC dynamic VHD: a table of blocks, each a sector bitmap followed by its data.
	/// </summary>
	internal class VhdState : BlockImageState
	{
		private uint[] blockTable;
		private long bitmapBytes;

		public VhdState(FileStream file) : base(file)
		{
		}

		public uint BlockSize
		{
			get { return BlockSectors; }
		}

		/// <summary>Reads the footer (512 bytes, big-endian): the disk's size and geometry, and its type.</summary>
		public static uint ReadFooter(byte[] footer, ref DiskInfo geometry)
		{
			ulong sectors = Bytes.Big64(footer, 48) / 512;
			uint chs = (uint)(footer[56] << 8 | footer[57]) * footer[58] * footer[59];
			string creator = Bytes.Ascii(footer, 28, 4);
			// Virtual PC and QEMU size the disk by its geometry, the others by the size field.
			if ((creator == "vpc " || creator == "vs  " || creator == "qemu") && chs != 65535u * 16 * 255)
			{
				sectors = chs;
			}
			geometry.SectorCount = (uint)sectors;
			geometry.Heads = footer[58];
			geometry.SectorsPerTrack = footer[59];
			geometry.SectorSize = 512;
			return Bytes.Big32(footer, 60);
		}

		public bool Open(byte[] footer)
		{
			ReadFooter(footer, ref Geometry);
			byte[] header = ReadBytes((long)Bytes.Big64(footer, 16), 1024);
			if (header == null || Bytes.Ascii(header, 0, 8) != "cxsparse")
			{
				return false;
			}
			uint entries = Bytes.Big32(header, 28);
			BlockSectors = Bytes.Big32(header, 32) / 512;
			bitmapBytes = (BlockSectors / 8 + 511) / 512 * 512;
			byte[] table = ReadBytes((long)Bytes.Big64(header, 16), (int)entries * 4);
			if (table == null || BlockSectors == 0)
			{
				return false;
			}
			blockTable = new uint[entries];
			for (int i = 0; i < entries; i++)
			{
				blockTable[i] = Bytes.Big32(table, i * 4);
			}
			return true;
		}

		protected override long Locate(ulong block, uint first)
		{
			if (block >= (ulong)blockTable.Length || blockTable[block] == uint.MaxValue)
			{
				return -1;
			}
			return (long)blockTable[block] * 512 + bitmapBytes + (long)first * 512;
		}
	}
}

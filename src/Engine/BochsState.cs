/*
 * Reads two kinds of Bochs image on top of BlockImageState. Its Read splits a request at block
 * boundaries and asks Locate for each piece's file position, reading from Parent or as zeros on
 * -1. Open must succeed before any read, because it fills the table Locate uses and the block size
 * Read divides by.
 */
using System;
using System.IO;

namespace Storage
{
	/// <summary>
	/// A Bochs redolog ("Growing", or "Undoable" over a base image): a catalog of extents, each
	/// a bitmap of its sectors followed by their data. The file holds no heads or sectors.
	/// </summary>
	internal class BochsState : BlockImageState
	{
		public const string Magic = "Bochs Virtual HD Image";

		private uint[] catalog;
		private long dataOffset;
		private long bitmapBytes;
		private byte[] bitmap;
		/// <summary>
		/// File offset of the extent whose bitmap is cached; -1 when none is.
		/// </summary>
		private long bitmapOffset = -1;
		public bool NeedsBase;

		public BochsState(FileStream file) : base(file)
		{
		}

		public bool Open(byte[] header)
		{
			string subtype = Bytes.Ascii(header, 48, 16);
			NeedsBase = subtype == "Undoable";
			uint version = BitConverter.ToUInt32(header, 64);
			uint entries = BitConverter.ToUInt32(header, 72);
			// Rounded up to whole sectors: 100 bytes become 512, and 513 become 1024.
			bitmapBytes = (BitConverter.ToUInt32(header, 76) + 511) / 512 * 512;
			BlockSectors = BitConverter.ToUInt32(header, 80) / 512;
			// Version 0x00010000 keeps the disk size at byte 84; other versions keep it at 88.
			Geometry.SectorCount = (uint)(BitConverter.ToUInt64(header, version == 0x00010000 ? 84 : 88) / 512);
			dataOffset = BitConverter.ToUInt32(header, 68) + (long)entries * 4;
			byte[] bytes = ReadBytes(BitConverter.ToUInt32(header, 68), (int)entries * 4);
			// A zero BlockSectors would make Read divide by zero.
			if (bytes == null || BlockSectors == 0 || (subtype != "Growing" && !NeedsBase))
			{
				return false;
			}
			catalog = new uint[entries];
			Buffer.BlockCopy(bytes, 0, catalog, 0, bytes.Length);
			return true;
		}

		/// <summary>Each sector is looked up alone: its bit in the extent's bitmap says whether it is held.</summary>
		protected override bool ReadBlock(ulong block, uint first, uint count, byte[] buffer, int offset)
		{
			// A block's sectors are held or not one by one, so a mixed run reads partly from the
			// file and partly from Parent.
			for (uint i = 0; i < count; i++)
			{
				if (!base.ReadBlock(block, first + i, 1, buffer, offset + (int)i * 512))
				{
					return false;
				}
			}
			return true;
		}

		protected override long Locate(ulong block, uint first)
		{
			if (block >= (ulong)catalog.Length || catalog[block] == uint.MaxValue)
			{
				return -1;
			}
			// Each extent is its bitmap plus its data. With a 512-byte bitmap and 128-sector
			// extents, entry 2 lies 2 × 66048 bytes past dataOffset.
			long offset = dataOffset + catalog[block] * (bitmapBytes + BlockSectors * 512L);
			if (offset != bitmapOffset)
			{
				bitmap = ReadBytes(offset, (int)bitmapBytes);
				// A failed read clears the cache so the next call tries again.
				bitmapOffset = bitmap == null ? -1 : offset;
			}
			// Lowest bit first: sector 10 is bit 2 of byte 1.
			if (bitmap == null || (bitmap[first / 8] >> (int)(first % 8) & 1) == 0)
			{
				return -1;
			}
			return offset + bitmapBytes + first * 512L;
		}
	}

	/// <summary>
	/// A Bochs sparse image: a table of pages after a 256-byte header.
	/// </summary>
	internal class BochsSparseState : BlockImageState
	{
		public const uint Magic = 0x02468ace;

		private uint[] pages;
		private long dataOffset;

		public BochsSparseState(FileStream file) : base(file)
		{
		}

		public bool Open(byte[] header)
		{
			uint pageSize = BitConverter.ToUInt32(header, 8);
			uint count = BitConverter.ToUInt32(header, 12);
			BlockSectors = pageSize / 512;
			ulong size = BitConverter.ToUInt32(header, 4) >= 2 ? BitConverter.ToUInt64(header, 16) : (ulong)count * pageSize;
			Geometry.SectorCount = (uint)(size / 512);
			byte[] bytes = ReadBytes(256, (int)count * 4);
			if (bytes == null || BlockSectors == 0)
			{
				return false;
			}
			pages = new uint[count];
			Buffer.BlockCopy(bytes, 0, pages, 0, bytes.Length);
			// Data starts at the next page boundary: 4096-byte pages and 1000 entries give 4256,
			// rounded up to 8192.
			dataOffset = (256 + count * 4L + pageSize - 1) / pageSize * pageSize;
			return true;
		}

		protected override long Locate(ulong block, uint first)
		{
			if (block >= (ulong)pages.Length || pages[block] == uint.MaxValue)
			{
				return -1;
			}
			return dataOffset + (pages[block] * (long)BlockSectors + first) * 512;
		}
	}
}

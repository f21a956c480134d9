using System.IO;

namespace Storage
{
	/// <summary>
	/// A VirtualBox VDI (version 1.1): a map of blocks after the header; a differencing image
	/// reads what it does not hold from its parent.
	/// </summary>
	internal class VdiState : BlockImageState
	{
		public const uint Signature = 0xbeda107f;

		private uint[] blocks;
		private long dataOffset;
		public uint ImageKind;

		public VdiState(FileStream file) : base(file)
		{
		}

		public bool Open(byte[] header)
		{
			ImageKind = System.BitConverter.ToUInt32(header, 76);
			uint blockOffset = System.BitConverter.ToUInt32(header, 340);
			dataOffset = System.BitConverter.ToUInt32(header, 344);
			Geometry.Heads = System.BitConverter.ToUInt32(header, 352);
			Geometry.SectorsPerTrack = System.BitConverter.ToUInt32(header, 356);
			Geometry.SectorCount = (uint)(System.BitConverter.ToUInt64(header, 368) / 512);
			BlockSectors = System.BitConverter.ToUInt32(header, 376) / 512;
			dataOffset += System.BitConverter.ToUInt32(header, 380);
			uint count = System.BitConverter.ToUInt32(header, 384);
			byte[] map = ReadBytes(blockOffset, (int)count * 4);
			if (map == null || BlockSectors == 0)
			{
				return false;
			}
			blocks = new uint[count];
			System.Buffer.BlockCopy(map, 0, blocks, 0, map.Length);
			return true;
		}

		protected override bool ReadBlock(ulong block, uint first, uint count, byte[] buffer, int offset)
		{
			// 0xfffffffe marks a block of zeros, which no parent shows through.
			if (block < (ulong)blocks.Length && blocks[block] == 0xfffffffe)
			{
				System.Array.Clear(buffer, offset, (int)count * 512);
				return true;
			}
			return base.ReadBlock(block, first, count, buffer, offset);
		}

		protected override long Locate(ulong block, uint first)
		{
			if (block >= (ulong)blocks.Length || blocks[block] >= 0xfffffffe)
			{
				return -1;
			}
			return dataOffset + ((long)blocks[block] * BlockSectors + first) * 512;
		}
	}
}

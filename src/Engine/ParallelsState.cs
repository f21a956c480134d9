using System;
using System.IO;

namespace Storage
{
	/// <summary>
	/// A Parallels expanding disk: a table of clusters after a 64-byte header. The older header
	/// ("WithoutFreeSpace") counts the table in sectors, the newer one in clusters.
	/// </summary>
	internal class ParallelsState : BlockImageState
	{
		public const string OldMagic = "WithoutFreeSpace";
		public const string NewMagic = "WithouFreSpacExt";

		private uint[] table;
		private long multiplier;

		public ParallelsState(FileStream file) : base(file)
		{
		}

		public bool Open(byte[] header)
		{
			bool old = Bytes.Ascii(header, 0, 16) == OldMagic;
			Geometry.Heads = BitConverter.ToUInt32(header, 20);
			uint cylinders = BitConverter.ToUInt32(header, 24);
			BlockSectors = BitConverter.ToUInt32(header, 28);
			uint entries = BitConverter.ToUInt32(header, 32);
			Geometry.SectorCount = (uint)BitConverter.ToUInt64(header, 36);
			if (Geometry.Heads != 0 && cylinders != 0)
			{
				Geometry.SectorsPerTrack = Math.Min(255u, Geometry.SectorCount / Geometry.Heads / cylinders);
			}
			multiplier = old ? 1 : BlockSectors;
			byte[] bytes = ReadBytes(64, (int)entries * 4);
			if (bytes == null || BlockSectors == 0)
			{
				return false;
			}
			table = new uint[entries];
			Buffer.BlockCopy(bytes, 0, table, 0, bytes.Length);
			return true;
		}

		protected override long Locate(ulong block, uint first)
		{
			if (block >= (ulong)table.Length || table[block] == 0)
			{
				return -1;
			}
			return (table[block] * multiplier + first) * 512;
		}
	}
}

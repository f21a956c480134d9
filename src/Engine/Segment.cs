using System.Collections.Generic;

namespace Storage
{
	/// <summary>
	/// The space that no file system of a disk uses: one entry for each partition found, and the
	/// runs of sectors, in order, that their file systems leave free.
	/// </summary>
	internal class Segment
	{
		/// <summary>The number of entries in use.</summary>
		public uint Offset;

		public SegmentEntry[] Entries = new SegmentEntry[0];

		public List<SectorRange> Unused = new List<SectorRange>();
	}

	internal struct SegmentEntry
	{
		/// <summary>The partition's first sector, or uint.MaxValue when its file system is not understood.</summary>
		public uint Position;
	}

	internal struct SectorRange
	{
		public ulong Start;
		public ulong Count;
	}
}

namespace Storage
{
	/// <summary>
	/// The space that no file system of a disk uses: one entry for each partition found.
	/// </summary>
	internal class Segment
	{
		/// <summary>The number of entries in use.</summary>
		public uint Offset;

		public SegmentEntry[] Entries = new SegmentEntry[0];
	}

	internal struct SegmentEntry
	{
		/// <summary>The partition's first sector, or uint.MaxValue when its file system is not understood.</summary>
		public uint Position;
	}
}

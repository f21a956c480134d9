namespace Storage
{
	/// <summary>
	/// The size and geometry of a disk: heads and sectors per track are 0 when none is set yet.
	/// </summary>
	internal struct DiskInfo
	{
		public uint SectorCount;
		public uint Heads;
		public uint SectorsPerTrack;
		public uint SectorSize;
	}
}

namespace Storage
{
	/// <summary>
	/// VMware options: Major 1 splits the disk into PartList; Minor 1 flat, Build 1 compressed
	/// extents; Revision the adapter (0 IDE, 1 BusLogic, 2 LSI Logic); Padding the hardware version.
	/// </summary>
	internal class Table
	{
		public uint Major;
		public uint Minor;
		public uint Build;
		public uint Revision;
		public uint Padding;
		public TablePart[] PartList;
	}

	internal struct TablePart
	{
		public BufferPointer FileName;
		public uint Length;
	}

	/// <summary>
	/// VirtualPC dynamic options: Low the version, High the block size in sectors.
	/// </summary>
	internal class Bounds
	{
		public uint Low;
		public uint High = 4096u;
	}

	/// <summary>
	/// VirtualPC fixed options: Count the version.
	/// </summary>
	internal class Counter
	{
		public uint Count;
	}

	/// <summary>
	/// VirtualBox options.
	/// </summary>
	internal class ImageOptions
	{
		public uint Version;
		public byte FixedSize;
	}
}

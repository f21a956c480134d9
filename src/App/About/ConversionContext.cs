using Storage;

namespace App.About
{
	/// <summary>
	/// What the pages of the wizard choose, read by the pages after them.
	/// </summary>
	internal class ConversionContext
	{
		public ConversionMode Mode;
		public string SourcePath;
		public FaultInfo SourceDisk;
		public SectorReader SourceReader;
		public Segment TrimSegment;
		public bool Trim;
		public object Device;
		public string DeviceName;
		public DiskFormat TargetFormat;
		public object FormatOptions;
		public int Option;
		public BufferPointer PasswordKey = new BufferPointer(16u);
		public string OutputPath;
	}

	internal enum ConversionMode
	{
		ImageFile,
		RawFile,
		UnsupportedImage,
		Device,
		NewImage,
		GhostExtract
	}

	/// <summary>
	/// The formats in the order of the destination page's list.
	/// </summary>
	internal enum DiskFormat
	{
		Vmware,
		VirtualPc,
		VirtualServer,
		Parallels,
		Bochs,
		RawImage,
		QemuQcow,
		VirtualBox,
		PlainImage
	}
}

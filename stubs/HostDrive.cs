// Stand-in for a physical drive of the host. These machines have no drive the program may
// read, so this one serves a drive from the image file that the GARVETRA_DRIVE setting (an
// environment variable) names; without the setting there is no drive.
using System;
using System.IO;

namespace Storage
{
	internal class HostDrive
	{
		public const string Setting = "GARVETRA_DRIVE";

		private string path;

		/// <summary>The drive's name, as a person types it.</summary>
		public string Name = "PhysicalDrive0";

		/// <summary>The drive that the setting names, or null.</summary>
		public static HostDrive Find()
		{
			string path = Environment.GetEnvironmentVariable(Setting);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return null;
			}
			HostDrive drive = new HostDrive();
			drive.path = path;
			return drive;
		}

		/// <summary>Opens the drive of that name read-only; null when there is none.</summary>
		public Stream Open(string name)
		{
			if (!string.Equals(name.Trim(), Name, StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>What the drive reports of itself: its size, and heads and sectors as a BIOS gives them.</summary>
		public DiskInfo Geometry(Stream drive)
		{
			DiskInfo info = default(DiskInfo);
			info.SectorSize = 512;
			info.SectorCount = (uint)(drive.Length / 512);
			info.Heads = 255;
			info.SectorsPerTrack = 63;
			return info;
		}
	}
}

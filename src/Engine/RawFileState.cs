using System;
using System.IO;

namespace Storage
{
	/// <summary>
	/// A file of no known kind, or a drive, read as a disk that starts offset bytes in.
	/// </summary>
	internal class RawFileState : DecodeState
	{
		private Stream stream;
		private long offset;

		public RawFileState(Stream stream, long offset, DiskInfo geometry)
		{
			this.stream = stream;
			this.offset = offset;
			Geometry = geometry;
		}

		public override bool Read(ulong sector, uint count, byte[] buffer, int bufferOffset)
		{
			return BlockImageState.ReadFile(stream, offset + (long)sector * Geometry.SectorSize, buffer, bufferOffset, (int)(count * Geometry.SectorSize));
		}

		public override void Close()
		{
			stream.Dispose();
		}
	}

	/// <summary>
	/// A new blank disk: every sector reads as zeros.
	/// </summary>
	internal class BlankImageState : DecodeState
	{
		public override bool Read(ulong sector, uint count, byte[] buffer, int offset)
		{
			Array.Clear(buffer, offset, (int)(count * Geometry.SectorSize));
			return true;
		}
	}
}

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
			int length = (int)(count * Geometry.SectorSize);
			Array.Clear(buffer, bufferOffset, length);
			try
			{
				stream.Position = offset + (long)sector * Geometry.SectorSize;
				int done = 0;
				int read;
				while (done < length && (read = stream.Read(buffer, bufferOffset + done, length - done)) > 0)
				{
					done += read;
				}
				return true;
			}
			catch (IOException)
			{
				return false;
			}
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

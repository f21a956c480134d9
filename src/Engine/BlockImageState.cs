using System;
using System.IO;
using System.IO.Compression;

namespace Storage
{
	/// <summary>
	/// A disk whose sectors lie in blocks of one file, found through a map. Sectors of blocks
	/// that the file does not hold read from the parent image, or as zeros.
	/// </summary>
	internal abstract class BlockImageState : DecodeState
	{
		protected FileStream File;
		protected uint BlockSectors;

		/// <summary>The image read where this one holds nothing, at ParentStart plus the sector.</summary>
		public DecodeState Parent;
		public ulong ParentStart;

		protected BlockImageState(FileStream file)
		{
			File = file;
			Geometry.SectorSize = 512;
		}

		/// <summary>Where sector first of block lies in the file; -1 when the file does not hold it.</summary>
		protected abstract long Locate(ulong block, uint first);

		protected virtual bool ReadBlock(ulong block, uint first, uint count, byte[] buffer, int offset)
		{
			long position = Locate(block, first);
			if (position < 0)
			{
				return ReadParent(block * BlockSectors + first, count, buffer, offset);
			}
			return ReadAt(position, buffer, offset, (int)count * 512);
		}

		public override bool Read(ulong sector, uint count, byte[] buffer, int offset)
		{
			while (count > 0)
			{
				ulong block = sector / BlockSectors;
				uint first = (uint)(sector % BlockSectors);
				uint part = Math.Min(count, BlockSectors - first);
				if (!ReadBlock(block, first, part, buffer, offset))
				{
					return false;
				}
				sector += part;
				count -= part;
				offset += (int)part * 512;
			}
			return true;
		}

		protected bool ReadParent(ulong sector, uint count, byte[] buffer, int offset)
		{
			if (Parent != null)
			{
				return Parent.Read(ParentStart + sector, count, buffer, offset);
			}
			Array.Clear(buffer, offset, (int)count * 512);
			return true;
		}

		/// <summary>Reads length bytes at position; what lies past the end of the file reads as zeros.</summary>
		protected bool ReadAt(long position, byte[] buffer, int offset, int length)
		{
			return ReadFile(File, position, buffer, offset, length);
		}

		public static bool ReadFile(Stream file, long position, byte[] buffer, int offset, int length)
		{
			Array.Clear(buffer, offset, length);
			try
			{
				file.Position = position;
				int done = 0;
				int read;
				while (done < length && (read = file.Read(buffer, offset + done, length - done)) > 0)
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

		public byte[] ReadBytes(long position, int length)
		{
			byte[] bytes = new byte[length];
			return ReadAt(position, bytes, 0, length) ? bytes : null;
		}

		/// <summary>Inflates deflate data (zlib-wrapped when skip is 2) into output; false when none comes out.</summary>
		public static bool Inflate(byte[] input, int skip, byte[] output)
		{
			try
			{
				using (DeflateStream stream = new DeflateStream(new MemoryStream(input, skip, input.Length - skip), CompressionMode.Decompress))
				{
					int done = 0;
					int read;
					while (done < output.Length && (read = stream.Read(output, done, output.Length - done)) > 0)
					{
						done += read;
					}
					return done > 0;
				}
			}
			catch (InvalidDataException)
			{
				return false;
			}
		}

		public override void Close()
		{
			File.Dispose();
			if (Parent != null)
			{
				Parent.Close();
			}
		}
	}

	/// <summary>
	/// Little- and big-endian numbers in byte arrays.
	/// </summary>
	internal static class Bytes
	{
		public static uint Big32(byte[] bytes, int offset)
		{
			return (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);
		}

		public static ulong Big64(byte[] bytes, int offset)
		{
			return (ulong)Big32(bytes, offset) << 32 | Big32(bytes, offset + 4);
		}

		public static void PutBig32(byte[] bytes, int offset, uint value)
		{
			bytes[offset] = (byte)(value >> 24);
			bytes[offset + 1] = (byte)(value >> 16);
			bytes[offset + 2] = (byte)(value >> 8);
			bytes[offset + 3] = (byte)value;
		}

		public static void PutBig64(byte[] bytes, int offset, ulong value)
		{
			PutBig32(bytes, offset, (uint)(value >> 32));
			PutBig32(bytes, offset + 4, (uint)value);
		}

		public static void PutLittle32(byte[] bytes, int offset, uint value)
		{
			BitConverter.GetBytes(value).CopyTo(bytes, offset);
		}

		public static void PutLittle64(byte[] bytes, int offset, ulong value)
		{
			BitConverter.GetBytes(value).CopyTo(bytes, offset);
		}

		public static string Ascii(byte[] bytes, int offset, int length)
		{
			return System.Text.Encoding.ASCII.GetString(bytes, offset, length).TrimEnd('\0');
		}
	}
}

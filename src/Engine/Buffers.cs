using System;
using System.IO;
using System.Text;

namespace Storage
{
	/// <summary>
	/// A place in a byte array: the engine's buffers, keys and path strings.
	/// </summary>
	internal struct BufferPointer
	{
		public byte[] Bytes;
		public int Offset;

		public BufferPointer(uint size)
		{
			Bytes = new byte[size];
			Offset = 0;
		}

		public byte this[int index]
		{
			get { return Bytes[Offset + index]; }
			set { Bytes[Offset + index] = value; }
		}

		public static NativeString ToSlice(ref BufferPointer pointer)
		{
			return new NativeString(pointer.Bytes, pointer.Offset);
		}

		public static BufferPointer AddOffset(ref BufferPointer pointer, int offset)
		{
			BufferPointer result = pointer;
			result.Offset += offset;
			return result;
		}

		public static void CopyInto(ref NativeString source, ref BufferPointer target, int length)
		{
			Array.Copy(source.Bytes, source.Offset, target.Bytes, target.Offset, length);
		}

		public static void Fill(BufferPointer target, byte value, int length)
		{
			for (int i = 0; i < length; i++)
			{
				target.Bytes[target.Offset + i] = value;
			}
		}
	}

	/// <summary>
	/// A string of bytes that ends at the first zero, in TextBuffer.LegacyCodePage, or a key of fixed length.
	/// </summary>
	internal struct NativeString
	{
		public byte[] Bytes;
		public int Offset;

		public NativeString(byte[] bytes, int offset)
		{
			Bytes = bytes;
			Offset = offset;
		}

		public int Length
		{
			get
			{
				int end = Offset;
				while (end < Bytes.Length && Bytes[end] != 0)
				{
					end++;
				}
				return end - Offset;
			}
		}

		public override string ToString()
		{
			if (Bytes == null)
			{
				return null;
			}
			return Encoding.GetEncoding(TextBuffer.LegacyCodePage).GetString(Bytes, Offset, Length);
		}

		public byte[] ToArray(int length)
		{
			byte[] result = new byte[length];
			Array.Copy(Bytes, Offset, result, 0, length);
			return result;
		}
	}

	/// <summary>
	/// A .NET string turned into the zero-ended bytes that the engine takes.
	/// </summary>
	internal struct TextBuffer
	{
		public static readonly int LegacyCodePage = Encoding.Default.CodePage;

		/// <summary>0 where paths are written with backslashes.</summary>
		public static readonly int PathSeparator = Path.DirectorySeparatorChar == '\\' ? 0 : 1;

		public NativeString Data;
		public uint ByteLength;

		public TextBuffer(string text, int codePage)
		{
			byte[] encoded = Encoding.GetEncoding(codePage).GetBytes(text);
			byte[] bytes = new byte[encoded.Length + 1];
			Array.Copy(encoded, bytes, encoded.Length);
			Data = new NativeString(bytes, 0);
			ByteLength = (uint)encoded.Length;
		}

		public string GetString()
		{
			return Data.ToString();
		}
	}

	/// <summary>
	/// A bounded string that the engine writes into.
	/// </summary>
	internal struct StringBuffer
	{
		public BufferPointer Buffer;
		public uint Capacity;

		public StringBuffer(uint capacity)
		{
			Buffer = new BufferPointer(capacity);
			Capacity = capacity;
		}
	}

	/// <summary>
	/// A run of strings, from an index on.
	/// </summary>
	internal struct ElementSpan
	{
		public NativeString[] Items;
		public int Offset;

		public ElementSpan(NativeString[] items, int offset)
		{
			Items = items;
			Offset = offset;
		}
	}
}

/*
 * Writes a version 1 qcow image of 4 KB clusters behind two table levels, optionally compressing
 * clusters through the native zlib or encrypting sectors with AES. Clusters stream in through
 * CopySectors and are appended from dataOffset. Their entries collect in second-level tables, each
 * allocated only when a cluster lands in its range. After the copy, the second-level tables are
 * written past the data, then the header with its first-level table goes at offset 0. RawDeflate
 * and ZStream bridge to zlib for compression.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Storage
{
	internal static partial class Module
	{
		private const int QcowClusterBits = 12;
		private const int QcowLevel2Bits = 9;

		/// <summary>
		/// A QEMU qcow (version 1) image of 4 KB clusters: Option 0 plain, 1 compressed, 2
		/// compressed at zlib level 2, 3 encrypted with AES-128-CBC under the 16-byte key.
		/// </summary>
		public static int ConvertToQemuQcow(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, int option, NativeString key)
		{
			DiskInfo info = default(DiskInfo);
			ReadDiskInfo(source, ref info);
			const uint clusterSectors = 1u << (QcowClusterBits - 9);
			ulong clusters = (info.SectorCount + clusterSectors - 1) / clusterSectors;
			// Clusters are rounded up, at 512 entries per second-level table. For example,
			// 1,008,000 sectors give 126,000 clusters and 247 first-level entries. Their 1,976
			// bytes after the 48-byte header round the data start up to 4096.
			int level1Entries = (int)((clusters + (1ul << QcowLevel2Bits) - 1) >> QcowLevel2Bits);
			ulong[][] tables = new ulong[level1Entries][];
			long dataOffset = (48 + level1Entries * 8L + 4095) / 4096 * 4096;
			Aes aes = null;
			if (option == 3)
			{
				aes = Aes.Create();
				aes.Key = key.ToArray(16);
				aes.Mode = CipherMode.CBC;
				// No padding is needed: each 512-byte sector is a whole run of 32 AES blocks.
				aes.Padding = PaddingMode.None;
			}
			FileStream output = CreateOutput(path.ToString());
			if (output == null)
			{
				return StatusFailed;
			}
			int result;
			using (output)
			{
				long next = dataOffset;
				result = CopySectors(reader, info.SectorCount, clusterSectors, progress, parameter, delegate(ulong sector, uint count, byte[] data)
				{
					if (SkipBlock(data, (int)count * 512))
					{
						return;
					}
					ulong cluster = sector / clusterSectors;
					ulong[] table = tables[cluster >> QcowLevel2Bits] ?? (tables[cluster >> QcowLevel2Bits] = new ulong[1 << QcowLevel2Bits]);
					// Option 1 uses zlib's default level (-1) and option 2 uses level 2; other
					// options compress nothing.
					byte[] packed = option == 1 || option == 2 ? RawDeflate(data, 1 << QcowClusterBits, option == 1 ? -1 : 2) : null;
					if (packed != null && packed.Length < 1 << QcowClusterBits)
					{
						// A compressed entry sets bit 63, puts the packed length from bit 51 (63 −
						// 12) up, and the offset below it. For example, 1,000 bytes at offset 8192
						// give 1 << 63 | 1000 << 51 | 8192.
						table[cluster & ((1ul << QcowLevel2Bits) - 1)] = 1ul << 63 | (ulong)packed.Length << (63 - QcowClusterBits) | (ulong)next;
						WriteAt(output, next, packed, 0, packed.Length);
						next += packed.Length;
						return;
					}
					// Compressed clusters are packed back to back, but a plain cluster starts on a
					// 512-byte boundary.
					next = (next + 511) / 512 * 512;
					if (aes != null)
					{
						// Each sector is encrypted on its own, in place. Its IV is the sector
						// number in the first 8 bytes, in machine byte order, with zeros after.
						// This happens after SkipBlock has judged the plaintext.
						for (uint i = 0; i < clusterSectors; i++)
						{
							byte[] iv = new byte[16];
							BitConverter.GetBytes(sector + i).CopyTo(iv, 0);
							using (ICryptoTransform transform = aes.CreateEncryptor(aes.Key, iv))
							{
								transform.TransformBlock(data, (int)i * 512, 512, data, (int)i * 512);
							}
						}
					}
					table[cluster & ((1ul << QcowLevel2Bits) - 1)] = (ulong)next;
					WriteAt(output, next, data, 0, 1 << QcowClusterBits);
					next += 1 << QcowClusterBits;
				});
				// The buffer spans all of dataOffset, so writing it also writes the first-level
				// table, zeros for absent tables, and the padding.
				byte[] header = new byte[dataOffset];
				header[0] = (byte)'Q';
				header[1] = (byte)'F';
				header[2] = (byte)'I';
				header[3] = 0xfb;
				Bytes.PutBig32(header, 4, 1);
				Bytes.PutBig64(header, 24, (ulong)info.SectorCount * 512);
				header[32] = QcowClusterBits;
				header[33] = QcowLevel2Bits;
				Bytes.PutBig32(header, 36, aes != null ? 1u : 0u);
				Bytes.PutBig64(header, 40, 48);
				next = (next + 4095) / 4096 * 4096;
				// One 4 KB buffer is reused; each table fills all 512 entries, so nothing stale
				// carries over.
				byte[] level2 = new byte[8 << QcowLevel2Bits];
				for (int i = 0; i < level1Entries; i++)
				{
					if (tables[i] != null)
					{
						Bytes.PutBig64(header, 48 + i * 8, (ulong)next);
						for (int j = 0; j < tables[i].Length; j++)
						{
							Bytes.PutBig64(level2, j * 8, tables[i][j]);
						}
						WriteAt(output, next, level2, 0, level2.Length);
						next += level2.Length;
					}
				}
				// Written last, once every second-level offset is known.
				WriteAt(output, 0, header, 0, header.Length);
			}
			return FinishOutput(path.ToString(), result);
		}

		/// <summary>
		/// Raw deflate with the 4 KB window that qcow readers inflate with; null when zlib fails.
		/// </summary>
		private static byte[] RawDeflate(byte[] data, int length, int level)
		{
			ZStream stream = new ZStream();
			int size = Marshal.SizeOf(typeof(ZStream));
			// Method 8 is deflate, and window bits -12 request raw output with a 4 KB window and
			// no zlib header. The version string and struct size let zlib reject a mismatched
			// layout.
			if (deflateInit2_(ref stream, level, 8, -12, 8, 0, "1.2.11", size) != 0)
			{
				return null;
			}
			// Leaves room beyond the input so an incompressible cluster can still finish in one
			// call.
			byte[] output = new byte[length + length / 8 + 64];
			GCHandle input = GCHandle.Alloc(data, GCHandleType.Pinned);
			GCHandle result = GCHandle.Alloc(output, GCHandleType.Pinned);
			try
			{
				stream.next_in = input.AddrOfPinnedObject();
				stream.avail_in = (uint)length;
				stream.next_out = result.AddrOfPinnedObject();
				stream.avail_out = (uint)output.Length;
				// Flush 4 finishes the stream. Only return code 1, stream end, means all output
				// fit; anything else yields null and the caller stores the cluster plain.
				int status = deflate(ref stream, 4);
				int written = output.Length - (int)stream.avail_out;
				// Freed before the status check, so zlib's state is released in both outcomes.
				deflateEnd(ref stream);
				if (status != 1)
				{
					return null;
				}
				Array.Resize(ref output, written);
				return output;
			}
			finally
			{
				input.Free();
				result.Free();
			}
		}

		/// <summary>
		/// Mirrors zlib's z_stream field by field, with UIntPtr for its unsigned long, which
		/// matches its size on 64-bit Linux. Allocator fields left zero select zlib's defaults.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct ZStream
		{
			public IntPtr next_in;
			public uint avail_in;
			public UIntPtr total_in;
			public IntPtr next_out;
			public uint avail_out;
			public UIntPtr total_out;
			public IntPtr msg;
			public IntPtr state;
			public IntPtr zalloc;
			public IntPtr zfree;
			public IntPtr opaque;
			public int data_type;
			public UIntPtr adler;
			public UIntPtr reserved;
		}

		[DllImport("libz.so.1")]
		private static extern int deflateInit2_(ref ZStream stream, int level, int method, int windowBits, int memLevel, int strategy, string version, int size);

		[DllImport("libz.so.1")]
		private static extern int deflate(ref ZStream stream, int flush);

		[DllImport("libz.so.1")]
		private static extern int deflateEnd(ref ZStream stream);
	}
}

/*
 * Reads a version-1 qcow image by cluster. Open takes the big-endian header and loads the
 * first-level table. Entry finds a block's second-level entry and keeps the last table it read.
 * ReadBlock reads plain clusters through the base class, decrypting them by sector when Encrypted,
 * or inflates compressed ones into a cached buffer. SetKey must run before an encrypted image is
 * read, because Decrypt uses the Aes object it creates.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Storage
{
	/// <summary>
	/// A QEMU qcow (version 1) image: two levels of cluster tables; clusters may be compressed
	/// (raw deflate) or encrypted (AES-128-CBC by sector, the sector number as the IV). The file
	/// holds no heads or sectors.
	/// </summary>
	internal class QcowState : BlockImageState
	{
		private ulong[] level1;
		private int clusterBits;
		private int level2Bits;
		private ulong[] level2;
		private ulong level2Offset;
		private byte[] cluster;
		private ulong clusterOffset = ulong.MaxValue;
		public bool Encrypted;
		private Aes aes;

		public QcowState(FileStream file) : base(file)
		{
		}

		public bool Open(byte[] header)
		{
			Geometry.SectorCount = (uint)(Bytes.Big64(header, 24) / 512);
			clusterBits = header[32];
			level2Bits = header[33];
			Encrypted = Bytes.Big32(header, 36) == 1;
			BlockSectors = 1u << (clusterBits - 9);
			// Rounds the size up to whole clusters: 100 sectors with 12 cluster bits is 51200
			// bytes, or 12.5 clusters, so this gives 13.
			ulong clusters = ((ulong)Geometry.SectorCount * 512 + (1ul << clusterBits) - 1) >> clusterBits;
			int entries = (int)((clusters + (1ul << level2Bits) - 1) >> level2Bits);
			byte[] bytes = ReadBytes((long)Bytes.Big64(header, 40), entries * 8);
			if (bytes == null || clusterBits < 9 || clusterBits > 16 || level2Bits < 6 || level2Bits > 16)
			{
				return false;
			}
			level1 = new ulong[entries];
			for (int i = 0; i < entries; i++)
			{
				level1[i] = Bytes.Big64(bytes, i * 8);
			}
			return true;
		}

		/// <summary>The key is the password, padded with zeros to 16 bytes.</summary>
		public void SetKey(byte[] key)
		{
			aes = Aes.Create();
			aes.Key = key;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.None;
		}

		private ulong Entry(ulong block)
		{
			ulong index = block >> level2Bits;
			if (index >= (ulong)level1.Length || level1[index] == 0)
			{
				return 0;
			}
			if (level2Offset != level1[index])
			{
				byte[] bytes = ReadBytes((long)level1[index], 8 << level2Bits);
				level2 = new ulong[1 << level2Bits];
				for (int i = 0; i < level2.Length; i++)
				{
					level2[i] = Bytes.Big64(bytes, i * 8);
				}
				level2Offset = level1[index];
			}
			// With 9 level-two bits, block 515 takes slot 3 of the table under first-level entry
			// 1.
			return level2[block & ((1ul << level2Bits) - 1)];
		}

		protected override bool ReadBlock(ulong block, uint first, uint count, byte[] buffer, int offset)
		{
			ulong entry = Entry(block);
			// Bit 63 marks a compressed cluster; an entry of 0 is unallocated and is not decrypted
			// below.
			if ((entry & 1ul << 63) == 0)
			{
				if (!base.ReadBlock(block, first, count, buffer, offset))
				{
					return false;
				}
				if (Encrypted && entry != 0)
				{
					for (uint i = 0; i < count; i++)
					{
						// The IV is the sector's number on the whole disk: block 2, with 8 sectors
						// a block and first 3, starts at sector 19.
						Decrypt(block * BlockSectors + first + i, buffer, offset + (int)i * 512);
					}
				}
				return true;
			}
			// A compressed cluster: its size in the bits above the offset.
			ulong position = entry & ((1ul << (63 - clusterBits)) - 1);
			if (position != clusterOffset)
			{
				int size = (int)((entry >> (63 - clusterBits)) & ((1ul << clusterBits) - 1));
				cluster = new byte[1 << clusterBits];
				byte[] packed = ReadBytes((long)position, size);
				if (packed == null || !Inflate(packed, 0, cluster))
				{
					return false;
				}
				clusterOffset = position;
			}
			Array.Copy(cluster, first * 512, buffer, offset, count * 512);
			return true;
		}

		private void Decrypt(ulong sector, byte[] buffer, int offset)
		{
			byte[] iv = new byte[16];
			BitConverter.GetBytes(sector).CopyTo(iv, 0);
			using (ICryptoTransform transform = aes.CreateDecryptor(aes.Key, iv))
			{
				transform.TransformBlock(buffer, offset, 512, buffer, offset);
			}
		}

		protected override long Locate(ulong block, uint first)
		{
			ulong entry = Entry(block);
			return entry == 0 ? -1 : (long)entry + first * 512L;
		}
	}
}

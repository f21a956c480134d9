/*
 * Writes the source as a VMDK, made of a descriptor plus one or more flat or sparse extents.
 * ConvertToVmware picks the create type from the Table and makes one VmdkExtentWriter per part. It
 * then feeds the sectors in order to the current writer and moves on when that writer is full.
 * Each writer goes through Open, Append until Full, Finish and Close. A sparse writer holds one
 * grain in memory, places kept grains after its reserved overhead, and writes its tables,
 * directory and header in Finish; Zlib packs compressed grains.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Storage
{
	internal static partial class Module
	{
		private static readonly string[] adapterTypes = { "ide", "buslogic", "lsilogic" };

		/// <summary>
		/// A VMware VMDK as the Table asks: one extent or one per part (Major 1), flat (Minor 1),
		/// compressed (Build 1) or sparse extents, for the adapter (Revision) and hardware version (Padding).
		/// </summary>
		public static int ConvertToVmware(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, object options)
		{
			Table table = (Table)options;
			DiskInfo info = default(DiskInfo);
			ReadDiskInfo(source, ref info);
			string file = path.ToString();
			// A split size of 0 gives one part of 0 sectors: no split, one extent.
			bool split = table.Major == 1 && table.PartList[0].Length != 0;
			bool flat = table.Minor == 1;
			bool compressed = !flat && table.Build == 1;
			// Compression applies only to sparse extents: unsplit it gives streamOptimized, and
			// split it gives twoGbMaxExtentSparse with compressed extents.
			string type = compressed && !split ? "streamOptimized" : split ? (flat ? "twoGbMaxExtentFlat" : "twoGbMaxExtentSparse") : flat ? "monolithicFlat" : "monolithicSparse";
			string stem = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file));
			VmdkExtentWriter[] extents = new VmdkExtentWriter[table.PartList.Length];
			StringBuilder lines = new StringBuilder();
			for (int i = 0; i < extents.Length; i++)
			{
				// A monolithic sparse disk is the file itself; otherwise the extent is named from
				// the path's stem. For disk.vmdk this gives disk-flat.vmdk, or disk-f002.vmdk and
				// disk-s002.vmdk for a second flat or sparse part.
				string name = !split && !flat ? file : stem + (!split ? "-flat" : (flat ? "-f" : "-s") + (i + 1).ToString("000")) + ".vmdk";
				uint length = split ? table.PartList[i].Length : info.SectorCount;
				lines.AppendFormat("RW {0} {1} \"{2}\"{3}\n", length, flat ? "FLAT" : "SPARSE", Path.GetFileName(name), flat ? " 0" : "");
				extents[i] = new VmdkExtentWriter(name, length, flat, compressed);
			}
			string descriptor = VmdkDescriptor(type, lines.ToString(), info, table.Revision, table.Padding + 3, null);
			int result = StatusFailed;
			try
			{
				// The descriptor must be set before Open, which reserves room for it in extent 0
				// only when it is non-null.
				if (split || flat)
				{
					File.WriteAllText(file, descriptor);
				}
				else
				{
					extents[0].Descriptor = descriptor;
				}
				foreach (VmdkExtentWriter extent in extents)
				{
					extent.Open();
				}
				int index = 0;
				// index is shared across chunks, since a chunk can cross an extent's end. With a
				// capacity of 100 and a 128-sector chunk, extent 0 takes 100 sectors and is
				// finished, and extent 1 takes the other 28.
				result = CopySectors(reader, info.SectorCount, ChunkSectors, progress, parameter, delegate(ulong sector, uint count, byte[] data)
				{
					for (uint done = 0; done < count; )
					{
						uint part = extents[index].Append(data, done, count - done);
						done += part;
						if (extents[index].Full)
						{
							extents[index++].Finish();
						}
					}
				});
				// An extent that no sector reached (an empty disk) gets its header too.
				for (int i = index; result == 0 && i < extents.Length; i++)
				{
					extents[i].Finish();
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
			}
			foreach (VmdkExtentWriter extent in extents)
			{
				extent.Close(result != 0);
			}
			return FinishOutput(file, result);
		}

		private static string VmdkDescriptor(string type, string extents, DiskInfo info, uint adapter, uint hardwareVersion, string parent)
		{
			uint heads = Math.Max(1, info.Heads);
			uint sectors = Math.Max(1, info.SectorsPerTrack);
			// Heads and sectors are at least 1, so the cylinder division cannot be by zero. The
			// CID is eight hex digits of a new GUID's hash. A null parent gives parentCID
			// ffffffff, and otherwise parent is inserted as given. Any adapter above 2 falls back
			// to the last entry.
			return "# Disk DescriptorFile\nversion=1\nCID=" + ((uint)Guid.NewGuid().GetHashCode()).ToString("x8") + "\n"
				+ (parent == null ? "parentCID=ffffffff\n" : parent) + "createType=\"" + type + "\"\n\n# Extent description\n" + extents
				+ "\n# The Disk Data Base\n#DDB\n\nddb.virtualHWVersion = \"" + hardwareVersion + "\"\nddb.geometry.cylinders = \""
				+ info.SectorCount / heads / sectors + "\"\nddb.geometry.heads = \"" + heads + "\"\nddb.geometry.sectors = \""
				+ sectors + "\"\nddb.adapterType = \"" + adapterTypes[Math.Min(adapter, 2)] + "\"\n";
		}

		/// <summary>Deflate in the zlib wrapping (header and Adler-32) that compressed grains take.</summary>
		internal static byte[] Zlib(byte[] data, int offset, int length)
		{
			// Writes the two zlib header bytes and then raw deflate. leaveOpen keeps packed usable
			// after the DeflateStream is disposed, which flushes it.
			MemoryStream packed = new MemoryStream();
			packed.WriteByte(0x78);
			packed.WriteByte(0x9c);
			using (DeflateStream deflate = new DeflateStream(packed, CompressionMode.Compress, true))
			{
				deflate.Write(data, offset, length);
			}
			// Adler-32 of the input, appended big-endian: a single byte 1 gives a = 2, b = 2 and
			// 0x00020002.
			uint a = 1;
			uint b = 0;
			for (int i = offset; i < offset + length; i++)
			{
				a = (a + data[i]) % 65521;
				b = (b + a) % 65521;
			}
			byte[] sum = new byte[4];
			Bytes.PutBig32(sum, 0, b << 16 | a);
			packed.Write(sum, 0, 4);
			return packed.ToArray();
		}
	}

	/// <summary>
	/// Writes one extent of a VMDK, the disk's sectors given in order: flat, or a hosted sparse
	/// extent of 64 KB grains that leaves out the grains of zeros, compressed ones as a stream.
	/// </summary>
	internal class VmdkExtentWriter
	{
		private const uint GrainSectors = 128;
		private const uint TableEntries = 512;

		private string path;
		private ulong capacity;
		private bool flat;
		private bool compressed;
		private FileStream file;
		private ulong written;
		private byte[] grain = new byte[GrainSectors * 512];
		/// <summary>
		/// The sector where each grain starts in the file, or 0 for grains never written.
		/// </summary>
		private uint[] grains;
		private long next;
		private long directorySector;
		private long overhead;
		public string Descriptor;

		public VmdkExtentWriter(string path, ulong capacity, bool flat, bool compressed)
		{
			this.path = path;
			this.capacity = capacity;
			this.flat = flat;
			this.compressed = compressed;
		}

		public bool Full
		{
			get { return written == capacity; }
		}

		private uint Tables
		{
			// The number of grain tables needed, rounded up: 32768 grains need 64 tables.
			get { return (uint)((grains.Length + TableEntries - 1) / TableEntries); }
		}

		public void Open()
		{
			file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
			if (flat)
			{
				return;
			}
			grains = new uint[(capacity + GrainSectors - 1) / GrainSectors];
			// An embedded descriptor takes sectors 1 to 20, and the directory follows it.
			long descriptorSectors = Descriptor == null ? 0 : 20;
			directorySector = 1 + descriptorSectors;
			// Without compression, the directory and 4 sectors per table are reserved up front; a
			// stream keeps its metadata after the grains. With a descriptor and 64 tables, this is
			// 21 + 1 + 256 = 278 sectors, rounded up to 384, so grains start at byte 196608.
			long metadata = compressed ? 0 : (Tables * 4 + 511) / 512 + Tables * 4;
			overhead = (directorySector + metadata + GrainSectors - 1) / GrainSectors * GrainSectors;
			next = overhead * 512;
			if (Descriptor != null)
			{
				byte[] text = Encoding.ASCII.GetBytes(Descriptor);
				file.Position = 512;
				file.Write(text, 0, text.Length);
			}
		}

		/// <summary>Takes as many of count sectors at sector first of data as the extent holds; answers how many.</summary>
		public uint Append(byte[] data, uint first, uint count)
		{
			// Never takes more than the extent still holds, so the caller passes the rest on to
			// the next extent.
			uint taken = (uint)Math.Min(count, capacity - written);
			if (flat)
			{
				file.Write(data, (int)first * 512, (int)taken * 512);
				written += taken;
				return taken;
			}
			for (uint done = 0; done < taken; )
			{
				// Copies up to the end of the current grain and flushes at each grain boundary or
				// at capacity. With 100 sectors written and 50 given, 28 sectors finish grain 0
				// and 22 start grain 1.
				uint inGrain = (uint)(written % GrainSectors);
				uint part = Math.Min(taken - done, GrainSectors - inGrain);
				Array.Copy(data, (first + done) * 512, grain, inGrain * 512, part * 512);
				done += part;
				written += part;
				if (written % GrainSectors == 0 || written == capacity)
				{
					// The grain just completed is the one holding the last written sector.
					FlushGrain((written - 1) / GrainSectors);
				}
			}
			return taken;
		}

		private void FlushGrain(ulong index)
		{
			// The last grain may be short, so the bytes past capacity are zeroed before the check.
			int length = (int)(Math.Min(GrainSectors, capacity - index * GrainSectors) * 512);
			Array.Clear(grain, length, grain.Length - length);
			// A grain that SkipBlock accepts keeps entry 0 and takes no room in the file.
			if (Module.SkipBlock(grain, grain.Length))
			{
				return;
			}
			grains[index] = (uint)(next / 512);
			file.Position = next;
			if (compressed)
			{
				byte[] packed = Module.Zlib(grain, 0, grain.Length);
				// A compressed grain is a 12-byte marker holding its first sector and packed
				// length, then the data, padded to a sector: 3000 packed bytes take 3072.
				byte[] marker = new byte[12];
				Bytes.PutLittle64(marker, 0, index * GrainSectors);
				Bytes.PutLittle32(marker, 8, (uint)packed.Length);
				file.Write(marker, 0, 12);
				file.Write(packed, 0, packed.Length);
				next += (12 + packed.Length + 511) / 512 * 512;
			}
			else
			{
				file.Write(grain, 0, grain.Length);
				next += grain.Length;
			}
			Array.Clear(grain, 0, grain.Length);
		}

		/// <summary>Writes the grain directory and tables and the header.</summary>
		public void Finish()
		{
			// Finish does nothing on a flat or already finished extent, so calling it again is
			// harmless.
			if (flat || file == null)
			{
				return;
			}
			uint tables = Tables;
			long directory = directorySector;
			long firstTable = directory + (tables * 4 + 511) / 512;
			if (compressed)
			{
				// Each table, then the directory, then the footer, each behind a marker; the stream ends with one.
				firstTable = next / 512 + 1;
				directory = firstTable + tables * 5;
				next = (directory + (tables * 4 + 511) / 512) * 512;
				for (uint i = 0; i < tables; i++)
				{
					WriteMarker((firstTable + i * 5 - 1) * 512, 4, 1);
				}
				WriteMarker((directory - 1) * 512, (tables * 4 + 511) / 512, 2);
			}
			// One buffer serves every table and is cleared after each, so the last, partly filled
			// table ends in zeros.
			byte[] table = new byte[TableEntries * 4];
			byte[] directoryBytes = new byte[tables * 4];
			for (uint i = 0; i < tables; i++)
			{
				long sector = firstTable + i * (compressed ? 5 : 4);
				Bytes.PutLittle32(directoryBytes, (int)i * 4, (uint)sector);
				Buffer.BlockCopy(grains, (int)(i * TableEntries) * 4, table, 0, (int)Math.Min(TableEntries, grains.Length - i * TableEntries) * 4);
				file.Position = sector * 512;
				file.Write(table, 0, table.Length);
				Array.Clear(table, 0, table.Length);
			}
			file.Position = directory * 512;
			file.Write(directoryBytes, 0, directoryBytes.Length);
			// The file is stretched so that its length reaches at least next.
			file.SetLength(Math.Max(file.Length, next));
			// A stream names its directory in the footer; an extent of a split disk in its header,
			// since a reader looks for the footer at the end of the descriptor's file.
			byte[] header = Header(compressed && Descriptor != null ? ulong.MaxValue : (ulong)directory);
			file.Position = 0;
			file.Write(header, 0, 512);
			if (compressed)
			{
				// After the metadata come a footer marker, a copy of the header naming the
				// directory, and an end-of-stream marker.
				WriteMarker(next, 1, 3);
				file.Position = next + 512;
				file.Write(Header((ulong)directory), 0, 512);
				WriteMarker(next + 1024, 0, 0);
			}
			file.Dispose();
			file = null;
		}

		private void WriteMarker(long position, long sectors, uint type)
		{
			byte[] marker = new byte[512];
			Bytes.PutLittle64(marker, 0, (ulong)sectors);
			Bytes.PutLittle32(marker, 12, type);
			file.Position = position;
			file.Write(marker, 0, 512);
		}

		private byte[] Header(ulong directory)
		{
			byte[] header = new byte[512];
			Bytes.PutLittle32(header, 0, VmdkSparseExtent.Magic);
			Bytes.PutLittle32(header, 4, compressed ? 3u : 1u);
			Bytes.PutLittle32(header, 8, compressed ? 0x30001u : 1u);
			Bytes.PutLittle64(header, 12, capacity);
			Bytes.PutLittle64(header, 20, GrainSectors);
			// The embedded descriptor sits at sector 1 and spans 20 sectors; without one, both
			// fields are 0.
			Bytes.PutLittle64(header, 28, Descriptor == null ? 0ul : 1ul);
			Bytes.PutLittle64(header, 36, Descriptor == null ? 0ul : 20ul);
			Bytes.PutLittle32(header, 44, TableEntries);
			Bytes.PutLittle64(header, 56, directory);
			Bytes.PutLittle64(header, 64, (ulong)overhead);
			header[73] = (byte)'\n';
			header[74] = (byte)' ';
			header[75] = (byte)'\r';
			header[76] = (byte)'\n';
			header[77] = compressed ? (byte)1 : (byte)0;
			return header;
		}

		/// <summary>Closes the file; removes it when the run did not succeed.</summary>
		public void Close(bool remove)
		{
			// file is already null after Finish, so only an unfinished extent is disposed here.
			if (file != null)
			{
				file.Dispose();
				file = null;
			}
			if (remove)
			{
				try
				{
					File.Delete(path);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}

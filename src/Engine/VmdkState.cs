/*
 * Joins the extents a VMware descriptor lists into one disk. Open scans each line for key-value
 * pairs and extent lines, opens sparse, flat or VMFS files, leaves ZERO extents as null and
 * records where each extent starts. Read splits a request at extent borders and sends each part to
 * its extent, to Parent for a null extent, or fills it with zeros. VmdkSparseExtent maps grains
 * through a directory of grain tables, keeping the last table and the last inflated grain for
 * reuse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Storage
{
	/// <summary>
	/// A VMware VMDK: the extents its descriptor lists, read one after another. What a sparse
	/// extent does not hold reads from the parent (parentFileNameHint), or as zeros.
	/// </summary>
	internal class VmdkState : DecodeState
	{
		/// <summary>
		/// Groups: 1 is the access mode, 2 the sector count, 3 the extent kind, 5 the quoted file
		/// name and 7 the optional sector offset into that file.
		/// </summary>
		private static readonly Regex extentLine = new Regex("^\\s*(RW|RDONLY|NOACCESS)\\s+(\\d+)\\s+(\\w+)(\\s+\"([^\"]*)\"(\\s+(\\d+))?)?");
		/// <summary>
		/// Matches key = value lines; quotes around the value are dropped, Open trims it, and a key
		/// seen again takes the later value.
		/// </summary>
		private static readonly Regex valueLine = new Regex("^\\s*([\\w.]+)\\s*=\\s*\"?([^\"]*)\"?");

		private List<ulong> starts = new List<ulong>();
		private List<DecodeState> extents = new List<DecodeState>();
		public Dictionary<string, string> Values = new Dictionary<string, string>();
		public DecodeState Parent;

		/// <summary>
		/// Opens the extents that the descriptor lists; file is the sparse extent that holds the
		/// descriptor, or null. Answers 0, or UnreadableKind, or -1 when an extent cannot be opened.
		/// </summary>
		public int Open(string descriptor, string folder, VmdkSparseExtent file, int flag)
		{
			ulong start = 0;
			foreach (string line in descriptor.Split('\n'))
			{
				Match value = valueLine.Match(line);
				if (value.Success)
				{
					Values[value.Groups[1].Value] = value.Groups[2].Value.Trim();
				}
				Match extent = extentLine.Match(line);
				if (!extent.Success)
				{
					continue;
				}
				ulong count = ulong.Parse(extent.Groups[2].Value);
				string kind = extent.Groups[3].Value;
				string path = Path.Combine(folder, extent.Groups[5].Value);
				DecodeState reader = null;
				// The sparse extent that held the descriptor serves every SPARSE line, and no file
				// is opened for it.
				if (kind == "SPARSE" && file != null)
				{
					reader = file;
				}
				else if (kind == "SPARSE")
				{
					FileStream stream = Module.OpenFile(path, flag);
					VmdkSparseExtent sparse = stream == null ? null : new VmdkSparseExtent(stream);
					if (sparse == null || !sparse.Open(sparse.ReadBytes(0, 512)))
					{
						return Module.StatusFailed;
					}
					reader = sparse;
				}
				else if (kind == "FLAT" || kind == "VMFS")
				{
					FileStream stream = Module.OpenFile(path, flag);
					if (stream == null)
					{
						return Module.StatusFailed;
					}
					DiskInfo geometry = default(DiskInfo);
					geometry.SectorSize = 512;
					// The offset field counts sectors, so 2048 starts the disk 1048576 bytes into
					// the file.
					reader = new RawFileState(stream, extent.Groups[7].Success ? long.Parse(extent.Groups[7].Value) * 512 : 0, geometry);
				}
				else if (kind != "ZERO")
				{
					return Module.UnreadableKind;
				}
				// A ZERO extent still takes its place in starts with a null reader, so its sectors
				// reach Read's Parent or zero branch.
				starts.Add(start);
				extents.Add(reader);
				start += count;
			}
			string heads;
			string sectors;
			if (Values.TryGetValue("ddb.geometry.heads", out heads) && Values.TryGetValue("ddb.geometry.sectors", out sectors))
			{
				// A value that does not parse leaves the field at 0.
				uint.TryParse(heads, out Geometry.Heads);
				uint.TryParse(sectors, out Geometry.SectorsPerTrack);
			}
			Geometry.SectorCount = (uint)start;
			Geometry.SectorSize = 512;
			return extents.Count == 0 ? Module.StatusFailed : 0;
		}

		/// <summary>Gives the sparse extents the parent, each at its own start.</summary>
		public void SetParent(DecodeState parent)
		{
			Parent = parent;
			for (int i = 0; i < extents.Count; i++)
			{
				VmdkSparseExtent sparse = extents[i] as VmdkSparseExtent;
				if (sparse != null)
				{
					sparse.Parent = parent;
					sparse.ParentStart = starts[i];
				}
			}
		}

		public override bool Read(ulong sector, uint count, byte[] buffer, int offset)
		{
			while (count > 0)
			{
				int index = starts.Count - 1;
				// Steps back to the last extent starting at or before sector; the first start is
				// always 0, so index 0 ends the search.
				while (index > 0 && starts[index] > sector)
				{
					index--;
				}
				ulong end = index + 1 < starts.Count ? starts[index + 1] : Geometry.SectorCount;
				// Starts of 0, 100 and 300 with a read of 200 sectors at 150 give 150 sectors from
				// extent 1, then 50 from extent 2.
				uint part = (uint)Math.Min(count, end - sector);
				DecodeState extent = extents[index];
				bool done;
				if (extent != null)
				{
					done = extent.Read(sector - starts[index], part, buffer, offset);
				}
				else if (Parent != null)
				{
					// The parent is read at the disk's own sector, not at the sector within the
					// extent.
					done = Parent.Read(sector, part, buffer, offset);
				}
				else
				{
					Array.Clear(buffer, offset, (int)part * 512);
					done = true;
				}
				if (!done)
				{
					return false;
				}
				sector += part;
				count -= part;
				offset += (int)part * 512;
			}
			return true;
		}

		public override void Close()
		{
			foreach (DecodeState extent in extents)
			{
				if (extent != null)
				{
					extent.Close();
				}
			}
			if (Parent != null)
			{
				Parent.Close();
			}
		}
	}

	/// <summary>
	/// A hosted sparse extent ("KDMV"): grains found through a directory of grain tables;
	/// grains may be compressed (zlib), each behind a 12-byte marker, with the directory at the end.
	/// </summary>
	internal class VmdkSparseExtent : BlockImageState
	{
		public const uint Magic = 0x564d444b;

		private uint[] directory;
		private uint tableEntries;
		private uint[] table;
		private uint tableSector;
		public bool Compressed;
		private byte[] grain;
		private uint grainSector;
		public string Descriptor;

		public VmdkSparseExtent(FileStream file) : base(file)
		{
		}

		public bool Open(byte[] header)
		{
			if (header == null || BitConverter.ToUInt32(header, 0) != Magic)
			{
				return false;
			}
			ulong directoryOffset = BitConverter.ToUInt64(header, 56);
			// A directory offset of all ones means the directory's position is in a second header
			// 1024 bytes before the end of the file.
			if (directoryOffset == ulong.MaxValue)
			{
				// The header at the end of a stream-optimized file tells where the directory is.
				byte[] footer = ReadBytes(File.Length - 1024, 512);
				if (footer == null || BitConverter.ToUInt32(footer, 0) != Magic)
				{
					return false;
				}
				directoryOffset = BitConverter.ToUInt64(footer, 56);
			}
			// Flag bit 16 marks grains that are stored compressed.
			Compressed = (BitConverter.ToUInt32(header, 8) & 0x10000) != 0;
			ulong capacity = BitConverter.ToUInt64(header, 12);
			BlockSectors = (uint)BitConverter.ToUInt64(header, 20);
			ulong descriptorSector = BitConverter.ToUInt64(header, 28);
			ulong descriptorSectors = BitConverter.ToUInt64(header, 36);
			tableEntries = BitConverter.ToUInt32(header, 44);
			Geometry.SectorCount = (uint)capacity;
			if (BlockSectors == 0 || tableEntries == 0)
			{
				return false;
			}
			// Each grain table covers BlockSectors times tableEntries sectors, rounded up: 2097152
			// sectors with 128-sector grains and 512 entries a table need 32 tables.
			int tables = (int)((capacity + (ulong)BlockSectors * tableEntries - 1) / ((ulong)BlockSectors * tableEntries));
			byte[] bytes = ReadBytes((long)directoryOffset * 512, tables * 4);
			directory = new uint[tables];
			Buffer.BlockCopy(bytes, 0, directory, 0, bytes.Length);
			if (descriptorSectors != 0)
			{
				Descriptor = System.Text.Encoding.ASCII.GetString(ReadBytes((long)descriptorSector * 512, (int)descriptorSectors * 512)).TrimEnd('\0');
			}
			return true;
		}

		private uint Entry(ulong block)
		{
			ulong index = block / tableEntries;
			if (index >= (ulong)directory.Length || directory[index] == 0)
			{
				return 0;
			}
			// The last table read is kept by its sector, so blocks under the same directory entry
			// read it only once.
			if (table == null || tableSector != directory[index])
			{
				byte[] bytes = ReadBytes((long)directory[index] * 512, (int)tableEntries * 4);
				table = new uint[tableEntries];
				Buffer.BlockCopy(bytes, 0, table, 0, bytes.Length);
				tableSector = directory[index];
			}
			return table[block % tableEntries];
		}

		protected override bool ReadBlock(ulong block, uint first, uint count, byte[] buffer, int offset)
		{
			uint entry = Entry(block);
			// An entry of 1 is a grain of zeros; 0 means no grain is stored and goes to the base
			// read, and Locate answers -1 for it.
			if (entry == 1)
			{
				Array.Clear(buffer, offset, (int)count * 512);
				return true;
			}
			if (entry == 0 || !Compressed)
			{
				return base.ReadBlock(block, first, count, buffer, offset);
			}
			if (grain == null || grainSector != entry)
			{
				byte[] marker = ReadBytes((long)entry * 512, 12);
				// The marker's last four bytes give the packed length, and the packed data follows
				// the 12-byte marker.
				byte[] packed = ReadBytes((long)entry * 512 + 12, (int)BitConverter.ToUInt32(marker, 8));
				grain = new byte[BlockSectors * 512];
				if (packed == null || !Inflate(packed, 2, grain))
				{
					// Clearing the cache on failure makes a later read try this grain again rather
					// than copy a half-filled buffer.
					grain = null;
					return false;
				}
				grainSector = entry;
			}
			Array.Copy(grain, first * 512, buffer, offset, count * 512);
			return true;
		}

		protected override long Locate(ulong block, uint first)
		{
			uint entry = Entry(block);
			return entry == 0 ? -1 : (long)entry * 512 + first * 512L;
		}
	}
}

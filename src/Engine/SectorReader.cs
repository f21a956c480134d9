namespace Storage
{
	/// <summary>
	/// Reads the source disk for a conversion; the space that the unused-space segment marks
	/// reads as zeros.
	/// </summary>
	internal class SectorReader
	{
		private DecodeState state;
		private Segment unused;

		public SectorReader(DecodeState state, Segment unused)
		{
			this.state = state;
			this.unused = unused;
		}

		public DiskInfo Geometry
		{
			get { return state.Geometry; }
		}

		/// <summary>Sectors past the end of the source read as zeros, for targets made larger to fit.</summary>
		public bool Read(ulong sector, uint count, byte[] buffer, int offset)
		{
			ulong end = state.Geometry.SectorCount;
			uint inside = sector >= end ? 0 : (uint)System.Math.Min(count, end - sector);
			System.Array.Clear(buffer, offset + (int)(inside * state.Geometry.SectorSize), (int)((count - inside) * state.Geometry.SectorSize));
			if (inside != 0 && !state.Read(sector, inside, buffer, offset))
			{
				return false;
			}
			if (unused != null)
			{
				ClearUnused(sector, count, buffer, offset);
			}
			return true;
		}

		/// <summary>Zeros the part of the sectors read that falls in the segment's unused runs.</summary>
		private void ClearUnused(ulong sector, uint count, byte[] buffer, int offset)
		{
			int low = 0;
			int high = unused.Unused.Count;
			while (low < high)
			{
				int middle = (low + high) / 2;
				if (unused.Unused[middle].Start + unused.Unused[middle].Count <= sector)
				{
					low = middle + 1;
				}
				else
				{
					high = middle;
				}
			}
			for (int i = low; i < unused.Unused.Count && unused.Unused[i].Start < sector + count; i++)
			{
				ulong first = System.Math.Max(sector, unused.Unused[i].Start);
				ulong last = System.Math.Min(sector + count, unused.Unused[i].Start + unused.Unused[i].Count);
				System.Array.Clear(buffer, offset + (int)((first - sector) * 512), (int)((last - first) * 512));
			}
		}
	}
}

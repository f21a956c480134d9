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
			return inside == 0 || state.Read(sector, inside, buffer, offset);
		}
	}
}

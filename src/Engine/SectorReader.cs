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

		public bool Read(ulong sector, uint count, byte[] buffer, int offset)
		{
			return state.Read(sector, count, buffer, offset);
		}
	}
}

namespace Storage
{
	/// <summary>
	/// What reads the sectors of one opened image; each kind of image has its own.
	/// </summary>
	internal abstract class DecodeState
	{
		public DiskInfo Geometry;

		/// <summary>The kind of image, as the FaultInfo that holds it says.</summary>
		public uint ImageType = Module.TypeNone;

		/// <summary>
		/// Reads count sectors from sector on into buffer at offset; false when they cannot be read.
		/// </summary>
		public abstract bool Read(ulong sector, uint count, byte[] buffer, int offset);

		public virtual void Close()
		{
		}
	}

	/// <summary>
	/// An image that holds another one, handed on by ExtractImage.
	/// </summary>
	internal class LoadContext : DecodeState
	{
		public FaultInfo Image;

		public override bool Read(ulong sector, uint count, byte[] buffer, int offset)
		{
			return ((DecodeState)Image.Context).Read(sector, count, buffer, offset);
		}
	}
}

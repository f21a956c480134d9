namespace Storage
{
	/// <summary>
	/// An image as the engine holds it: what OpenImage found, and the state that reads it.
	/// </summary>
	internal class FaultInfo
	{
		/// <summary>
		/// After a failed open, 17 marks a known kind that the program cannot read. After a
		/// successful one, nonzero means the image needs something more before it can be read
		/// (see Module.NeedsPassword and the others).
		/// </summary>
		public int ErrorCode;

		/// <summary>The kind of image opened (Module.TypeRawFile and the others).</summary>
		public uint ImageType;

		/// <summary>The DecodeState that reads the image.</summary>
		public object Context;
	}
}

namespace Storage
{
	internal static partial class Module
	{
		private static OperationStatus defaultStatus;

		public static ref OperationStatus DefaultStatus()
		{
			return ref defaultStatus;
		}

		/// <summary>0 when the image tool can compact or decompress the image.</summary>
		public static uint GetImageFlags(DecodeState state) { return 1; }

		public static int HasParentImage(DecodeState state) { return 0; }

		public static void InitStatus(ref OperationStatus status)
		{
			status = default(OperationStatus);
		}

		public static void FreeStatus(ref OperationStatus status) { }

		public static void CommitStatus(ref OperationStatus status, ref OperationStatus result) { }

		public static int CompactImage(NativeString path, FaultInfo image, Segment unused, ref OperationStatus status, byte mode, ReadCallback progress, object parameter) { return StatusFailed; }

		public static int CreateDifference(DecodeState state, NativeString path, NativeString differencePath) { return StatusFailed; }
	}
}

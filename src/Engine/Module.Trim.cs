namespace Storage
{
	internal static partial class Module
	{
		private static TextBuffer resultText;

		public static ref TextBuffer GetResultText()
		{
			return ref resultText;
		}

		public static Segment GarvetraDB_Alloc()
		{
			return new Segment();
		}

		public static void nkip_ct_ClearContents(Segment segment)
		{
			segment.Offset = 0;
			segment.Entries = new SegmentEntry[0];
		}

		public static int nkip_jt_MakeSearchStrForm(Segment segment, FaultInfo image) { return StatusFailed; }

		public static void ReleaseSegment(Segment segment)
		{
			nkip_ct_ClearContents(segment);
		}

		public static int CanTrim(FaultInfo image) { return 0; }

		public static Segment CreateTrimSegment(FaultInfo image, ref int status, ref uint count) { return null; }

		public static int RestoreType0(NativeString path, FaultInfo source, SectorReader reader, ref Type0RestoreState state, ReadCallback progress, object parameter) { return StatusFailed; }

		public static int RestoreType9(NativeString path, FaultInfo source, SectorReader reader, ref Type9RestoreState state, ReadCallback progress, object parameter) { return StatusFailed; }

		public static int RestoreType14(NativeString path, FaultInfo source, SectorReader reader, ref Type14RestoreState state, ReadCallback progress, object parameter) { return StatusFailed; }

		public static int RestoreType18(NativeString path, FaultInfo source, SectorReader reader, ref Type18RestoreState state, ReadCallback progress, object parameter) { return StatusFailed; }

		public static void CommitType0(ref Type0RestoreState state, ref TextBuffer result) { }

		public static void CommitType9(ref Type9RestoreState state, ref TextBuffer result) { }

		public static void CommitType14(ref Type14RestoreState state, ref TextBuffer result) { }

		public static void CommitType18(ref Type18RestoreState state, ref TextBuffer result) { }

		public static void DiscardType0(ref Type0RestoreState state) { }

		public static void DiscardType9(ref Type9RestoreState state) { }

		public static void DiscardType14(ref Type14RestoreState state) { }

		public static void DiscardType18(ref Type18RestoreState state) { }
	}
}

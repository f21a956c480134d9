/*
 * SDT/SDTP 検索文字列の生成
 */
using System.Windows.Forms;
using Storage;

namespace App.About {
	internal class ImageValidator
	{
		//[SDT/SDTP]検索文字列の生成･表示
		public static Segment Validate(FaultInfo image)
		{
			Segment segment;
			uint count;
			uint i;

			// A null segment is reported with the same message as a fill failure.
			if ((segment = Module.CreateSegment()) == null) {
				MessageBox.Show(ResourceText.GetText("SdtppMessage1"));
				return null;
			}
			Module.ClearSegment(segment);

			// 検索文字列生成
			if (Module.FillSegment(segment, image) != 0) {
				MessageBox.Show(ResourceText.GetText("SdtppMessage1"));
				// The segment is released before returning null, so the caller gets nothing to
				// free on failure.
				Module.ReleaseSegment(segment);
				return null;
			}

			// 表示
			for (count = 0, i = 0; i < segment.Offset; ++i) {
				// Only the first Offset entries are scanned, and any entry whose Position is
				// uint.MaxValue is skipped; for example, Offset 3 with one such entry gives a
				// count of 2.
				if (segment.Entries[(int)i].Position != uint.MaxValue) {
					++count;
				}
			}
			if (count == 0) {
				MessageBox.Show(ResourceText.GetText("SdtppMessage2"));
			} else {
				MessageBox.Show(string.Format(ResourceText.GetText("SdtppMessage3"), count));
			}

			// On success the caller owns segment; both failure paths return null.
			return segment;
		}
	}
}

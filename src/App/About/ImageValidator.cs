/*
 * SDT/SDTP 検索文字列の生成
 */
using System.Windows.Forms;
using Storage;

namespace App.About {
	internal class ImageValidator
	{
		//[SDT/SDTP]検索文字列の生成･表示
		public static Segment Validate(FaultInfo gr)
		{
			Segment ndb;
			uint c;
			uint i;

			if ((ndb = Module.GarvetraDB_Alloc()) == null) {
				MessageBox.Show(ResourceText.GetText("SdtppMessage1"));
				return null;
			}
			Module.nkip_ct_ClearContents(ndb);

			// 検索文字列生成
			if (Module.nkip_jt_MakeSearchStrForm(ndb, gr) != 0) {
				MessageBox.Show(ResourceText.GetText("SdtppMessage1"));
				Module.ReleaseSegment(ndb);
				return null;
			}

			// 表示
			for (c = 0, i = 0; i < ndb.Offset; ++i) {
				if (ndb.Entries[(int)i].Position != uint.MaxValue) {
					++c;
				}
			}
			if (c == 0) {
				MessageBox.Show(ResourceText.GetText("SdtppMessage2"));
			} else {
				MessageBox.Show(string.Format(ResourceText.GetText("SdtppMessage3"), c));
			}

			// On success the caller owns ndb; both failure paths return null.
			return ndb;
		}
	}
}

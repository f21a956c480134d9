/*
 * Checks the free-space segment: which runs of a FAT disk count as unused, how the wizard's file
 * system box builds and drops that segment, and how the trim rewrites an image in place.
 * SegmentRulesForFatAndOtherPartitions calls Module directly: CreateImage, OpenRawImage with a
 * geometry, FillSegment, then CloseImage before the same handle is opened on new bytes. The wizard
 * tests compare the Disks.FatFiles listing of the FAT disk before and after the segment is used.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.About;
using Storage;
using Xunit;

namespace Garvetra.Tests
{
	public class SegmentTests
	{
		private static FaultInfo Open(string path)
		{
			FaultInfo image = Module.CreateImage();
			Assert.Equal(0, Module.OpenImage(image, new TextBuffer(path, TextBuffer.LegacyCodePage).Data, 1));
			return image;
		}

		[Fact]
		public void FileSystemBoxSkipsFreeSpaceAndKeepsTheFiles()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				Disks.MakeFatDisk(wizard.File("fat.raw"));
				string image = Disks.Make(wizard, File.ReadAllBytes(wizard.File("fat.raw")), "fat.vdi", "vdi");
				RawAndBlankTests.OpenSource(wizard, image);
				wizard.Next();
				// Checking the box before Next builds the segment that the context keeps in
				// TrimSegment.
				wizard.Field<CheckBox>("fileSystemCheckBox").Checked = true;
				wizard.Field<ComboBox>("destTypeBox").SelectedIndex = (int)DiskFormat.VirtualBox;
				wizard.Next();
				Assert.Equal(string.Format(WizardDriver.Text("SdtppMessage3"), 3), wizard.Messages.Last());
				string trimmed = TargetTests.Finish(wizard, "trimmed.vdi");
				// 3 << 20 is 3,145,728 bytes, so the converted image must be more than 3 MB
				// smaller than the source.
				Assert.True(new FileInfo(trimmed).Length < new FileInfo(image).Length - (3 << 20));
				File.WriteAllBytes(wizard.File("trimmed.raw"), Disks.QemuRead(trimmed));
				// The listings before and after must match, so the skipped runs held no file data.
				Assert.Equal(Disks.FatFiles(wizard.File("fat.raw")), Disks.FatFiles(wizard.File("trimmed.raw")));
				Assert.Contains("kept by every file system", Disks.FatFiles(wizard.File("trimmed.raw")));

				// Unchecking on the way back frees the segment.
				for (int i = 0; i < 3; i++)
				{
					// Three Backs reach the destination type page again, and the box keeps its
					// check.
					wizard.Back();
				}
				Assert.Equal(WizardForm.DestinationTypePageIndex, wizard.PageIndex);
				Assert.True(wizard.Field<CheckBox>("fileSystemCheckBox").Checked);
				wizard.Field<CheckBox>("fileSystemCheckBox").Checked = false;
				wizard.Next();
				Assert.Null(WizardDriver.Field<ConversionContext>(wizard.Form, "context").TrimSegment);
			}
		}

		[Fact]
		public void DiskWithNoFileSystemReportsNone()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				RawAndBlankTests.OpenNewImage(wizard, 1);
				wizard.Field<CheckBox>("fileSystemCheckBox").Checked = true;
				wizard.Next();
				Assert.Equal(WizardDriver.Text("SdtppMessage2"), wizard.Messages.Last());
				// Even with no file system found, the context keeps a non-null TrimSegment.
				Assert.NotNull(WizardDriver.Field<ConversionContext>(wizard.Form, "context").TrimSegment);
			}
		}

		[Fact]
		public void SegmentRulesForFatAndOtherPartitions()
		{
			string folder = Path.Combine(Path.GetTempPath(), "garvetra-segment");
			Directory.CreateDirectory(folder);
			string raw = Path.Combine(folder, "fat.raw");
			Disks.MakeFatDisk(raw);
			FaultInfo image = Module.CreateImage();
			// 131072 sectors of 512 bytes give 67,108,864 bytes, a 64 MB disk; the geometry is
			// passed by ref.
			DiskInfo geometry = new DiskInfo { SectorCount = 131072, Heads = 16, SectorsPerTrack = 63, SectorSize = 512 };
			Assert.Equal(0, Module.OpenRawImage(image, new TextBuffer(raw, TextBuffer.LegacyCodePage).Data, 1, 0, ref geometry));
			Segment segment = Module.CreateSegment();
			Assert.Equal(0, Module.FillSegment(segment, image));
			// Only the first Offset entries are compared; after the positions 2048, 6144 and 16384
			// they end with uint.MaxValue.
			Assert.Equal(new uint[] { 2048, 6144, 16384, uint.MaxValue }, segment.Entries.Take((int)segment.Offset).Select(entry => entry.Position));

			// The free runs of each FAT add up to the free space that mtools reports.
			for (int i = 0; i < 3; i++)
			{
				uint start = Disks.FatPartitions[i];
				// A run belongs to partition i when it starts at or after FatPartitions[i] and
				// before FatPartitions[i + 1], so the third partition needs a fourth bound. The
				// summed sector counts times 512 give bytes.
				ulong free = (ulong)segment.Unused.Where(run => run.Start >= start && run.Start < Disks.FatPartitions[i + 1]).Sum(run => (long)run.Count) * 512;
				// mdir is pointed at byte start * 512 of the raw file with the @@ offset form, and
				// the last line holding "bytes free" is kept.
				string reported = Disks.Run("mdir", "-i \"" + raw + "@@" + start * 512L + "\" ::").Split('\n').Last(line => line.Contains("bytes free"));
				// Every digit of that line is joined into one number, so any grouping characters
				// in the printed figure are dropped.
				Assert.Equal(ulong.Parse(new string(reported.Where(char.IsDigit).ToArray())), free);
			}
			// Each run must end at least one sector before the next starts, so the runs are sorted
			// and no two touch or overlap.
			Assert.True(segment.Unused.Zip(segment.Unused.Skip(1), (a, b) => a.Start + a.Count < b.Start).All(apart => apart));
			Module.CloseImage(image);

			// A disk with no partition table, and one whose only partition holds no FAT.
			byte[] disk = new byte[1 << 20];
			File.WriteAllBytes(raw, disk);
			// 2048 × 512 bytes is the 1 MB of zeros, and with no table FillSegment leaves Offset
			// at 0.
			geometry.SectorCount = 2048;
			Assert.Equal(0, Module.OpenRawImage(image, new TextBuffer(raw, TextBuffer.LegacyCodePage).Data, 1, 0, ref geometry));
			Assert.Equal(0, Module.FillSegment(segment, image));
			Assert.Equal(0u, segment.Offset);
			// Fills the first partition table entry at byte 446 with a type byte at +4, start
			// sector 1 at +8 and 100 sectors at +12, then the 0x55 0xaa signature at 510. The
			// partition's own sectors stay zero.
			disk[446 + 4] = 0x06;
			disk[446 + 8] = 1;
			disk[446 + 12] = 100;
			disk[510] = 0x55;
			disk[511] = 0xaa;
			// The image is closed before the file is rewritten and opened again after, so
			// FillSegment reads the new table.
			Module.CloseImage(image);
			File.WriteAllBytes(raw, disk);
			Assert.Equal(0, Module.OpenRawImage(image, new TextBuffer(raw, TextBuffer.LegacyCodePage).Data, 1, 0, ref geometry));
			// ClearSegment empties the segment before it is filled a second time.
			Module.ClearSegment(segment);
			Assert.Equal(0, Module.FillSegment(segment, image));
			// The whole entry list is only the uint.MaxValue end marker, and there are no unused
			// runs.
			Assert.Equal(new[] { uint.MaxValue }, segment.Entries.Select(entry => entry.Position));
			Assert.Empty(segment.Unused);
			Module.CloseImage(image);
			Directory.Delete(folder, true);
		}

		[Fact]
		public void TrimInPlaceRewritesTheSourceSmallerWithTheSameFiles()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				Disks.MakeFatDisk(wizard.File("fat.raw"));
				string image = Disks.Make(wizard, File.ReadAllBytes(wizard.File("fat.raw")), "fat.vdi", "vdi");
				string fixedImage = Disks.Make(wizard, new byte[1 << 20], "fixed.vhd", "vpc", "-o subformat=fixed");
				long before = new FileInfo(image).Length;
				// The first 512 bytes are kept to compare header fields after the trim.
				byte[] header = File.ReadAllBytes(image).Take(512).ToArray();
				// The trim box is checked before any source is opened, so opening a source takes
				// the in-place trim path.
				wizard.Check("trimCheckBox");
				RawAndBlankTests.OpenSource(wizard, fixedImage);
				Assert.Equal(WizardDriver.Text("IsppMessage6"), wizard.Messages.Last());

				// With No answered, IsppMessage7 leaves the source page open; with Yes, the run
				// starts at once and the destination pages are skipped.
				wizard.Answer = DialogResult.No;
				RawAndBlankTests.OpenSource(wizard, image);
				Assert.Equal(WizardDriver.Text("IsppMessage7"), wizard.Messages.Last());
				Assert.Equal(WizardForm.SourcePageIndex, wizard.PageIndex);

				wizard.Answer = DialogResult.Yes;
				RawAndBlankTests.OpenSource(wizard, image);
				Assert.Equal(WizardForm.ConvertProgressPageIndex, wizard.PageIndex);
				Assert.Equal(WizardDriver.Text("CppMessage2"), wizard.WaitForResult());
				Assert.True(new FileInfo(image).Length < before - (3 << 20));
				// No .garvetra folder is left beside the image after the run.
				Assert.False(Directory.Exists(wizard.File(".garvetra")));
				File.WriteAllBytes(wizard.File("trimmed.raw"), Disks.QemuRead(image));
				Assert.Equal(Disks.FatFiles(wizard.File("fat.raw")), Disks.FatFiles(wizard.File("trimmed.raw")));
				// The image keeps its text and UUIDs.
				byte[] after = File.ReadAllBytes(image);
				// Compares bytes 0 to 63 and 392 to 423 of the header before and after the trim.
				Assert.Equal(header.Take(64).Concat(header.Skip(392).Take(32)), after.Take(64).Concat(after.Skip(392).Take(32)));

				// The trim and its segment went with the trimmed image: a new blank image, then
				// another image file, go their usual ways.
				wizard.Back();
				wizard.Check("newImageRadioButton");
				wizard.Next();
				Assert.Equal(WizardForm.SizePageIndex, wizard.PageIndex);
				wizard.Back();
				wizard.Check("fileRadioButton");
				// The trim box is unchecked again before the fixed VHD is opened, so it takes the
				// usual path.
				wizard.Field<CheckBox>("trimCheckBox").Checked = false;
				RawAndBlankTests.OpenSource(wizard, fixedImage);
				Assert.Equal(WizardForm.DestinationTypePageIndex, wizard.PageIndex);
				// The file system box comes back unchecked for the new source.
				Assert.False(wizard.Field<CheckBox>("fileSystemCheckBox").Checked);
			}
		}
	}
}

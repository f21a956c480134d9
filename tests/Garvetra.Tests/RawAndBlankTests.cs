/*
 * Drives the conversion wizard from a raw file or a new blank image, then checks the bytes
 * written, the messages shown and which page stays open. The three static helpers are shared with
 * the other test classes. OpenSource or OpenNewImage leave the wizard on the page after the
 * source, and ConvertTo takes it from the destination type page to the end of the run. Each test
 * owns one WizardDriver, whose File paths hold its inputs and outputs.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.About;
using Storage;
using Xunit;

namespace Garvetra.Tests
{
	public class RawAndBlankTests
	{
		/// <summary>Source page: the file radio with a file name, then Next.</summary>
		internal static void OpenSource(WizardDriver wizard, string path)
		{
			wizard.Type("fileNameTextBox", path);
			wizard.Next();
		}

		/// <summary>Source page: a new blank image of the size, through the size page.</summary>
		internal static void OpenNewImage(WizardDriver wizard, int megabytes)
		{
			wizard.Check("newImageRadioButton");
			wizard.Next();
			Assert.Equal(WizardForm.SizePageIndex, wizard.PageIndex);
			// The size is typed in megabytes, so 1 gives the 1,048,576-byte image that
			// NewBlankImageConvertsToZeros expects.
			wizard.Type("sizeBox", megabytes.ToString());
			wizard.Next();
		}

		/// <summary>From the destination page: the format, its option page, the file name page, the run.</summary>
		internal static string ConvertTo(WizardDriver wizard, DiskFormat format, string output)
		{
			Assert.Equal(WizardForm.DestinationTypePageIndex, wizard.PageIndex);
			// The combo index is the enum value cast to int, so the order of DiskFormat must match
			// the order of the combo's items.
			wizard.Field<ComboBox>("destTypeBox").SelectedIndex = (int)format;
			wizard.Next();
			// The second Next passes the format's option page with its defaults.
			wizard.Next();
			Assert.Equal(WizardForm.FileNamePageIndex, wizard.PageIndex);
			wizard.Type("fileNameTextBox", output);
			wizard.Next();
			Assert.Equal(WizardForm.ConvertProgressPageIndex, wizard.PageIndex);
			return wizard.WaitForResult();
		}

		[Fact]
		public void RawFileBehindAHeaderConvertsToPlainRaw()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				// A 512-byte header in front of 2 MB of disk data; with offset 512, 4096 sectors
				// of 512 bytes take exactly the 2,097,152 bytes after it.
				byte[] data = new byte[512 + 2 * 1024 * 1024];
				for (int i = 0; i < data.Length; i++)
				{
					// i * 7 alone repeats every 256 bytes, so a read 512 bytes off would still
					// match; the i / 511 term shifts it. For example, i = 511 gives 3577 + 1 =
					// 3578, stored as 250.
					data[i] = (byte)(i * 7 + i / 511);
				}
				File.WriteAllBytes(wizard.File("disk.bin"), data);
				OpenSource(wizard, wizard.File("disk.bin"));
				Assert.Equal(WizardForm.GeometryPageIndex, wizard.PageIndex);
				wizard.Type("offsetBox", "512");
				wizard.Type("sectorCountBox", "4096");
				wizard.Type("headsBox", "16");
				wizard.Type("sectorsBox", "63");
				wizard.Type("bytesPerSectorBox", "512");
				// Next from the geometry page goes to the destination type page, where the format
				// is picked.
				wizard.Next();

				wizard.Field<ComboBox>("destTypeBox").SelectedIndex = (int)DiskFormat.PlainImage;
				wizard.Next();
				Assert.Equal(WizardForm.ConvertCheckPageIndex, wizard.PageIndex);
				Assert.Equal(WizardDriver.Text("TbppCanConvert"), wizard.Field<Label>("statusLabel").Text);
				wizard.Next();
				wizard.Type("fileNameTextBox", wizard.File("out.img"));
				wizard.Next();

				Assert.Equal(WizardDriver.Text("CppMessage2"), wizard.WaitForResult());
				// The output must equal the file with its first 512 bytes dropped, which is the
				// offset typed above.
				Assert.Equal(data.Skip(512).ToArray(), File.ReadAllBytes(wizard.File("out.img")));
			}
		}

		[Fact]
		public void NewBlankImageConvertsToZeros()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				RawAndBlankTests.OpenNewImage(wizard, 1);

				Assert.Equal(WizardDriver.Text("CppMessage2"), ConvertTo(wizard, DiskFormat.PlainImage, wizard.File("blank.img")));
				Assert.Equal(new byte[1024 * 1024], File.ReadAllBytes(wizard.File("blank.img")));
			}
		}

		[Fact]
		public void EmptyNamesAndLettersInNumbersKeepThePage()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				// A name of only a space keeps the source page and adds exactly one message.
				OpenSource(wizard, " ");
				Assert.Equal(WizardForm.SourcePageIndex, wizard.PageIndex);
				Assert.Equal(new[] { WizardDriver.Text("IsppMessage1") }, wizard.Messages);

				OpenSource(wizard, wizard.File("missing.img"));
				Assert.Equal(WizardDriver.Text("IsppMessage3"), wizard.Messages.Last());

				// The 4096-byte file of zeros opens on the raw geometry page, where the number
				// boxes are checked.
				File.WriteAllBytes(wizard.File("disk.bin"), new byte[4096]);
				OpenSource(wizard, wizard.File("disk.bin"));
				wizard.Type("headsBox", "1x");
				wizard.Next();
				Assert.Equal(WizardForm.GeometryPageIndex, wizard.PageIndex);
				TextBox heads = wizard.Field<TextBox>("headsBox");
				// The rejected heads text is selected whole, so the next typing replaces it.
				Assert.Equal(heads.Text.Length, heads.SelectionLength);

				// The offset box drops what is not a digit as it is typed.
				wizard.Type("offsetBox", "5a12");
				Assert.Equal("512", wizard.Field<TextBox>("offsetBox").Text);
				// Typed key by key, the next digit goes where the dropped letter was.
				TextBox offset = wizard.Field<TextBox>("offsetBox");
				offset.Text = "";
				foreach (char typed in "40a96")
				{
					offset.SelectedText = typed.ToString();
				}
				Assert.Equal("4096", offset.Text);

				// A sector count past the end of the file cannot be opened.
				wizard.Type("headsBox", "16");
				// At offset 4096, 8 sectors of 512 bytes need bytes 4096 to 8191, which lie past
				// the end of the 4096-byte file.
				wizard.Type("sectorCountBox", "8");
				wizard.Next();
				Assert.Equal(WizardForm.GeometryPageIndex, wizard.PageIndex);
				Assert.Equal(WizardDriver.Text("IsbippMessage1"), wizard.Messages.Last());

				// At offset 0 the same 8 sectors take exactly the 4096 bytes of the file, so Next
				// goes on.
				wizard.Type("offsetBox", "0");
				wizard.Next();
				Assert.Equal(WizardForm.DestinationTypePageIndex, wizard.PageIndex);
				wizard.Back();
				Assert.Equal(WizardForm.GeometryPageIndex, wizard.PageIndex);
				wizard.Back();
				Assert.Equal(WizardForm.SourcePageIndex, wizard.PageIndex);
			}
		}

		[Fact]
		public void ClosingWhileConvertingAsksAndYesStopsTheRun()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				// A 1024 MB image keeps the run going while the form is closed twice.
				RawAndBlankTests.OpenNewImage(wizard, 1024);
				wizard.Field<ComboBox>("destTypeBox").SelectedIndex = (int)DiskFormat.PlainImage;
				wizard.Next();
				wizard.Next();
				wizard.Type("fileNameTextBox", wizard.File("big.img"));
				wizard.Next();
				// Finish is disabled while the run is going.
				Assert.False(wizard.Flags.FinishEnabled);

				int asked = 0;
				// Returns false for any other dialog; the first confirmation is answered No and
				// the second Yes.
				wizard.OnDialog = dialog =>
				{
					if (!(dialog is ConfirmDialog))
					{
						return false;
					}
					asked++;
					dialog.DialogResult = asked == 1 ? DialogResult.No : DialogResult.Yes;
					return true;
				};
				Label progress = wizard.Field<Label>("progressLabel");
				// Waits until the progress label shows text, so that both closes happen during the
				// run.
				Assert.True(wizard.WaitFor(() => progress.Text.Length > 0));
				wizard.Form.Close();
				// After the first close, answered No, the status label shows CppMessage1.
				Assert.Equal(1, asked);
				Assert.Equal(WizardDriver.Text("CppMessage1"), wizard.Field<Label>("statusLabel").Text);
				wizard.Form.Close();
				Assert.Equal(2, asked);

				// The stopped run ends with CppMessage3, the form stays open and no big.img is
				// left.
				Assert.Equal(WizardDriver.Text("CppMessage3"), wizard.WaitForResult());
				Assert.True(wizard.Form.Visible);
				Assert.False(File.Exists(wizard.File("big.img")));

				// Finish then hides the form within 5000 ms.
				wizard.Flags.finishButton.PerformClick();
				Assert.True(wizard.WaitFor(() => !wizard.Form.Visible, 5000));
			}
		}
	}
}

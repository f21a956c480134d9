/*
 * Converts 3 MB patterned disks through the wizard into growing, sparse, compressed or encrypted
 * targets and checks each result with qemu-img, which reads the image back as raw bytes. Each
 * format leads to its own option page. That page's choice decides whether the size rounds up or
 * down to whole cylinders, which header is written, or how the data is stored.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.About;
using Storage;
using Xunit;

namespace Garvetra.Tests
{
	public class GrowingTargetTests
	{
		// 3 MB is not whole cylinders of 16 heads and 63 sectors: 6144 sectors lie between 6048 and 7056.
		[Theory]
		[InlineData("incrementRadioButton", false, 7056, "WithouFreSpacExt")]
		[InlineData("decrementRadioButton", true, 6048, "WithoutFreeSpace")]
		public void ParallelsIsResizedAndTakesTheOlderHeader(string direction, bool compatibility, int sectors, string magic)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(3);
				// The raw source has 6144 sectors; the increment choice rounds up to 7 cylinders
				// of 16 × 63 = 1008 sectors (7056), and the decrement choice rounds down to 6
				// (6048).
				TargetTests.OpenRaw(wizard, data, DiskFormat.Parallels);
				Assert.Equal(WizardForm.CompatibilityPageIndex, wizard.PageIndex);
				Assert.Equal(WizardDriver.Text("TppCanConvert2"), wizard.Field<Label>("statusLabel").Text);
				wizard.Check(direction);
				wizard.Field<CheckBox>("compatibilityCheckBox").Checked = compatibility;
				string image = TargetTests.Finish(wizard, "disk.hdd");
				// The first 16 bytes of the written file are its header magic, which the
				// compatibility box selects.
				Assert.Equal(magic, System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(image), 0, 16));
				Assert.Equal(TargetTests.Resized(data, sectors * 512L), Disks.QemuRead(image));
			}
		}

		[Theory]
		[InlineData("incrementRadioButton", 7056)]
		[InlineData("decrementRadioButton", 6048)]
		public void BochsGrowingIsResizedAndQemuReadsIt(string direction, int sectors)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(3);
				TargetTests.OpenRaw(wizard, data, DiskFormat.Bochs);
				Assert.Equal(WizardForm.IncDecPageIndex, wizard.PageIndex);
				wizard.Check(direction);
				string image = TargetTests.Finish(wizard, "disk.img");
				Assert.Equal(TargetTests.Resized(data, sectors * 512L), Disks.QemuRead(image));
				// Pattern leaves the middle megabyte all zero, so a file under 3 MB shows that the
				// zero megabyte was not stored.
				Assert.True(new FileInfo(image).Length < data.Length);
			}
		}

		[Fact]
		public void BochsSparseReadsBackThroughTheWizard()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(3);
				TargetTests.OpenRaw(wizard, data, DiskFormat.RawImage);
				Assert.Equal(WizardForm.ConvertOptionPageIndex, wizard.PageIndex);
				wizard.Check("incRadioButton");
				string image = TargetTests.Finish(wizard, "sparse.img");
				for (int i = 0; i < 6; i++)
				{
					// Six steps back bring the wizard to where OpenSource begins, so the image
					// just written can be read as a source and converted back to plain bytes of
					// 7056 sectors.
					wizard.Back();
				}
				RawAndBlankTests.OpenSource(wizard, image);
				Assert.Equal(WizardForm.ImagePathPageIndex, wizard.PageIndex);
				wizard.Next();
				RawAndBlankTests.ConvertTo(wizard, DiskFormat.PlainImage, wizard.File("back.raw"));
				Assert.Equal(TargetTests.Resized(data, 7056 * 512L), File.ReadAllBytes(wizard.File("back.raw")));
			}
		}

		[Theory]
		[InlineData("noCompressRadioButton")]
		[InlineData("compressRadioButton")]
		[InlineData("compressLevel2RadioButton")]
		[InlineData("encryptRadioButton")]
		public void QcowTakesCompressionOrEncryption(string choice)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				// Nonzero bytes become a repeating eight-letter text, so the patterned megabytes
				// compress well while the zero megabyte stays zero.
				byte[] data = Disks.Pattern(3).Select((b, i) => b == 0 ? b : (byte)"garvetra"[i % 8]).ToArray();
				TargetTests.OpenRaw(wizard, data, DiskFormat.QemuQcow);
				Assert.Equal(WizardForm.CompressEncryptPageIndex, wizard.PageIndex);
				wizard.Check(choice);
				if (choice == "encryptRadioButton")
				{
					wizard.Type("passwordTextBox", "seventeen-letters");
					wizard.Next();
					Assert.Equal(WizardForm.CompressEncryptPageIndex, wizard.PageIndex);
					// A password of 17 letters is refused: the page stays, and its whole text is
					// selected for retyping.
					Assert.Equal(17, wizard.Field<TextBox>("passwordTextBox").SelectionLength);
					wizard.Type("passwordTextBox", "garvetra");
				}
				string image = TargetTests.Finish(wizard, "disk.qcow");
				if (choice == "encryptRadioButton")
				{
					Disks.Qemu("convert --object secret,id=key,data=garvetra --image-opts driver=qcow,encrypt.key-secret=key,file.filename=" + image + " -O raw " + image + ".raw");
					Assert.Equal(data, File.ReadAllBytes(image + ".raw"));
				}
				else
				{
					Assert.Equal(data, Disks.QemuRead(image));
				}
				// plain is the two patterned megabytes plus 4096 bytes, 2097152 + 4096 = 2101248;
				// compressed images must be under half of that, and the others above it.
				long plain = (data.Length / 3 * 2) + 4096;
				Assert.True(choice.StartsWith("compress") ? new FileInfo(image).Length < plain / 2 : new FileInfo(image).Length > plain);
			}
		}
	
		// A new blank image of 3 MB (6144 sectors): VirtualPC grows it to whole cylinders of 4 heads and 17 sectors.
		[Theory]
		[InlineData(1, "disk.vhd", "-f vpc", 6188, 4)]
		[InlineData(2, "disk.vhd", "-f vpc", 6188, 4)]
		[InlineData(6, "disk.qcow", "", 6144, 16)]
		public void NewBlankImageGetsTheGeometryOfItsFormat(int format, string name, string options, int sectors, uint heads)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				// A blank image of 6144 sectors; with 4 heads and 17 sectors a cylinder holds 68
				// sectors, so 91 cylinders give the 6188 that the vpc images read back, while qcow
				// keeps 6144.
				RawAndBlankTests.OpenNewImage(wizard, 3);
				// The combo index picks the target format; the expected heads are read from the
				// context's source disk after finishing.
				wizard.Field<ComboBox>("destTypeBox").SelectedIndex = format;
				wizard.Next();
				string image = TargetTests.Finish(wizard, name);
				DiskInfo info = default(DiskInfo);
				Module.ReadDiskInfo(WizardDriver.Field<ConversionContext>(wizard.Form, "context").SourceDisk, ref info);
				Assert.Equal(heads, info.Heads);
				// A blank image must read back as zeros only, at the size its format rounds to.
				Assert.Equal(new byte[sectors * 512], Disks.QemuRead(image, options));
			}
		}
	}
}

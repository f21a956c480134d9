/*
 * Opens images made with qemu-img in the disk tool dialog through the source page's Command
 * button, then checks the compress, decompress, trim, cancel, failure and difference-disk results
 * by file size, qemu-img reads and identity bytes. RunTool is the shared path. It sets the
 * driver's OnDialog so that a test action works the tool dialog before it is closed, the progress
 * dialog can be cancelled once, and every other modal window is answered by the driver, whose
 * Messages list the tests then compare. Identity and AllocatedVhd prepare the inputs and expected
 * values.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.About;
using Xunit;

namespace Garvetra.Tests
{
	public class ToolTests
	{
		/// <summary>
		/// The source page's Command button on the image; act works the tool dialog, which is then
		/// closed; cancel says whether the progress dialog's Cancel is clicked when it shows.
		/// </summary>
		private static DiskToolDialog RunTool(WizardDriver wizard, string image, Action<DiskToolDialog> act, bool cancel = false)
		{
			DiskToolDialog tool = null;
			// Only the first DiskToolDialog is taken; BeginInvoke runs the action after the
			// handler returns, inside the dialog's own message loop, and the last button then
			// closes the dialog.
			wizard.OnDialog = dialog =>
			{
				if (dialog is DiskToolDialog && tool == null)
				{
					tool = (DiskToolDialog)dialog;
					tool.BeginInvoke(new Action(() =>
					{
						act(tool);
						WizardDriver.AllControls(tool).OfType<Button>().Last().PerformClick();
					}));
					return true;
				}
				// Clearing cancel means only the first progress dialog is cancelled; its single
				// button is clicked through BeginInvoke for the same reason as above.
				if (dialog is ProgressDialog && cancel)
				{
					cancel = false;
					dialog.BeginInvoke(new Action(() => dialog.Controls.OfType<Button>().Single().PerformClick()));
				}
				// Returning true for tool and progress dialogs keeps the driver from setting their
				// DialogResult; message boxes fall through and are recorded and answered.
				return dialog is DiskToolDialog || dialog is ProgressDialog;
			};
			wizard.Type("fileNameTextBox", image);
			wizard.Field<Button>("commandButton").PerformClick();
			// The short pump handles messages queued after the dialog closes, before the caller
			// checks the tool's fields or the file.
			wizard.Pump(100);
			return tool;
		}

		/// <summary>A dynamic VHD with every block written, zeros too.</summary>
		private static string AllocatedVhd(WizardDriver wizard, byte[] data)
		{
			return Disks.Make(wizard, data, "disk.vhd", "vpc", "-S 0");
		}

		[Fact]
		public void DialogShowsTheImageAndWhatCanBeDone()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = Disks.Make(wizard, Disks.Pattern(1), "disk.vhd", "vpc");
				DiskToolDialog tool = RunTool(wizard, image, dialog => { });
				// A dynamic VHD shows its path and enables compress, decompress and trim; a fixed
				// one enables none of them.
				Assert.Equal(image, tool.infoLabel.Text);
				Assert.True(tool.compressButton.Enabled && tool.decompressButton.Enabled && tool.trimCheckBox.Enabled);

				string fixedImage = Disks.Make(wizard, Disks.Pattern(1), "fixed.vhd", "vpc", "-o subformat=fixed");
				tool = RunTool(wizard, fixedImage, dialog => { });
				Assert.False(tool.compressButton.Enabled || tool.decompressButton.Enabled || tool.trimCheckBox.Enabled);
			}
		}

		[Fact]
		public void CompressWithTrimLeavesOutZerosAndFreeSpace()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				Disks.MakeFatDisk(wizard.File("fat.raw"));
				byte[] data = File.ReadAllBytes(wizard.File("fat.raw"));
				string image = AllocatedVhd(wizard, data);
				long before = new FileInfo(image).Length;
				RunTool(wizard, image, tool =>
				{
					tool.trimCheckBox.Checked = true;
					tool.compressButton.PerformClick();
				});
				// The run must post exactly these three messages in this order, with SdtppMessage3
				// formatted with 3.
				Assert.Equal(new[] { WizardDriver.Text("ComBeginProcessMessage"), string.Format(WizardDriver.Text("SdtppMessage3"), 3), WizardDriver.Text("ComProcessSuccessMessage") }, wizard.Messages);
				// The image must shrink by more than 50 << 20 = 52,428,800 bytes.
				Assert.True(new FileInfo(image).Length < before - (50 << 20));
				File.WriteAllBytes(wizard.File("after.raw"), Disks.QemuRead(image, "-f vpc"));
				// Trim may drop free space, so the FAT file listings are compared instead of the
				// raw bytes.
				Assert.Equal(Disks.FatFiles(wizard.File("fat.raw")), Disks.FatFiles(wizard.File("after.raw")));
			}
		}

		/// <summary>What an image is known by: the VHD's footer, the VMDK's CID.</summary>
		private static string Identity(string image)
		{
			string head = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(image), 0, 10240);
			// A VMDK is known by the CID line in its first 10240 bytes, and a VHD by its first 512
			// bytes, the footer copy of a dynamic disk.
			return image.EndsWith(".vmdk") ? head.Split('\n').Single(line => line.StartsWith("CID=")) : head.Substring(0, 512);
		}

		// The rewritten image is the same image: same size (qemu's forced VHD size too) and identity.
		[Theory]
		[InlineData("disk.vhd", "vpc", "-o force_size=on")]
		[InlineData("disk.vmdk", "vmdk", "")]
		public void DecompressWritesEveryBlock(string name, string format, string options)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(6);
				// The 2 MiB at offset 2 MiB are zeroed, so decompressing must grow the file by at
				// least that much while it reads back the same data and keeps its identity.
				System.Array.Clear(data, 2 << 20, 2 << 20);
				string image = Disks.Make(wizard, data, name, format, options);
				long before = new FileInfo(image).Length;
				string identity = Identity(image);
				RunTool(wizard, image, tool => tool.decompressButton.PerformClick());
				Assert.Equal(WizardDriver.Text("ComProcessSuccessMessage"), wizard.Messages.Last());
				Assert.True(new FileInfo(image).Length >= before + (2 << 20));
				Assert.Equal(data, Disks.QemuRead(image, "-f " + format));
				Assert.Equal(identity, Identity(image));
			}
		}

		[Fact]
		public void CancelOrFailureLeavesTheImageAsItWas()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = wizard.File("big.vhd");
				// A 2 GiB empty VHD is the source; the true argument cancels its progress dialog,
				// after which the image bytes must be unchanged and no .garvetra folder may
				// remain.
				Disks.Qemu("create -f vpc \"" + image + "\" 2G");
				byte[] before = File.ReadAllBytes(image);
				RunTool(wizard, image, tool => tool.compressButton.PerformClick(), true);
				Assert.Equal(WizardDriver.Text("ComProcessCancelMessage"), wizard.Messages.Last());
				Assert.Equal(before, File.ReadAllBytes(image));
				Assert.False(Directory.Exists(wizard.File(".garvetra")));

				// What the run did not make stays where it was.
				Directory.CreateDirectory(wizard.File(".garvetra"));
				File.WriteAllText(wizard.File(".garvetra/left.txt"), "left over");
				RunTool(wizard, image, tool => tool.compressButton.PerformClick(), true);
				Assert.Equal(WizardDriver.Text("ComProcessCancelMessage"), wizard.Messages.Last());
				// Only the file made before the run may be left in the folder.
				Assert.Equal(new[] { wizard.File(".garvetra/left.txt") }, Directory.GetFiles(wizard.File(".garvetra")));
				Directory.Delete(wizard.File(".garvetra"), true);

				// A plain file at the .garvetra path makes the run end with the failure message,
				// and the image stays unchanged.
				File.WriteAllText(wizard.File(".garvetra"), "in the way");
				RunTool(wizard, image, tool => tool.compressButton.PerformClick());
				Assert.Equal(WizardDriver.Text("ComProcessFailureMessage"), wizard.Messages.Last());
				Assert.Equal(before, File.ReadAllBytes(image));
			}
		}

		[Fact]
		public void CreateDifferenceMakesAChildThatReadsAsItsParent()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(2);
				string image = Disks.Make(wizard, data, "parent.vmdk", "vmdk");
				string child = wizard.File("child.vmdk");
				DiskToolDialog shown = RunTool(wizard, image, tool =>
				{
					// The outer handler is saved and replaced while the difference button runs,
					// then put back before RunTool's closing click.
					Func<Form, bool> previous = wizard.OnDialog;
					wizard.OnDialog = dialog =>
					{
						// The still-open tool dialog is claimed so the driver does not answer it
						// while the save dialog is up.
						if (dialog is DiskToolDialog)
						{
							return true;
						}
						// The save dialog is found by its editable combo box; windows without one
						// return false and are answered by the driver.
						ComboBox name = WizardDriver.AllControls(dialog).OfType<ComboBox>().FirstOrDefault(box => box.DropDownStyle == ComboBoxStyle.DropDown);
						if (name == null)
						{
							return false;
						}
						name.Text = child;
						// Save is clicked after the handler returns, once the name holds the child
						// path.
						dialog.BeginInvoke(new Action(() => WizardDriver.AllControls(dialog).OfType<Button>().First(button => button.Text.Contains("Save")).PerformClick()));
						return true;
					};
					tool.createDifferenceButton.PerformClick();
					wizard.OnDialog = previous;
				});
				Assert.Equal(WizardDriver.Text("ComProcessSuccessMessage"), wizard.Messages.Last());
				// The child's descriptor names its parent, and qemu-img reads it as the parent's
				// data.
				Assert.Contains("parentFileNameHint", File.ReadAllText(child));
				Assert.Equal(data, Disks.QemuRead(child));

				// Trim is disabled for the difference image.
				Assert.False(RunTool(wizard, child, tool => { }).trimCheckBox.Enabled);
				// OnDialog is cleared so the driver answers the wizard's own messages during the
				// plain conversion, whose bytes must equal the parent's data.
				wizard.OnDialog = null;
				RawAndBlankTests.OpenSource(wizard, child);
				RawAndBlankTests.ConvertTo(wizard, App.About.DiskFormat.PlainImage, wizard.File("child.raw"));
				Assert.Equal(data, File.ReadAllBytes(wizard.File("child.raw")));
			}
		}
	}
}

/*
 * Converts data to the VMware, Virtual PC and VirtualBox targets through the wizard and checks
 * each output with qemu-img and by reading header bytes; one test calls Module's geometry and
 * version checks directly. OpenRaw writes a raw source into the driver's folder, fills the
 * geometry page and picks the destination format, which leaves the wizard on the option page. A
 * test then sets that page's controls, and Finish names the output, starts the run and waits for
 * the success text. Resized builds the expected bytes for images whose size changes.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.About;
using Storage;
using Xunit;

namespace Garvetra.Tests
{
	public class TargetTests
	{
		/// <summary>A raw file source of the data, through the geometry page, up to the destination's option page.</summary>
		internal static void OpenRaw(WizardDriver wizard, byte[] data, DiskFormat format, uint heads = 16, uint sectors = 63)
		{
			File.WriteAllBytes(wizard.File("source.raw"), data);
			RawAndBlankTests.OpenSource(wizard, wizard.File("source.raw"));
			// The sector count is the file length divided by 512; integer division drops any
			// trailing partial sector.
			wizard.Type("sectorCountBox", (data.Length / 512).ToString());
			wizard.Type("headsBox", heads.ToString());
			wizard.Type("sectorsBox", sectors.ToString());
			wizard.Next();
			// The enum value is used directly as the combo index, so the list order must match
			// DiskFormat.
			wizard.Field<ComboBox>("destTypeBox").SelectedIndex = (int)format;
			wizard.Next();
		}

		/// <summary>From the option page on: the file name, the run; the output's name.</summary>
		internal static string Finish(WizardDriver wizard, string name)
		{
			wizard.Next();
			Assert.Equal(WizardForm.FileNamePageIndex, wizard.PageIndex);
			wizard.Type("fileNameTextBox", wizard.File(name));
			wizard.Next();
			// Finish asserts the CppMessage2 text, so it suits only runs expected to succeed; a
			// failing run calls WaitForResult itself.
			Assert.Equal(WizardDriver.Text("CppMessage2"), wizard.WaitForResult());
			return wizard.File(name);
		}

		internal static byte[] Resized(byte[] data, long length)
		{
			// Copies the shorter of the two lengths, so a longer result keeps zero padding at its
			// end and a shorter one loses the tail; from 6144 sectors to 6188, the last 44 sectors
			// are zeros.
			byte[] result = new byte[length];
			System.Array.Copy(data, result, System.Math.Min(data.Length, length));
			return result;
		}

		[Theory]
		[InlineData("normalRadioButton", "", "ideRadioButton", 0, "monolithicSparse", "ide")]
		[InlineData("flatRadioButton", "", "busLogicRadioButton", 1, "monolithicFlat", "buslogic")]
		[InlineData("compressRadioButton", "", "lsiLogicRadioButton", 4, "streamOptimized", "lsilogic")]
		[InlineData("normalRadioButton", "2048", "ideRadioButton", 2, "twoGbMaxExtentSparse", "ide")]
		[InlineData("flatRadioButton", "2000", "ideRadioButton", 3, "twoGbMaxExtentFlat", "ide")]
		[InlineData("compressRadioButton", "2048", "ideRadioButton", 4, "streamOptimized", "ide")]
		[InlineData("normalRadioButton", "0", "ideRadioButton", 0, "monolithicSparse", "ide")]
		public void VmdkTakesTheAdapterPageOptions(string blockType, string split, string adapter, int version, string createType, string adapterType)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(3);
				OpenRaw(wizard, data, DiskFormat.Vmware);
				Assert.Equal(WizardForm.AdapterPageIndex, wizard.PageIndex);
				wizard.Check(blockType);
				wizard.Check(adapter);
				wizard.Field<ComboBox>("hardwareVersionComboBox").SelectedIndex = version;
				// A split size that is not a number keeps the wizard on the adapter page, as the
				// next assertion checks; the row's real value, which may be empty, is typed after.
				wizard.Type("splitSizeTextBox", "2x");
				wizard.Next();
				Assert.Equal(WizardForm.AdapterPageIndex, wizard.PageIndex);
				wizard.Type("splitSizeTextBox", split);
				string image = Finish(wizard, "disk.vmdk");

				string info = Disks.Qemu("info \"" + image + "\"");
				Assert.Contains("create type: " + createType, info);
				// An empty or one-character split size expects one filename line, "2048" expects
				// three, and any other value, here "2000", expects four.
				Assert.Equal(split.Length < 2 ? 1 : split == "2048" ? 3 : 4, info.Split('\n').Count(line => line.Contains("filename:")));
				// Single-file sparse and stream-optimized VMDKs hold the descriptor inside the
				// binary file, so the 10240 bytes after the first 512 are read; flat or split
				// images have a text descriptor, which is read whole.
				string descriptor = split.Length < 2 && !createType.EndsWith("Flat")
					? System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(image).Skip(512).Take(10240).ToArray()) : File.ReadAllText(image);
				Assert.Contains("ddb.adapterType = \"" + adapterType + "\"", descriptor);
				// Hardware version index 0 must appear as 3 in the descriptor, and index 4 as 7.
				Assert.Contains("ddb.virtualHWVersion = \"" + (version + 3) + "\"", descriptor);
				// Every row expects 16 heads, the value OpenRaw types, even with the BusLogic and
				// LSI Logic adapters.
				Assert.Contains("ddb.geometry.heads = \"16\"", descriptor);
				Assert.Equal(data, Disks.QemuRead(image));
				if (blockType == "compressRadioButton" && split.Length == 0)
				{
					// Only the compressed single-file case has a size bound: under half the
					// source's length.
					Assert.True(new FileInfo(image).Length < data.Length / 2);
				}
			}
		}

		[Fact]
		public void NewBlankVmdkGetsTheGeometryOfItsAdapter()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				RawAndBlankTests.OpenNewImage(wizard, 2);
				wizard.Field<ComboBox>("destTypeBox").SelectedIndex = (int)DiskFormat.Vmware;
				wizard.Next();
				wizard.Check("lsiLogicRadioButton");

				// A folder as the file ends the run as every writer's does.
				wizard.Next();
				wizard.Type("fileNameTextBox", wizard.Folder);
				wizard.Next();
				// The failed run ends on CppMessage4; two Backs then return from the progress page
				// through the file name page to the adapter page, where Finish begins.
				Assert.Equal(WizardDriver.Text("CppMessage4"), wizard.WaitForResult());
				wizard.Back();
				wizard.Back();

				string image = Finish(wizard, "blank.vmdk");
				string descriptor = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(image).Skip(512).Take(10240).ToArray());
				// With the LSI Logic adapter, the descriptor must carry 64 heads and 32 sectors.
				Assert.Contains("ddb.geometry.heads = \"64\"", descriptor);
				Assert.Contains("ddb.geometry.sectors = \"32\"", descriptor);
				// The blank image must read back as 2 << 20 = 2,097,152 zero bytes.
				Assert.Equal(new byte[2 << 20], Disks.QemuRead(image));

				// An empty disk is an image too.
				for (int i = 0; i < 4; i++)
				{
					// Four Backs reach the page holding sizeBox; the two Nexts then pass the
					// destination type, still VMware, and arrive at the adapter page.
					wizard.Back();
				}
				wizard.Type("sizeBox", "0");
				wizard.Next();
				wizard.Next();
				image = Finish(wizard, "empty.vmdk");
				// A sparse VMDK starts with the four magic bytes KDMV.
				Assert.Equal("KDMV", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(image), 0, 4));
				// The zero-size image is opened through Module with its path in the legacy code
				// page; OpenImage must return 0 and report TypeVmdkSparse, and the handle is
				// closed afterwards.
				FaultInfo empty = Module.CreateImage();
				Assert.Equal(0, Module.OpenImage(empty, new TextBuffer(image, TextBuffer.LegacyCodePage).Data, 1));
				Assert.Equal(Module.TypeVmdkSparse, empty.ImageType);
				Module.CloseImage(empty);
			}
		}

		/// <summary>
		/// 6120 and 6188 sectors are 90 and 91 whole cylinders of 68 sectors, the 4 heads × 17
		/// sectors that ComputeGeometry gives for 6144 sectors; the two radio buttons choose the
		/// lower or the upper size.
		/// </summary>
		[Theory]
		[InlineData(1, "incrementRadioButton", 6188)]
		[InlineData(1, "decrementRadioButton", 6120)]
		[InlineData(2, "incrementRadioButton", 6188)]
		[InlineData(2, "decrementRadioButton", 6120)]
		public void VhdIsResizedToWholeCylinders(int format, string direction, int sectors)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(3);
				OpenRaw(wizard, data, (DiskFormat)format);
				// This status differs from the TppCanConvert of VhdTakesVersionAndBlockSize, whose
				// source fills a whole number of cylinders.
				Assert.Equal(WizardDriver.Text("TppCanConvert2"), wizard.Field<Label>("statusLabel").Text);
				wizard.Check(direction);
				string image = Finish(wizard, "disk.vhd");
				Assert.Equal(Resized(data, sectors * 512L), Disks.QemuRead(image, "-f vpc"));
			}
		}

		[Theory]
		[InlineData(1, 0, 1, "vpc ", 1024u)]
		[InlineData(1, 1, 0, "vs  ", 4096u)]
		[InlineData(2, 2, -1, "vpc ", 0u)]
		public void VhdTakesVersionAndBlockSize(int format, int version, int blockSize, string creator, uint blockSectors)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				// 16*17*4*512*2 bytes are 2176 sectors, 32 whole cylinders of the 4 heads and 17
				// sectors passed to OpenRaw.
				byte[] data = Disks.Pattern(2).Take(16 * 17 * 4 * 512 * 2).ToArray();
				OpenRaw(wizard, data, (DiskFormat)format, 4, 17);
				Assert.Equal(WizardDriver.Text("TppCanConvert"), wizard.Field<Label>("statusLabel").Text);
				wizard.Field<ComboBox>("versionComboBox").SelectedIndex = version;
				// A negative blockSize leaves the block size combo as it is.
				if (blockSize >= 0)
				{
					wizard.Field<ComboBox>("blockSizeComboBox").SelectedIndex = blockSize;
				}
				string image = Finish(wizard, "disk.vhd");
				byte[] file = File.ReadAllBytes(image);
				byte[] footer = file.Skip(file.Length - 512).ToArray();
				// VHD footer fields are big-endian: the creator application is at offset 28 and
				// the disk type at 60, 2 for fixed and 3 for dynamic.
				Assert.Equal(creator, System.Text.Encoding.ASCII.GetString(footer, 28, 4));
				Assert.Equal(blockSectors == 0 ? 2u : 3u, Bytes.Big32(footer, 60));
				if (blockSectors != 0)
				{
					// A dynamic disk's header follows the 512-byte footer copy at the start of the
					// file, and its block size in bytes is at offset 32 of that header.
					Assert.Equal(blockSectors * 512, Bytes.Big32(file, 512 + 32));
				}
				Assert.Equal(data, Disks.QemuRead(image, "-f vpc"));
			}
		}

		[Theory]
		[InlineData(false, "Sun xVM")]
		[InlineData(true, "innotek")]
		public void VdiIsDynamicOrFixed(bool fixedSize, string version)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(3);
				OpenRaw(wizard, data, DiskFormat.VirtualBox);
				wizard.Field<ComboBox>("versionComboBox").SelectedIndex = fixedSize ? 1 : 0;
				if (fixedSize)
				{
					wizard.Check("fixedCheckBox");
				}
				string image = Finish(wizard, "disk.vdi");
				Assert.Contains(version, File.ReadAllText(image).Substring(0, 64));
				// Beyond 1024 bytes, a fixed image of this source must hold 3 MiB and a dynamic
				// one 2 MiB.
				Assert.Equal(fixedSize ? 3 << 20 : 2 << 20, new FileInfo(image).Length - 1024);
				Assert.Equal(data, Disks.QemuRead(image));
			}
		}

		[Fact]
		public void GeometryRulesOfTheVirtualPcFormats()
		{
			DiskInfo info = new DiskInfo { SectorCount = 6144, SectorSize = 512 };
			// 6144 sectors of 512 bytes give 4 heads and 17 sectors; 6144 is not a multiple of 68,
			// so CheckVersionConversion returns 1, while 6120 = 90 × 68 makes the block size check
			// return 0.
			Module.ComputeGeometry(6144 * 512, ref info);
			Assert.Equal(new uint[] { 4, 17 }, new[] { info.Heads, info.SectorsPerTrack });
			Assert.Equal(1, Module.CheckVersionConversion(ref info));
			info.SectorCount = 6120;
			Assert.Equal(0, Module.CheckVersionBlockSizeConversion(ref info));
			// A 4096-byte sector size is refused with -1.
			info.SectorSize = 4096;
			Assert.Equal(-1, Module.CheckVersionConversion(ref info));

			DiskInfo large = new DiskInfo { SectorSize = 512 };
			// At 65535 cylinders × 16 × 63 the geometry moves to 16 heads and 255 sectors, and one
			// sector beyond 65535 × 16 × 255 is refused with -1.
			Module.ComputeGeometry(65535L * 16 * 63 * 512, ref large);
			Assert.Equal(new uint[] { 16, 255 }, new[] { large.Heads, large.SectorsPerTrack });
			large.SectorCount = 65535u * 16 * 255 + 1;
			Assert.Equal(-1, Module.CheckVersionBlockSizeConversion(ref large));

			// The same geometry as qemu-img gives a VHD of that size.
			foreach (int megabytes in new[] { 3, 40, 600 })
			{
				string path = Path.Combine(Path.GetTempPath(), "garvetra-geometry.vhd");
				// qemu-img writes a dynamic VHD whose first 512 bytes are a footer copy, with
				// heads at byte 58 and sectors per track at byte 59.
				Disks.Qemu("create -f vpc \"" + path + "\" " + megabytes + "M");
				byte[] footer = File.ReadAllBytes(path).Take(512).ToArray();
				File.Delete(path);
				DiskInfo computed = default(DiskInfo);
				// megabytes << 20 turns 3, 40 and 600 into bytes; 600 << 20 = 629,145,600 still
				// fits in an int.
				Module.ComputeGeometry(megabytes << 20, ref computed);
				Assert.Equal(new uint[] { footer[58], footer[59] }, new[] { computed.Heads, computed.SectorsPerTrack });
			}
		}
	
		[Theory]
		[InlineData(0, "*.vmdk")]
		[InlineData(2, "*.vhd")]
		[InlineData(6, "*.qcow")]
		[InlineData(8, "*.*")]
		public void FileNameBrowseFilterFollowsTheFormat(int format, string pattern)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				// The target format is set on the form's context by reflection, and the wizard
				// jumps straight to the file name page without visiting the earlier pages.
				WizardDriver.Field<ConversionContext>(wizard.Form, "context").TargetFormat = (DiskFormat)format;
				wizard.Flags.CurrentPageIndex = WizardForm.FileNamePageIndex;
				string shown = null;
				wizard.OnDialog = dialog =>
				{
					// Every combo box item in the browse dialog is joined with | so the pattern
					// can be found in any of them; Cancel then closes the dialog.
					shown = string.Join("|", WizardDriver.AllControls(dialog).OfType<ComboBox>().SelectMany(box => box.Items.Cast<object>()));
					dialog.DialogResult = DialogResult.Cancel;
					return true;
				};
				// The file name page's only button is the browse button; Single throws if there is
				// not exactly one.
				WizardDriver.AllControls(wizard.Page).OfType<Button>().Single().PerformClick();
				Assert.Contains(pattern, shown);
			}
		}
	}
}

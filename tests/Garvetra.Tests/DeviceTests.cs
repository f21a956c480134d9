/*
 * Drives the wizard against a host drive served from a temporary image file that the HostDrive
 * setting names. It checks how a device source is offered, refused by name, reviewed for geometry
 * and then converted. The setting and the file are process-wide state, so the finally block clears
 * both whether or not an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.About;
using Storage;
using Xunit;

namespace Garvetra.Tests
{
	public class DeviceTests
	{
		[Fact]
		public void DriveNamedByTheSettingIsReviewedAndConverted()
		{
			string drive = Path.Combine(Path.GetTempPath(), "garvetra-drive.img");
			// Disks.Pattern(2) gives 2 << 20 = 2097152 bytes, which HostDrive.Geometry reports as
			// 2097152 / 512 = 4096 sectors with 255 heads and 63 sectors per track.
			byte[] data = Disks.Pattern(2);
			File.WriteAllBytes(drive, data);
			Environment.SetEnvironmentVariable(HostDrive.Setting, drive);
			try
			{
				using (WizardDriver wizard = new WizardDriver())
				{
					Assert.True(wizard.Field<RadioButton>("deviceRadioButton").Enabled);
					Assert.Equal("PhysicalDrive0", wizard.Field<Label>("deviceInfoLabel").Text);
					wizard.Check("deviceRadioButton");
					wizard.Next();
					Assert.Equal(WizardDriver.Text("IsppMessage4"), wizard.Messages.Last());
					// HostDrive.Open returns null for any name but PhysicalDrive0, so this name
					// brings IsppMessage5 and leaves the wizard on the source page.
					wizard.Type("deviceTextBox", "PhysicalDrive7");
					wizard.Next();
					Assert.Equal(WizardDriver.Text("IsppMessage5"), wizard.Messages.Last());
					Assert.Equal(WizardForm.SourcePageIndex, wizard.PageIndex);

					wizard.Type("deviceTextBox", "PhysicalDrive0");
					wizard.Next();
					Assert.Equal(WizardForm.GeometryReviewPageIndex, wizard.PageIndex);
					Assert.Equal(new[] { "4096", "255", "63", "512" }, new[] { "sectorCountBox", "headsBox", "sectorsBox", "bytesPerSectorBox" }.Select(box => wizard.Field<TextBox>(box).Text));
					// A heads value that is not a number keeps the wizard on the review page; 16
					// is accepted and lands in the source disk's info, while the converted bytes
					// still match the pattern.
					wizard.Type("headsBox", "x");
					wizard.Next();
					Assert.Equal(WizardForm.GeometryReviewPageIndex, wizard.PageIndex);
					wizard.Type("headsBox", "16");
					wizard.Next();
					DiskInfo info = default(DiskInfo);
					Module.ReadDiskInfo(WizardDriver.Field<ConversionContext>(wizard.Form, "context").SourceDisk, ref info);
					Assert.Equal(16u, info.Heads);

					RawAndBlankTests.ConvertTo(wizard, DiskFormat.PlainImage, wizard.File("drive.raw"));
					Assert.Equal(data, File.ReadAllBytes(wizard.File("drive.raw")));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable(HostDrive.Setting, null);
				File.Delete(drive);
			}
		}
	}
}

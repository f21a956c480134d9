/*
 * Wizard page that collects a version and a direction for the conversion and keeps the version
 * index in a Counter object held as the shared context's FormatOptions. OnSetActive reads the disk
 * info. A new image with no geometry is offered the version list directly. Any other disk has its
 * geometry computed from the byte size and is then checked by CheckVersionConversion. OnWizardNext
 * writes a header for the new-image case, stores the direction in Option and writes the selected
 * version index into the Counter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	internal class VersionPage : CaptionPanel
	{
		private IWizardHost host;

		private ConversionContext context;

		private int pageIndex;

		private PageFlags flags;

		private Label statusLabel;

		private Label directionLabel;

		private RadioButton incrementRadioButton;

		private RadioButton decrementRadioButton;

		private Label versionLabel;

		private ComboBox versionComboBox;

		public VersionPage(IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags)
		{
			this.host = wizardHost;
			this.context = conversionContext;
			this.pageIndex = index;
			this.flags = pageFlags;
			// If any setup step throws, the finally block disposes the partly built page.
			bool initialized = false;
			try
			{
				this.Caption = ResourceText.GetText("TvfppHeaderTitle");
				this.SubCaption = ResourceText.GetText("TvfppHeaderSubTitle");
				this.Name = "";
				this.Location = new Point(Units(0), Units(0));
				this.Size = new Size(Units(40), Units(15));
				this.TabIndex = 0;
				this.statusLabel = ControlFactory.CreateLabel(1, 2, 37, 3, null, 0);
				this.directionLabel = ControlFactory.CreateLabel(1, 5, 37, 2, "TppIncDecLabel", 1);
				this.incrementRadioButton = ControlFactory.CreateRadioButton(1, 7, 37, 2, "TppIncRadioButton", 2);
				this.decrementRadioButton = ControlFactory.CreateRadioButton(1, 9, 37, 2, "TppDecRadioButton", 3);
				this.versionLabel = ControlFactory.CreateLabel(1, 11, 10, 2, "TvdppVersionLabel", 4);
				this.versionComboBox = ControlFactory.CreateComboBox(1, 13, 15, 8, 5);
				Panel panel = new Panel();
				panel.Location = new Point(0, 64);
				panel.Size = new Size(Units(40), Units(15));
				panel.Controls.Add(this.statusLabel);
				panel.Controls.Add(this.directionLabel);
				panel.Controls.Add(this.incrementRadioButton);
				panel.Controls.Add(this.decrementRadioButton);
				panel.Controls.Add(this.versionLabel);
				panel.Controls.Add(this.versionComboBox);
				this.Controls.Add(panel);
				// Counter.Count stores the position of the selection in this list, so the order of
				// the items matters.
				this.versionComboBox.Items.Add(ResourceText.GetText("TvdppVirtualPC2004"));
				this.versionComboBox.Items.Add(ResourceText.GetText("TvdppVirtualServer2005"));
				this.versionComboBox.Items.Add(ResourceText.GetText("TvdppVirtualPC2007"));
				initialized = true;
			}
			finally
			{
				if (!initialized)
				{
					this.Dispose(true);
				}
			}
		}

		public override bool OnSetActive()
		{
			DiskInfo diskInfo = default(DiskInfo);
			Module.ReadDiskInfo(this.context.SourceDisk, ref diskInfo);
			bool result;
			// A new image with zero heads and zero sectors per track skips the conversion check.
			// Only the version list is enabled, loaded from the stored Counter.
			if (this.context.Mode == ConversionMode.NewImage && diskInfo.Heads == 0u && diskInfo.SectorsPerTrack == 0u)
			{
				this.statusLabel.Text = ResourceText.GetText("TppCanConvert");
				this.directionLabel.Enabled = false;
				this.incrementRadioButton.Enabled = false;
				this.decrementRadioButton.Enabled = false;
				this.versionLabel.Enabled = true;
				this.versionComboBox.Enabled = true;
				this.LoadSettings();
				this.flags.BackEnabled = true;
				this.flags.NextEnabled = true;
				this.flags.FinishEnabled = true;
				this.versionComboBox.Focus();
				result = true;
			}
			else
			{
				// Geometry is computed from the byte size, multiplied in ulong to avoid overflow,
				// before CheckVersionConversion inspects diskInfo.
				Module.ComputeGeometry((long)((ulong)diskInfo.SectorCount * (ulong)diskInfo.SectorSize), ref diskInfo);
				// -1 disables the controls and Next, 0 offers the version only, and 1 also offers
				// the direction. Any other value leaves the controls as they were.
				int state = Module.CheckVersionConversion(ref diskInfo);
				if (state == -1)
				{
					this.statusLabel.Text = ResourceText.GetText("TppCanNotConvert");
					this.directionLabel.Enabled = false;
					this.incrementRadioButton.Enabled = false;
					this.decrementRadioButton.Enabled = false;
					this.versionLabel.Enabled = false;
					this.versionComboBox.Enabled = false;
					this.flags.BackEnabled = true;
					this.flags.NextEnabled = false;
					this.flags.FinishEnabled = true;
				}
				else if (state == 0)
				{
					this.statusLabel.Text = ResourceText.GetText("TppCanConvert");
					this.directionLabel.Enabled = false;
					this.incrementRadioButton.Enabled = false;
					this.decrementRadioButton.Enabled = false;
					this.versionLabel.Enabled = true;
					this.versionComboBox.Enabled = true;
					this.LoadSettings();
					this.flags.BackEnabled = true;
					this.flags.NextEnabled = true;
					this.flags.FinishEnabled = true;
					this.versionComboBox.Focus();
				}
				else if (state == 1)
				{
					this.statusLabel.Text = ResourceText.GetText("TppCanConvert2");
					this.directionLabel.Enabled = true;
					this.incrementRadioButton.Enabled = true;
					this.decrementRadioButton.Enabled = true;
					this.versionLabel.Enabled = true;
					this.versionComboBox.Enabled = true;
					// State 1 resets the direction to increment on every activation before the
					// saved version is loaded.
					this.incrementRadioButton.Checked = true;
					this.decrementRadioButton.Checked = false;
					this.LoadSettings();
					this.flags.BackEnabled = true;
					this.flags.NextEnabled = true;
					this.flags.FinishEnabled = true;
					this.incrementRadioButton.Focus();
				}
				result = true;
			}
			return result;
		}

		public override int OnWizardNext()
		{
			DiskInfo diskInfo = default(DiskInfo);
			Module.ReadDiskInfo(this.context.SourceDisk, ref diskInfo);
			// For a new image without geometry, a version header is built from the byte size and
			// written back through the source disk's Context as a DecodeState.
			if (this.context.Mode == ConversionMode.NewImage && diskInfo.Heads == 0u && diskInfo.SectorsPerTrack == 0u)
			{
				long bytefilesize = (long)((ulong)diskInfo.SectorCount * (ulong)diskInfo.SectorSize);
				Module.BuildVersionHeader(bytefilesize, ref diskInfo);
				DecodeState holder = (DecodeState)this.context.SourceDisk.Context;
				Module.WriteDiskInfo(holder, ref diskInfo);
			}
			if (this.incrementRadioButton.Checked)
			{
				this.context.Option = 0;
			}
			else
			{
				this.context.Option = 1;
			}
			// FormatOptions must hold a Counter, which is updated in place. With no selection, -1
			// is stored as 0xFFFFFFFF.
			Counter counter = (Counter)this.context.FormatOptions;
			counter.Count = (uint)this.versionComboBox.SelectedIndex;
			return this.host.GetNextPage(this.pageIndex);
		}

		public override int OnWizardBack()
		{
			return this.host.GetPreviousPage(this.pageIndex);
		}

		private void LoadSettings()
		{
			// The cast back to int turns a stored 0xFFFFFFFF into -1, which clears the selection.
			Counter counter = (Counter)this.context.FormatOptions;
			this.versionComboBox.SelectedIndex = (int)counter.Count;
		}

		/// <summary>
		/// Converts layout grid units to pixels at 12 per unit.
		/// </summary>
		private static int Units(int number)
		{
			return number * 12;
		}
	}
}

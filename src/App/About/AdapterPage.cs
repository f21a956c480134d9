/*
 * Adapter options page of a conversion wizard: it checks whether the source disk can be converted
 * and collects adapter type, hardware version, split size and block type into a Table stored as
 * the shared context's FormatOptions. OnSetActive reads the disk's info each time the page is
 * shown, enables or disables the controls and the Back/Next/Finish flags, and refills the controls
 * from the stored Table through LoadSettings. OnWizardNext builds a new Table from the controls,
 * frees the previous one and, for a new image with no geometry, builds and writes back a header.
 * The page then returns the index the host gives for the next page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	internal class AdapterPage : CaptionPanel
	{
		/// <summary>
		/// Host that turns this page's index into the next or previous page index returned from
		/// OnWizardNext and OnWizardBack.
		/// </summary>
		private IWizardHost host;

		/// <summary>
		/// Conversion state shared with the other pages: the source disk is read on every
		/// activation, and FormatOptions is read as a Table by LoadSettings and replaced by
		/// OnWizardNext.
		/// </summary>
		private ConversionContext context;

		private int pageIndex;

		/// <summary>
		/// Back, Next and Finish availability, rewritten by OnSetActive on each activation.
		/// </summary>
		private PageFlags flags;

		private Label statusLabel;

		private Label adapterLabel;

		private RadioButton ideRadioButton;

		private RadioButton busLogicRadioButton;

		private RadioButton lsiLogicRadioButton;

		private Label hardwareVersionLabel;

		private ComboBox hardwareVersionComboBox;

		private Label splitSizeLabel;

		private TextBox splitSizeTextBox;

		private Button twoGbButton;

		private Label blockTypeLabel;

		/// <summary>
		/// The block type radio buttons sit in their own panel so they form a group separate from
		/// the adapter radio buttons, because Windows Forms makes radio buttons exclusive per
		/// container.
		/// </summary>
		private Panel blockTypePanel;

		private RadioButton normalRadioButton;

		private RadioButton flatRadioButton;

		private RadioButton compressRadioButton;

		public AdapterPage(IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags)
		{
			this.host = wizardHost;
			this.context = conversionContext;
			this.pageIndex = index;
			this.flags = pageFlags;
			// initialized becomes true only after the last setup step, so if any step throws, the
			// finally block disposes the partly built page before the exception propagates.
			bool initialized = false;
			try
			{
				this.Caption = ResourceText.GetText("TvvppHeaderTitle");
				this.SubCaption = ResourceText.GetText("TvvppHeaderSubTitle");
				this.Name = "";
				this.Location = new Point(Units(0), Units(0));
				this.Size = new Size(Units(40), Units(17));
				this.TabIndex = 0;
				this.statusLabel = ControlFactory.CreateLabel(1, 2, 37, 3, null, 0);
				this.adapterLabel = ControlFactory.CreateLabel(1, 5, 22, 2, "TvvppAdapterLabel", 1);
				this.ideRadioButton = ControlFactory.CreateRadioButton(1, 7, 18, 2, "TvvppIDERadioButton", 2);
				this.busLogicRadioButton = ControlFactory.CreateRadioButton(1, 9, 18, 2, "TvvppBusLogicRadioButton", 3);
				this.lsiLogicRadioButton = ControlFactory.CreateRadioButton(1, 11, 18, 2, "TvvppLSILogicRadioButton", 4);
				this.hardwareVersionLabel = ControlFactory.CreateLabel(23, 5, 15, 2, "TvvppVHWVersionLabel", 5);
				this.hardwareVersionComboBox = ControlFactory.CreateComboBox(23, 7, 15, 8, 6);
				this.splitSizeLabel = ControlFactory.CreateLabel(23, 9, 15, 2, "TvvppSplitSectorNumLabel", 7);
				this.splitSizeTextBox = ControlFactory.CreatePanelControl(23, 11, 10, 2, 8);
				this.twoGbButton = ControlFactory.CreateButton(33, 11, 5, 2, "TvvppTwoGbButton", 9);
				this.twoGbButton.Click += new EventHandler(this.OnTwoGbClick);
				this.blockTypeLabel = ControlFactory.CreateLabel(7, 13, 9, 2, "TvvppBlockTypeLabel", 10);
				this.blockTypePanel = new Panel();
				this.blockTypePanel.Location = new Point(Units(7), Units(15));
				this.blockTypePanel.Size = new Size(Units(30), Units(2));
				this.normalRadioButton = ControlFactory.CreateRadioButton(0, 0, 8, 2, "TvvppNormalRadioButton", 11);
				this.flatRadioButton = ControlFactory.CreateRadioButton(8, 0, 7, 2, "TvvppFlatRadioButton", 12);
				this.compressRadioButton = ControlFactory.CreateRadioButton(16, 0, 14, 2, "TvvppCompressRadioButton", 13);
				this.blockTypePanel.Controls.Add(this.normalRadioButton);
				this.blockTypePanel.Controls.Add(this.flatRadioButton);
				this.blockTypePanel.Controls.Add(this.compressRadioButton);
				// All page controls share one container placed 64 raw pixels down, not in Units.
				Panel panel = new Panel();
				panel.Location = new Point(0, 64);
				panel.Size = new Size(Units(40), Units(17));
				panel.Controls.Add(this.statusLabel);
				panel.Controls.Add(this.adapterLabel);
				panel.Controls.Add(this.ideRadioButton);
				panel.Controls.Add(this.busLogicRadioButton);
				panel.Controls.Add(this.lsiLogicRadioButton);
				panel.Controls.Add(this.hardwareVersionLabel);
				panel.Controls.Add(this.hardwareVersionComboBox);
				panel.Controls.Add(this.splitSizeLabel);
				panel.Controls.Add(this.splitSizeTextBox);
				panel.Controls.Add(this.twoGbButton);
				panel.Controls.Add(this.blockTypeLabel);
				panel.Controls.Add(this.blockTypePanel);
				this.Controls.Add(panel);
				// The selected index of these items is stored as Table.Padding and restored by
				// LoadSettings, so changing their order changes what saved values mean.
				this.hardwareVersionComboBox.Items.Add(ResourceText.GetText("TvvppVHWVersion3"));
				this.hardwareVersionComboBox.Items.Add(ResourceText.GetText("TvvppVHWVersion4"));
				this.hardwareVersionComboBox.Items.Add(ResourceText.GetText("TvvppVHWVersion5"));
				this.hardwareVersionComboBox.Items.Add(ResourceText.GetText("TvvppVHWVersion6"));
				this.hardwareVersionComboBox.Items.Add(ResourceText.GetText("TvvppVHWVersion7"));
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
			// A new image whose disk info has zero heads and zero sectors per track skips
			// CheckAdapterConversion: every control is enabled and saved settings are loaded.
			if (this.context.Mode == ConversionMode.NewImage && diskInfo.Heads == 0u && diskInfo.SectorsPerTrack == 0u)
			{
				this.statusLabel.Text = ResourceText.GetText("TppCanConvert");
				this.adapterLabel.Enabled = true;
				this.ideRadioButton.Enabled = true;
				this.ideRadioButton.Checked = true;
				this.busLogicRadioButton.Enabled = true;
				this.busLogicRadioButton.Checked = false;
				this.lsiLogicRadioButton.Enabled = true;
				this.lsiLogicRadioButton.Checked = false;
				this.hardwareVersionLabel.Enabled = true;
				this.hardwareVersionComboBox.Enabled = true;
				this.splitSizeLabel.Enabled = true;
				this.splitSizeTextBox.Enabled = true;
				this.twoGbButton.Enabled = true;
				this.blockTypeLabel.Enabled = true;
				this.normalRadioButton.Enabled = true;
				this.flatRadioButton.Enabled = true;
				this.compressRadioButton.Enabled = true;
				// LoadSettings runs after IDE is checked as the default, so a saved adapter choice
				// replaces it.
				this.LoadSettings();
				this.flags.BackEnabled = true;
				this.flags.NextEnabled = true;
				this.flags.FinishEnabled = true;
				this.ideRadioButton.Focus();
				result = true;
			}
			else
			{
				// -1 disables all controls and Next, and 0 enables them as in the new-image case.
				// Any other value leaves controls and flags as the last activation left them, and
				// both paths return true.
				int state = Module.CheckAdapterConversion(ref diskInfo);
				if (state == -1)
				{
					this.statusLabel.Text = ResourceText.GetText("TppCanNotConvert");
					this.adapterLabel.Enabled = false;
					this.ideRadioButton.Enabled = false;
					this.ideRadioButton.Checked = false;
					this.busLogicRadioButton.Enabled = false;
					this.busLogicRadioButton.Checked = false;
					this.lsiLogicRadioButton.Enabled = false;
					this.lsiLogicRadioButton.Checked = false;
					this.hardwareVersionLabel.Enabled = false;
					this.hardwareVersionComboBox.Enabled = false;
					this.splitSizeLabel.Enabled = false;
					this.splitSizeTextBox.Enabled = false;
					this.twoGbButton.Enabled = false;
					this.blockTypeLabel.Enabled = false;
					this.normalRadioButton.Enabled = false;
					this.flatRadioButton.Enabled = false;
					this.compressRadioButton.Enabled = false;
					this.flags.BackEnabled = true;
					this.flags.NextEnabled = false;
					this.flags.FinishEnabled = true;
				}
				else if (state == 0)
				{
					this.statusLabel.Text = ResourceText.GetText("TppCanConvert");
					this.adapterLabel.Enabled = true;
					this.ideRadioButton.Enabled = true;
					this.ideRadioButton.Checked = true;
					this.busLogicRadioButton.Enabled = true;
					this.busLogicRadioButton.Checked = false;
					this.lsiLogicRadioButton.Enabled = true;
					this.lsiLogicRadioButton.Checked = false;
					this.hardwareVersionLabel.Enabled = true;
					this.hardwareVersionComboBox.Enabled = true;
					this.splitSizeLabel.Enabled = true;
					this.splitSizeTextBox.Enabled = true;
					this.twoGbButton.Enabled = true;
					this.blockTypeLabel.Enabled = true;
					this.normalRadioButton.Enabled = true;
					this.flatRadioButton.Enabled = true;
					this.compressRadioButton.Enabled = true;
					this.LoadSettings();
					this.flags.BackEnabled = true;
					this.flags.NextEnabled = true;
					this.flags.FinishEnabled = true;
					this.ideRadioButton.Focus();
				}
				result = true;
			}
			return result;
		}

		public override int OnWizardNext()
		{
			DiskInfo diskInfo = default(DiskInfo);
			Module.ReadDiskInfo(this.context.SourceDisk, ref diskInfo);
			Table table;
			// An empty split size gives a single-part table (Major 0) whose one part spans every
			// sector.
			if (this.splitSizeTextBox.Text.Length == 0)
			{
				table = Module.CreateTable(1u);
				table.Major = 0u;
				BufferPointer partName = table.PartList[0].FileName;
				partName[0] = 0;
				table.PartList[0].Length = diskInfo.SectorCount;
			}
			else
			{
				uint splitSize;
				try
				{
					// uint.Parse throws on text that is not digits, on negative values and on
					// values above uint.MaxValue. The catch refocuses and selects the text, then
					// returns -1 without touching FormatOptions.
					splitSize = uint.Parse(this.splitSizeTextBox.Text);
				}
				catch (Exception)
				{
					this.splitSizeTextBox.Focus();
					this.splitSizeTextBox.SelectAll();
					return -1;
				}
				uint partCount = Module.GetPartCount(diskInfo.SectorCount, splitSize);
				table = Module.CreateTable(partCount);
				table.Major = 1u;
				uint remaining = diskInfo.SectorCount;
				// Each part takes splitSize sectors while more than that remain, and the last
				// takes the rest. With 10000 sectors, splitSize 4000 and a part count of 3, the
				// lengths are 4000, 4000 and 2000.
				for (uint index = 0u; index < partCount; index += 1u)
				{
					uint partLength;
					if (remaining > splitSize)
					{
						partLength = splitSize;
					}
					else
					{
						partLength = remaining;
					}
					table.PartList[(int)index].Length = partLength;
					BufferPointer partName = table.PartList[(int)index].FileName;
					// Zero is written to the first element of each part's file name buffer, as for
					// the single-part table.
					partName[0] = 0;
					remaining -= partLength;
				}
			}
			// Block type is encoded as a pair: normal is Minor 0/Build 0, flat is Minor 1/Build 0,
			// compressed is Minor 0/Build 1. LoadSettings decodes the same pairs, so the two must
			// change together.
			if (this.normalRadioButton.Checked)
			{
				table.Minor = 0u;
				table.Build = 0u;
			}
			else if (this.flatRadioButton.Checked)
			{
				table.Minor = 1u;
				table.Build = 0u;
			}
			else
			{
				table.Minor = 0u;
				table.Build = 1u;
			}
			// Adapter is encoded as Revision 0 for IDE, 1 for BusLogic and 2 otherwise, matching
			// LoadSettings.
			if (this.ideRadioButton.Checked)
			{
				table.Revision = 0u;
			}
			else if (this.busLogicRadioButton.Checked)
			{
				table.Revision = 1u;
			}
			else
			{
				table.Revision = 2u;
			}
			// With no selection, SelectedIndex -1 casts to 0xFFFFFFFF, and LoadSettings' cast back
			// to int yields -1 again.
			table.Padding = (uint)this.hardwareVersionComboBox.SelectedIndex;
			// The old settings are released through FreeSettings before the new table takes their
			// place in the shared context.
			if (this.context.FormatOptions != null)
			{
				Module.FreeSettings(this.context.FormatOptions);
				this.context.FormatOptions = null;
			}
			this.context.FormatOptions = table;
			if (this.context.Mode == ConversionMode.NewImage && diskInfo.Heads == 0u && diskInfo.SectorsPerTrack == 0u)
			{
				// The product is formed in ulong so it cannot wrap: 8,388,608 sectors of 512 bytes
				// give 4,294,967,296, one past uint.MaxValue.
				long bytefilesize = (long)((ulong)diskInfo.SectorCount * (ulong)diskInfo.SectorSize);
				Module.BuildAdapterHeader(bytefilesize, table.Revision, ref diskInfo);
				// The updated disk info is written back through the source disk's Context, which
				// this branch requires to be a DecodeState.
				DecodeState holder = (DecodeState)this.context.SourceDisk.Context;
				Module.WriteDiskInfo(holder, ref diskInfo);
			}
			return this.host.GetNextPage(this.pageIndex);
		}

		public override int OnWizardBack()
		{
			return this.host.GetPreviousPage(this.pageIndex);
		}

		private void OnTwoGbClick(object sender, EventArgs e)
		{
			// This fixed value is parsed by OnWizardNext exactly like a typed split size.
			this.splitSizeTextBox.Text = "4192256";
		}

		private void LoadSettings()
		{
			// FormatOptions must already hold a Table. This method is called only from the
			// branches of OnSetActive that enable the controls.
			Table table = (Table)this.context.FormatOptions;
			if (table.Major == 0u)
			{
				// Major 0 means unsplit, shown as an empty box; otherwise the first part's length
				// is shown as the split size.
				this.splitSizeTextBox.Text = "";
			}
			else
			{
				uint partLength = table.PartList[0].Length;
				this.splitSizeTextBox.Text = partLength.ToString();
			}
			// All three are cleared first so that only the one chosen below ends up checked.
			this.normalRadioButton.Checked = false;
			this.flatRadioButton.Checked = false;
			this.compressRadioButton.Checked = false;
			if (table.Minor == 0u)
			{
				if (table.Build == 0u)
				{
					this.normalRadioButton.Checked = true;
				}
				else
				{
					this.compressRadioButton.Checked = true;
				}
			}
			else
			{
				this.flatRadioButton.Checked = true;
			}
			// Revision values other than 0 and 1 select LSI Logic, mirroring the encoding in
			// OnWizardNext.
			if (table.Revision == 0u)
			{
				this.ideRadioButton.Checked = true;
			}
			else if (table.Revision == 1u)
			{
				this.busLogicRadioButton.Checked = true;
			}
			else
			{
				this.lsiLogicRadioButton.Checked = true;
			}
			this.hardwareVersionComboBox.SelectedIndex = (int)table.Padding;
		}

		/// <summary>
		/// Converts layout grid units to pixels at 12 per unit; for example, Units(40) is 480.
		/// </summary>
		private static int Units(int number)
		{
			return number * 12;
		}
	}
}

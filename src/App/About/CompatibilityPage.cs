/*
 * Wizard page that decides whether the source disk can be converted and lets the user choose a
 * direction and a compatibility option. OnSetActive reads the disk info and sets the controls and
 * navigation flags from the state returned by CheckCompatibilityConversion. OnWizardNext packs the
 * choices into the shared context's Option as bits before returning the host's next page index.
 */
using System.Drawing;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	internal class CompatibilityPage : CaptionPanel
	{
		private IWizardHost host;

		private ConversionContext context;

		private int pageIndex;

		private PageFlags flags;

		private Label statusLabel;

		private Label directionLabel;

		private RadioButton incrementRadioButton;

		private RadioButton decrementRadioButton;

		private CheckBox compatibilityCheckBox;

		public CompatibilityPage(IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags)
		{
			this.host = wizardHost;
			this.context = conversionContext;
			this.pageIndex = index;
			this.flags = pageFlags;
			// If any setup step throws, the finally block disposes the partly built page.
			bool initialized = false;
			try
			{
				this.Caption = ResourceText.GetText("TpeppHeaderTitle");
				this.SubCaption = ResourceText.GetText("TpeppHeaderSubTitle");
				this.Name = "";
				this.Location = new Point(Units(0), Units(0));
				this.Size = new Size(Units(40), Units(15));
				this.TabIndex = 0;
				this.statusLabel = ControlFactory.CreateLabel(1, 2, 37, 4, null, 0);
				this.directionLabel = ControlFactory.CreateLabel(1, 6, 37, 2, "TppIncDecLabel", 1);
				this.incrementRadioButton = ControlFactory.CreateRadioButton(1, 8, 37, 2, "TppIncRadioButton", 2);
				this.decrementRadioButton = ControlFactory.CreateRadioButton(1, 10, 37, 2, "TppDecRadioButton", 3);
				this.compatibilityCheckBox = ControlFactory.CreateCheckBox(23, 12, 15, 2, "TpeppTotwoOStwoCheckBox", 4);
				Panel panel = new Panel();
				panel.Location = new Point(0, 64);
				panel.Size = new Size(Units(40), Units(15));
				panel.Controls.Add(this.statusLabel);
				panel.Controls.Add(this.directionLabel);
				panel.Controls.Add(this.incrementRadioButton);
				panel.Controls.Add(this.decrementRadioButton);
				panel.Controls.Add(this.compatibilityCheckBox);
				this.Controls.Add(panel);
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
			// -1 disables everything and Next; 0 enables only the check box; 1 also enables the
			// direction choice. Any other value leaves the controls unchanged, and the method
			// always returns true.
			int state = Module.CheckCompatibilityConversion(ref diskInfo);
			if (state == -1)
			{
				this.statusLabel.Text = ResourceText.GetText("TppCanNotConvert");
				this.directionLabel.Enabled = false;
				this.incrementRadioButton.Enabled = false;
				this.decrementRadioButton.Enabled = false;
				this.compatibilityCheckBox.Enabled = false;
				this.flags.BackEnabled = true;
				this.flags.NextEnabled = false;
				this.flags.FinishEnabled = true;
			}
			else if (state == 0)
			{
				this.statusLabel.Text = ResourceText.GetText("TppCanConvert");
				// With state 0 the direction buttons stay disabled, but their checked state still
				// feeds Option in OnWizardNext.
				this.directionLabel.Enabled = false;
				this.incrementRadioButton.Enabled = false;
				this.decrementRadioButton.Enabled = false;
				this.compatibilityCheckBox.Enabled = true;
				this.flags.BackEnabled = true;
				this.flags.NextEnabled = true;
				this.flags.FinishEnabled = true;
				this.compatibilityCheckBox.Focus();
			}
			else if (state == 1)
			{
				this.statusLabel.Text = ResourceText.GetText("TppCanConvert2");
				this.directionLabel.Enabled = true;
				this.incrementRadioButton.Enabled = true;
				this.decrementRadioButton.Enabled = true;
				this.compatibilityCheckBox.Enabled = true;
				this.flags.BackEnabled = true;
				this.flags.NextEnabled = true;
				this.flags.FinishEnabled = true;
				this.incrementRadioButton.Focus();
			}
			return true;
		}

		public override int OnWizardNext()
		{
			DiskInfo diskInfo = default(DiskInfo);
			Module.ReadDiskInfo(this.context.SourceDisk, ref diskInfo);
			// Bit 0 of Option holds the direction: 0 for increment, 1 for decrement.
			if (this.incrementRadioButton.Checked)
			{
				this.context.Option = 0;
			}
			else
			{
				this.context.Option = 1;
			}
			// The check box adds the value 2, so decrement with the box checked gives Option 3.
			if (this.compatibilityCheckBox.Checked)
			{
				this.context.Option |= 2;
			}
			return this.host.GetNextPage(this.pageIndex);
		}

		public override int OnWizardBack()
		{
			return this.host.GetPreviousPage(this.pageIndex);
		}

		/// <summary>
		/// Converts layout grid units to pixels at 12 per unit; for example, Units(15) is 180.
		/// </summary>
		private static int Units(int number)
		{
			return number * 12;
		}
	}
}

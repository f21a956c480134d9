/*
 * Wizard page that checks whether the source disk can be converted for this target, then lets the
 * user pick one of two version entries and a fixed-size flag. OnSetActive calls
 * Module.CheckVirtualBoxConvertible. Unless the result is -1, it loads the current ImageOptions
 * from context.FormatOptions into the combo box and check box. OnWizardNext writes them back
 * before moving on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	internal class DiskVersionPage : CaptionPanel
	{
		public DiskVersionPage(IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags)
		{
			host = wizardHost;
			context = conversionContext;
			pageIndex = index;
			flags = pageFlags;
			try
			{
				Caption = ResourceText.GetText("TvbdppHeaderTitle");
				SubCaption = ResourceText.GetText("TvbdppHeaderSubTitle");
				Name = "";
				Location = new Point(Units(0), Units(0));
				Size = new Size(Units(40), Units(15));
				TabIndex = 0;
				statusLabel = ControlFactory.CreateLabel(1, 2, 37, 4, null, 0);
				versionLabel = ControlFactory.CreateLabel(1, 7, 7, 2, "TvbdppVersionLabel", 1);
				versionComboBox = ControlFactory.CreateComboBox(8, 7, 11, 8, 2);
				fixedCheckBox = ControlFactory.CreateCheckBox(1, 9, 19, 2, "TvbdppFixedCheckBox", 3);
				Panel panel = new Panel();
				panel.Location = new Point(0, 64);
				panel.Size = new Size(Units(40), Units(15));
				panel.Controls.Add(statusLabel);
				panel.Controls.Add(versionLabel);
				panel.Controls.Add(versionComboBox);
				panel.Controls.Add(fixedCheckBox);
				Controls.Add(panel);
				// The order of these two items matters, because the selected index is stored
				// directly as options.Version.
				versionComboBox.Items.Add(ResourceText.GetText("TvbdppVersionSun"));
				versionComboBox.Items.Add(ResourceText.GetText("TvbdppVersionInnotek"));
			}
			catch
			{
				Dispose(true);
				throw;
			}
		}

		public override bool OnSetActive()
		{
			DiskInfo diskInfo = default(DiskInfo);
			Module.ReadDiskInfo(context.SourceDisk, ref diskInfo);
			int status = Module.CheckVirtualBoxConvertible(ref diskInfo);
			if (status == -1)
			{
				statusLabel.Text = ResourceText.GetText("TppCanNotConvert");
				fixedCheckBox.Enabled = false;
				flags.BackEnabled = true;
				flags.NextEnabled = false;
				flags.FinishEnabled = true;
			}
			else
			{
				statusLabel.Text = ResourceText.GetText("TppCanConvert");
				fixedCheckBox.Enabled = true;
				// The saved options are shown only after a passing check.
				LoadOptions();
				flags.BackEnabled = true;
				flags.NextEnabled = true;
				flags.FinishEnabled = true;
				versionComboBox.Focus();
			}
			
			return true;
		}

		public override int OnWizardNext()
		{
			// FormatOptions must hold an ImageOptions, or the cast throws. The check box maps to
			// FixedSize 1 or 0.
			ImageOptions options = (ImageOptions)context.FormatOptions;
			options.Version = (uint)versionComboBox.SelectedIndex;
			uint fixedSize;
			if (fixedCheckBox.Checked)
			{
				fixedSize = 1U;
			}
			else
			{
				fixedSize = 0U;
			}
			options.FixedSize = (byte)fixedSize;
			return host.GetNextPage(pageIndex);
		}

		public override int OnWizardBack()
		{
			return host.GetPreviousPage(pageIndex);
		}

		private void LoadOptions()
		{
			ImageOptions options = (ImageOptions)context.FormatOptions;
			// Version must be a valid item index, 0 or 1; setting SelectedIndex outside that range
			// throws.
			versionComboBox.SelectedIndex = (int)options.Version;
			bool @checked;
			if (options.FixedSize != 0)
			{
				@checked = true;
			}
			else
			{
				@checked = false;
			}
			fixedCheckBox.Checked = @checked;
		}

		private static int Units(int i)
		{
			return i * 12;
		}

		private IWizardHost host;

		private ConversionContext context;

		private int pageIndex;

		private PageFlags flags;

		private Label statusLabel;

		private Label versionLabel;

		private ComboBox versionComboBox;

		private CheckBox fixedCheckBox;
	}
}

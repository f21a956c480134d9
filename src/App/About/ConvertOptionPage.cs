/*
 * Wizard page that checks whether the source disk can be resized and, when it can, lets the user
 * choose between the increase and decrease buttons. OnSetActive sets the status text, the enabled
 * state of the choice and the host's navigation flags from the result of Module.CheckResizable.
 * OnWizardNext turns the buttons into context.Option before moving on.
 */
using System.Drawing;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	internal class ConvertOptionPage : CaptionPanel
	{
		public ConvertOptionPage(IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags)
		{
			host = wizardHost;
			context = conversionContext;
			pageIndex = index;
			flags = pageFlags;
			try
			{
				Caption = ResourceText.GetText("TbsppHeaderTitle");
				SubCaption = ResourceText.GetText("TbsppHeaderSubTitle");
				Name = "";
				Location = new Point(Units(0), Units(0));
				Size = new Size(Units(40), Units(15));
				TabIndex = 0;
				statusLabel = ControlFactory.CreateLabel(1, 2, 37, 4, null, 0);
				incDecLabel = ControlFactory.CreateLabel(1, 6, 37, 2, "TppIncDecLabel", 1);
				incRadioButton = ControlFactory.CreateRadioButton(1, 8, 37, 2, "TppIncRadioButton", 2);
				decRadioButton = ControlFactory.CreateRadioButton(1, 10, 37, 2, "TppDecRadioButton", 3);
				Panel panel = new Panel();
				panel.Location = new Point(0, 64);
				panel.Size = new Size(Units(40), Units(15));
				panel.Controls.Add(statusLabel);
				panel.Controls.Add(incDecLabel);
				panel.Controls.Add(incRadioButton);
				panel.Controls.Add(decRadioButton);
				Controls.Add(panel);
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
			// -1 blocks Next, and 0 allows conversion with the choice disabled. 1 enables the
			// choice and preselects the increase button. Other values change nothing.
			int status = Module.CheckResizable(ref diskInfo);
			if (status == -1)
			{
				statusLabel.Text = ResourceText.GetText("TppCanNotConvert");
				incDecLabel.Enabled = false;
				incRadioButton.Enabled = false;
				decRadioButton.Enabled = false;
				flags.BackEnabled = true;
				flags.NextEnabled = false;
				flags.FinishEnabled = true;
			}
			else if (status == 0)
			{
				statusLabel.Text = ResourceText.GetText("TppCanConvert");
				incDecLabel.Enabled = false;
				incRadioButton.Enabled = false;
				decRadioButton.Enabled = false;
				flags.BackEnabled = true;
				flags.NextEnabled = true;
				flags.FinishEnabled = true;
			}
			else if (status == 1)
			{
				statusLabel.Text = ResourceText.GetText("TppCanConvert2");
				incDecLabel.Enabled = true;
				incRadioButton.Enabled = true;
				decRadioButton.Enabled = true;
				incRadioButton.Checked = true;
				decRadioButton.Checked = false;
				flags.BackEnabled = true;
				flags.NextEnabled = true;
				flags.FinishEnabled = true;
				incRadioButton.Focus();
			}
			
			return true;
		}

		public override int OnWizardNext()
		{
			// Option is 0 only when increase is checked. Any other state gives 1, including
			// neither button ever being checked after a status 0 activation.
			if (incRadioButton.Checked)
			{
				context.Option = 0;
			}
			else
			{
				context.Option = 1;
			}
			return host.GetNextPage(pageIndex);
		}

		public override int OnWizardBack()
		{
			return host.GetPreviousPage(pageIndex);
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

		private Label incDecLabel;

		private RadioButton incRadioButton;

		private RadioButton decRadioButton;
	}
}

/*
 * Wizard page that reports whether the source disk can be converted at all. OnSetActive reads the
 * disk info from the shared context and passes it to Module.CheckBasicConvertible. It shows the
 * result and turns Next off for -1 and on for 0, while Back and Finish stay on. Next and Back only
 * ask the host for the neighbouring page index, since nothing is chosen here.
 */
using System.Drawing;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	internal class ConvertCheckPage : CaptionPanel
	{
		public ConvertCheckPage(IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags)
		{
			host = wizardHost;
			context = conversionContext;
			pageIndex = index;
			flags = pageFlags;
			try
			{
				Caption = ResourceText.GetText("TbppHeaderTitle");
				SubCaption = ResourceText.GetText("TbppHeaderSubTitle");
				Name = "";
				Location = new Point(Units(0), Units(0));
				Size = new Size(Units(40), Units(15));
				TabIndex = 0;
				statusLabel = ControlFactory.CreateLabel(1, 2, 37, 4, null, 0);
				Panel panel = new Panel();
				panel.Location = new Point(0, 64);
				panel.Size = new Size(Units(40), Units(15));
				panel.Controls.Add(statusLabel);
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
			// Statuses other than -1 and 0 leave the label text and the flags as an earlier
			// activation set them.
			int status = Module.CheckBasicConvertible(ref diskInfo);
			if (status == -1)
			{
				statusLabel.Text = ResourceText.GetText("TppCanNotConvert");
				flags.BackEnabled = true;
				flags.NextEnabled = false;
				flags.FinishEnabled = true;
			}
			else if (status == 0)
			{
				statusLabel.Text = ResourceText.GetText("TbppCanConvert");
				flags.BackEnabled = true;
				flags.NextEnabled = true;
				flags.FinishEnabled = true;
			}
			
			return true;
		}

		public override int OnWizardNext()
		{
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
	}
}

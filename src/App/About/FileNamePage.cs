/*
 * Wizard page that asks for the output file path. The text box can be typed into or filled through
 * a save dialog whose filter follows context.TargetFormat. OnWizardNext rejects an empty or
 * unresolvable entry with a message and stays on the page. Otherwise it stores the full path in
 * context.OutputPath and asks the host for the next page.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	internal class FileNamePage : CaptionPanel
	{
		public FileNamePage(IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags)
		{
			host = wizardHost;
			context = conversionContext;
			pageIndex = index;
			flags = pageFlags;
			try
			{
				Caption = ResourceText.GetText("IdppHeaderTitle");
				SubCaption = ResourceText.GetText("IdppHeaderSubTitle");
				Name = "";
				Location = new Point(Units(0), Units(0));
				Size = new Size(Units(40), Units(15));
				TabIndex = 0;
				Label label = ControlFactory.CreateLabel(1, 2, 12, 2, "IdppFileNameLabel", 0);
				fileNameTextBox = ControlFactory.CreateGridControl(1, 4, 32, 2, 1);
				Button button = ControlFactory.CreateButton(33, 4, 5, 2, "IdppFileNameButton", 2);
				button.Click += OnBrowseClick;
				messageLabel = ControlFactory.CreateLabel(1, 7, 37, 7, "IdppPSMessageLabel", 3);
				Panel panel = new Panel();
				panel.Location = new Point(0, 64);
				panel.Size = new Size(Units(40), Units(15));
				panel.Controls.Add(label);
				panel.Controls.Add(fileNameTextBox);
				panel.Controls.Add(button);
				panel.Controls.Add(messageLabel);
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
			// The message label is hidden each time the page is shown.
			messageLabel.Visible = false;
			flags.BackEnabled = true;
			flags.NextEnabled = true;
			flags.FinishEnabled = true;
			fileNameTextBox.Focus();
			return true;
		}

		public override int OnWizardNext()
		{
			string text = fileNameTextBox.Text;
			// Whitespace-only text counts as empty; returning -1 keeps the wizard on this page.
			if (text == null || text.Trim().Length == 0)
			{
				MessageBox.Show(ResourceText.GetText("IsppMessage1"));
				return -1;
			}
			string fullPath;
			try
			{
				// Relative names are resolved against the current directory. An invalid path makes
				// GetFullPath throw, which is turned into a message instead of an exception.
				fullPath = Path.GetFullPath(text.Trim());
			}
			catch
			{
				MessageBox.Show(ResourceText.GetText("IsppMessage2"));
				return -1;
			}
			context.OutputPath = fullPath;
			return host.GetNextPage(pageIndex);
		}

		public override int OnWizardBack()
		{
			return host.GetPreviousPage(pageIndex);
		}

		private void OnBrowseClick(object sender, EventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			// Two formats share one filter, and any target without its own filter gets the
			// all-files one.
			if (context.TargetFormat == DiskFormat.Vmware)
			{
				saveFileDialog.Filter = ResourceText.GetText("IdppFileFilterVMware");
			}
			else if (context.TargetFormat == DiskFormat.VirtualPc || context.TargetFormat == DiskFormat.VirtualServer)
			{
				saveFileDialog.Filter = ResourceText.GetText("IdppFileFilterVirtualPC");
			}
			else if (context.TargetFormat == DiskFormat.Parallels)
			{
				saveFileDialog.Filter = ResourceText.GetText("IdppFileFilterParallels");
			}
			else if (context.TargetFormat == DiskFormat.QemuQcow)
			{
				saveFileDialog.Filter = ResourceText.GetText("IdppFileFilterQemuQcow");
			}
			else if (context.TargetFormat == DiskFormat.VirtualBox)
			{
				saveFileDialog.Filter = ResourceText.GetText("IdppFileFilterVirtualBox");
			}
			else
			{
				saveFileDialog.Filter = ResourceText.GetText("IdppFileFilterAll");
			}
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				fileNameTextBox.Text = saveFileDialog.FileName;
			}
			// The dialog is disposed whether or not the user chose a file.
			saveFileDialog.Dispose();
		}

		private static int Units(int i)
		{
			return i * 12;
		}

		private IWizardHost host;

		private ConversionContext context;

		private int pageIndex;

		private PageFlags flags;

		private TextBox fileNameTextBox;

		private Label messageLabel;
	}
}

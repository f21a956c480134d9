/*
 * Wizard page that lets the user pick no compression, compression, a second compression level or
 * encryption with a password, and writes the choice into the shared ConversionContext. OnSetActive
 * reads the source disk's info, asks Module whether compression is possible, and sets the controls
 * and the host's Back/Next/Finish flags to match. OnOptionChanged keeps the password controls
 * enabled only for encryption. OnWizardNext stores Option 0 to 3 and builds the 16-byte
 * PasswordKey when encryption is chosen. For a new image without geometry it also computes
 * geometry and writes it back, then asks the host for the next page index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	internal class CompressEncryptPage : CaptionPanel
	{
		public CompressEncryptPage(IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags)
		{
			host = wizardHost;
			context = conversionContext;
			pageIndex = index;
			flags = pageFlags;
			// If building any control throws, the partly built page is disposed before the
			// exception is rethrown.
			try
			{
				Caption = ResourceText.GetText("TqqppHeaderTitle");
				SubCaption = ResourceText.GetText("TqqppHeaderSubTitle");
				Name = "";
				// Units multiplies by 12, so the page is 480 by 180 pixels and the inner panel
				// below starts 64 pixels down.
				Location = new Point(Units(0), Units(0));
				Size = new Size(Units(40), Units(15));
				TabIndex = 0;
				statusLabel = ControlFactory.CreateLabel(1, 2, 37, 4, null, 0);
				noCompressRadioButton = ControlFactory.CreateRadioButton(1, 6, 18, 2, "TqqppNotCompressRadioButton", 1);
				noCompressRadioButton.CheckedChanged += OnOptionChanged;
				compressRadioButton = ControlFactory.CreateRadioButton(1, 8, 18, 2, "TqqppCompressRadioButton", 2);
				compressRadioButton.CheckedChanged += OnOptionChanged;
				compressLevel2RadioButton = ControlFactory.CreateRadioButton(1, 10, 18, 2, "TqqppCompressLevel2RadioButton", 3);
				compressLevel2RadioButton.CheckedChanged += OnOptionChanged;
				encryptRadioButton = ControlFactory.CreateRadioButton(20, 6, 18, 2, "TqqppEncryptRadioButton", 4);
				encryptRadioButton.CheckedChanged += OnOptionChanged;
				passwordLabel = ControlFactory.CreateLabel(21, 8, 6, 2, "TqqppPasswordLabel", 5);
				passwordTextBox = ControlFactory.CreateTextBox(28, 8, 10, 2, 6);
				// MaxLength limits characters only; the 16-byte limit is checked again in
				// OnWizardNext after encoding.
				passwordTextBox.MaxLength = 16;
				passwordTextBox.PasswordChar = '*';
				Panel panel = new Panel();
				panel.Location = new Point(0, 64);
				panel.Size = new Size(Units(40), Units(15));
				panel.Controls.Add(statusLabel);
				panel.Controls.Add(noCompressRadioButton);
				panel.Controls.Add(compressRadioButton);
				panel.Controls.Add(compressLevel2RadioButton);
				panel.Controls.Add(encryptRadioButton);
				panel.Controls.Add(passwordLabel);
				panel.Controls.Add(passwordTextBox);
				Controls.Add(panel);
				// password keeps the text between visits so OnSetActive can put it back into the
				// box.
				password = "";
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
			// A new image whose source reports zero heads and zero sectors per track skips
			// CheckCompressible and offers every option. The early return leaves the password box
			// text as it was.
			if (context.Mode == ConversionMode.NewImage && diskInfo.Heads == 0U && diskInfo.SectorsPerTrack == 0U)
			{
				statusLabel.Text = ResourceText.GetText("TppCanConvert");
				noCompressRadioButton.Enabled = true;
				compressRadioButton.Enabled = true;
				compressLevel2RadioButton.Enabled = true;
				encryptRadioButton.Enabled = true;
				passwordLabel.Enabled = false;
				passwordTextBox.Enabled = false;
				noCompressRadioButton.Checked = true;
				compressRadioButton.Checked = false;
				compressLevel2RadioButton.Checked = false;
				encryptRadioButton.Checked = false;
				flags.BackEnabled = true;
				flags.NextEnabled = true;
				flags.FinishEnabled = true;
				noCompressRadioButton.Focus();
				
				return true;
			}
			int status = Module.CheckCompressible(ref diskInfo);
			// -1 means no option applies: all choices are disabled and forced to no compression,
			// and Next is turned off while Back and Finish stay on.
			if (status == -1)
			{
				statusLabel.Text = ResourceText.GetText("TppCanNotConvert");
				noCompressRadioButton.Enabled = false;
				compressRadioButton.Enabled = false;
				compressLevel2RadioButton.Enabled = false;
				encryptRadioButton.Enabled = false;
				passwordLabel.Enabled = false;
				passwordTextBox.Enabled = false;
				noCompressRadioButton.Checked = true;
				compressRadioButton.Checked = false;
				compressLevel2RadioButton.Checked = false;
				encryptRadioButton.Checked = false;
				flags.BackEnabled = true;
				flags.NextEnabled = false;
				flags.FinishEnabled = true;
			}
			else if (status == 0)
			{
				statusLabel.Text = ResourceText.GetText("TppCanConvert");
				noCompressRadioButton.Enabled = true;
				compressRadioButton.Enabled = true;
				// For source image type 0xFFFFFFFC the second compression level is not offered.
				if (context.SourceDisk.ImageType == 0xFFFFFFFCu)
				{
					compressLevel2RadioButton.Enabled = false;
				}
				else
				{
					compressLevel2RadioButton.Enabled = true;
				}
				encryptRadioButton.Enabled = true;
				passwordLabel.Enabled = false;
				passwordTextBox.Enabled = false;
				noCompressRadioButton.Checked = true;
				compressRadioButton.Checked = false;
				compressLevel2RadioButton.Checked = false;
				encryptRadioButton.Checked = false;
				flags.BackEnabled = true;
				flags.NextEnabled = true;
				flags.FinishEnabled = true;
				noCompressRadioButton.Focus();
			}
			passwordTextBox.Text = password;
			
			return true;
		}

		public override int OnWizardNext()
		{
			// The text is saved before the option branches, so it survives going back even when
			// encryption is not chosen.
			password = passwordTextBox.Text;
			if (noCompressRadioButton.Checked)
			{
				context.Option = 0;
			}
			else if (compressRadioButton.Checked)
			{
				context.Option = 1;
			}
			else if (compressLevel2RadioButton.Checked)
			{
				context.Option = 2;
			}
			else
			{
				// Only the encryption choice reaches here. The password is encoded in the legacy
				// code page and must fit in 16 bytes; returning -1 keeps the wizard on this page
				// with the text selected for editing.
				TextBuffer buffer = new TextBuffer(password, TextBuffer.LegacyCodePage);
				if (buffer.ByteLength > 16U)
				{
					passwordTextBox.Focus();
					passwordTextBox.SelectAll();
					return -1;
				}
				// The key is always 16 bytes: the encoded bytes first, then zeros. A 5-byte
				// password fills bytes 0 to 4 and zeroes the other 11. ConvertProgressPage later
				// hands this key to one target format's conversion.
				BufferPointer.CopyInto(ref buffer.Data, ref context.PasswordKey, (int)buffer.ByteLength);
				BufferPointer.Fill(BufferPointer.AddOffset(ref context.PasswordKey, (int)buffer.ByteLength), 0, 16 - (int)buffer.ByteLength);
				context.Option = 3;
			}
			DiskInfo diskInfo = default(DiskInfo);
			Module.ReadDiskInfo(context.SourceDisk, ref diskInfo);
			// This is the same condition as in OnSetActive. The cast to long happens before the
			// multiply, so large disks do not overflow: 2,097,152 sectors of 512 bytes give
			// 1,073,741,824. The geometry derived from that size is written back through the
			// source's DecodeState.
			if (context.Mode == ConversionMode.NewImage && diskInfo.Heads == 0U && diskInfo.SectorsPerTrack == 0U)
			{
				long size = (long)diskInfo.SectorCount * diskInfo.SectorSize;
				Module.InitDiskGeometry(size, ref diskInfo);
				DecodeState holder = (DecodeState)context.SourceDisk.Context;
				Module.WriteDiskInfo(holder, ref diskInfo);
			}
			return host.GetNextPage(pageIndex);
		}

		public override int OnWizardBack()
		{
			return host.GetPreviousPage(pageIndex);
		}

		/// <summary>
		/// Runs for every radio button change, for both the button being unchecked and the one
		/// being checked. The password controls end up enabled only when encryption is the checked
		/// choice.
		/// </summary>
		private void OnOptionChanged(object sender, EventArgs e)
		{
			if (noCompressRadioButton.Checked || compressRadioButton.Checked || compressLevel2RadioButton.Checked)
			{
				passwordLabel.Enabled = false;
				passwordTextBox.Enabled = false;
				return;
			}
			passwordLabel.Enabled = true;
			passwordTextBox.Enabled = true;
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

		private RadioButton noCompressRadioButton;

		private RadioButton compressRadioButton;

		private RadioButton compressLevel2RadioButton;

		private RadioButton encryptRadioButton;

		private Label passwordLabel;

		private TextBox passwordTextBox;

		private string password;
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	internal class ConvertProgressPage : CaptionPanel
	{
		public ConvertProgressPage(IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags)
		{
			host = wizardHost;
			context = conversionContext;
			pageIndex = index;
			flags = pageFlags;
			try
			{
				Caption = ResourceText.GetText("CppHeaderTitle");
				SubCaption = ResourceText.GetText("CppHeaderSubTitle");
				Name = "";
				Location = new Point(Units(0), Units(0));
				Size = new Size(Units(40), Units(15));
				TabIndex = 0;
				statusLabel = ControlFactory.CreateLabel(1, 2, 37, 3, "IdppFileNameLabel", 0);
				progressLabel = ControlFactory.CreateLabel(1, 6, 37, 2, "", 1);
				progressBar = ControlFactory.CreateProgressBar(1, 8, 37, 2, 2);
				Panel panel = new Panel();
				panel.Location = new Point(0, 64);
				panel.Size = new Size(Units(40), Units(15));
				panel.Controls.Add(statusLabel);
				panel.Controls.Add(progressLabel);
				panel.Controls.Add(progressBar);
				Controls.Add(panel);
				confirmDialog = new ConfirmDialog();
			}
			catch
			{
				Dispose(true);
				throw;
			}
		}

		public override bool OnSetActive()
		{
			statusLabel.Text = ResourceText.GetText("CppMessage1");
			progressLabel.Text = "";
			progressBar.Minimum = 0;
			progressBar.Maximum = 1;
			progressBar.Value = 0;
			flags.BackEnabled = false;
			flags.NextEnabled = false;
			flags.FinishEnabled = true;
			flags.FinishEnabled = false;
			isRunning = true;
			isConfirming = false;
			if (context.Trim)
			{
				convertAction = RunRestore;
			}
			else
			{
				convertAction = RunConversion;
			}
			convertAction.BeginInvoke(this, OnConvertCompleted, convertAction);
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

		public override bool OnQueryCancel()
		{
			if (isRunning)
			{
				isConfirming = true;
				DialogResult dialogResult = confirmDialog.ShowDialog(this);
				if (dialogResult == DialogResult.Yes)
				{
					isRunning = false;
				}
				isConfirming = false;
				return false;
			}
			return true;
		}

		private bool UpdateProgress(uint uiSectorNum, uint uiAllSectorNum)
		{
			progressLabel.Text = string.Format("{0} / {1}", uiSectorNum, uiAllSectorNum);
			progressBar.Minimum = 0;
			progressBar.Maximum = (int)(uiAllSectorNum / 128U);
			progressBar.Value = (int)(uiSectorNum / 128U);
			
			return isRunning;
		}

		private void OnConvertCompleted(IAsyncResult ar)
		{
			convertAction.EndInvoke(ar);
		}

		private void OnConvertFinished(int iRet)
		{
			if (iRet == 0)
			{
				if (isConfirming)
				{
					confirmDialog.DialogResult = DialogResult.No;
				}
				flags.BackEnabled = true;
				flags.NextEnabled = true;
				flags.FinishEnabled = true;
				isRunning = false;
				statusLabel.Text = ResourceText.GetText("CppMessage2");
				progressBar.Minimum = 0;
				progressBar.Maximum = 1;
				progressBar.Value = 1;
				return;
			}
			if (iRet == 1)
			{
				flags.BackEnabled = true;
				flags.NextEnabled = true;
				flags.FinishEnabled = true;
				statusLabel.Text = ResourceText.GetText("CppMessage3");
				progressBar.Minimum = 0;
				progressBar.Maximum = 1;
				progressBar.Value = 0;
				return;
			}
			if (isConfirming)
			{
				confirmDialog.DialogResult = DialogResult.No;
				isConfirming = false;
			}
			flags.BackEnabled = true;
			flags.NextEnabled = true;
			flags.FinishEnabled = true;
			isRunning = false;
			statusLabel.Text = ResourceText.GetText("CppMessage4");
			progressBar.Minimum = 0;
			progressBar.Maximum = 1;
			progressBar.Value = 0;
		}

		private static byte ReportProgress(uint uiSectorNum, uint uiAllSectorNum, object lpParameter)
		{
			ConvertProgressPage page = lpParameter as ConvertProgressPage;
			bool flag = (bool)page.Invoke(new ProgressCallback(page.UpdateProgress), new object[]
			{
				uiSectorNum,
				uiAllSectorNum
			});
			byte result;
			if (flag)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		private static int RunConversion(ConvertProgressPage hnCPP)
		{
			int num = 0;
			TextBuffer pathBuffer = new TextBuffer(hnCPP.context.OutputPath, TextBuffer.LegacyCodePage);
			if (hnCPP.context.TargetFormat == DiskFormat.Vmware)
			{
				num = Module.ConvertToVmware(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ReportProgress, hnCPP, hnCPP.context.FormatOptions);
			}
			else if (hnCPP.context.TargetFormat == DiskFormat.VirtualPc)
			{
				num = Module.ConvertToVirtualPc(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ReportProgress, hnCPP, hnCPP.context.FormatOptions, hnCPP.context.Option);
			}
			else if (hnCPP.context.TargetFormat == DiskFormat.VirtualServer)
			{
				num = Module.ConvertToVirtualServer(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ReportProgress, hnCPP, hnCPP.context.FormatOptions, hnCPP.context.Option);
			}
			else if (hnCPP.context.TargetFormat == DiskFormat.Parallels)
			{
				num = Module.ConvertToParallels(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ReportProgress, hnCPP, hnCPP.context.Option);
			}
			else if (hnCPP.context.TargetFormat == DiskFormat.Bochs)
			{
				num = Module.ConvertToBochs(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ReportProgress, hnCPP, hnCPP.context.Option);
			}
			else if (hnCPP.context.TargetFormat == DiskFormat.RawImage)
			{
				num = Module.ConvertToRawImage(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ReportProgress, hnCPP, hnCPP.context.Option);
			}
			else if (hnCPP.context.TargetFormat == DiskFormat.QemuQcow)
			{
				NativeString lpKey = BufferPointer.ToSlice(ref hnCPP.context.PasswordKey);
				num = Module.ConvertToQemuQcow(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ReportProgress, hnCPP, hnCPP.context.Option, lpKey);
			}
			else if (hnCPP.context.TargetFormat == DiskFormat.VirtualBox)
			{
				num = Module.ConvertToVirtualBox(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ReportProgress, hnCPP, hnCPP.context.FormatOptions);
			}
			else if (hnCPP.context.TargetFormat == DiskFormat.PlainImage)
			{
				num = Module.ConvertToPlainImage(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ReportProgress, hnCPP);
			}
			hnCPP.Invoke(new ResultCallback(hnCPP.OnConvertFinished), new object[]
			{
				num
			});
			
			return 0;
		}

		private static int RunRestore(ConvertProgressPage hnCPP)
		{
			BufferPointer buffer = new BufferPointer(256U);
			TextBuffer text = default(TextBuffer);
			NativeString lpKey = BufferPointer.ToSlice(ref buffer);
			text.Data = lpKey;
			int num = -207;
			ref TextBuffer resultText = ref Module.GetResultText();
			TextBuffer pathBuffer = new TextBuffer(hnCPP.context.SourcePath, TextBuffer.LegacyCodePage);
			if (hnCPP.context.SourceDisk.ImageType == 0U)
			{
				Type0RestoreState state = default(Type0RestoreState);
				num = Module.RestoreType0(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ref state, ReportProgress, hnCPP);
				CloseSource(hnCPP);
				if (num == 0)
				{
					Module.CommitType0(ref state, ref resultText);
				}
				else
				{
					Module.DiscardType0(ref state);
				}
			}
			else if (hnCPP.context.SourceDisk.ImageType == 9U)
			{
				Type9RestoreState state = default(Type9RestoreState);
				num = Module.RestoreType9(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ref state, ReportProgress, hnCPP);
				CloseSource(hnCPP);
				if (num == 0)
				{
					Module.CommitType9(ref state, ref resultText);
				}
				else
				{
					Module.DiscardType9(ref state);
				}
			}
			else if (hnCPP.context.SourceDisk.ImageType == 18U)
			{
				Type18RestoreState state = default(Type18RestoreState);
				num = Module.RestoreType18(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ref state, ReportProgress, hnCPP);
				CloseSource(hnCPP);
				if (num == 0)
				{
					Module.CommitType18(ref state, ref resultText);
				}
				else
				{
					Module.DiscardType18(ref state);
				}
			}
			else if (hnCPP.context.SourceDisk.ImageType == 14U)
			{
				Type14RestoreState state = default(Type14RestoreState);
				num = Module.RestoreType14(pathBuffer.Data, hnCPP.context.SourceDisk, hnCPP.context.SourceReader, ref state, ReportProgress, hnCPP);
				CloseSource(hnCPP);
				if (num == 0)
				{
					Module.CommitType14(ref state, ref resultText);
				}
				else
				{
					Module.DiscardType14(ref state);
				}
			}
			hnCPP.Invoke(new ResultCallback(hnCPP.OnConvertFinished), new object[]
			{
				num
			});
			
			return 0;
		}

		private static void CloseSource(ConvertProgressPage hnCPP)
		{
			Module.CloseReader(hnCPP.context.SourceReader);
			Module.Release(hnCPP.context.SourceReader);
			hnCPP.context.SourceReader = null;
			Module.CloseImage(hnCPP.context.SourceDisk);
			Module.Release(hnCPP.context.SourceDisk);
			hnCPP.context.SourceDisk = null;
			// The unused-space segment belongs to the image: it goes with it.
			Module.ReleaseSegment(hnCPP.context.TrimSegment);
			Module.Release(hnCPP.context.TrimSegment);
			hnCPP.context.TrimSegment = null;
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

		private Label progressLabel;

		private ProgressBar progressBar;

		private ConfirmDialog confirmDialog;

		private volatile bool isRunning;

		private volatile bool isConfirming;

		private ConvertProgressPage.ConvertAction convertAction;

		private delegate int ConvertAction(ConvertProgressPage hnCPP);

		private delegate bool ProgressCallback(uint uiSectorNum, uint uiAllSectorNum);

		private delegate void ResultCallback(int iRet);
	}
}

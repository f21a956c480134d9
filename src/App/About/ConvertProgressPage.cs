/*
 * Wizard page that runs the chosen conversion, or the restore of a trimmed image, on a background
 * thread and shows its progress. OnSetActive disables navigation, picks RunRestore when
 * context.Trim is set or RunConversion otherwise, and starts it with BeginInvoke. The worker calls
 * into Module with ReportProgress, which marshals each report to the UI thread through Invoke.
 * UpdateProgress updates the label and bar and returns isRunning, so once the user confirms
 * cancelling the callback returns 0. When the work returns, its status is marshalled to
 * OnConvertFinished, which sets the final message and re-enables navigation.
 */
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
				// The confirmation dialog is created once and reused for every cancel request.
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
			// isConfirming tracks whether the cancel question is open, so a run that finishes
			// meanwhile can answer it.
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
			// The action is passed as the async state, and OnConvertCompleted calls EndInvoke on
			// the stored field to end the call.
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
			// While the work runs, the wizard is never allowed to cancel; a Yes only clears
			// isRunning so that the next progress report returns 0. Once the run has finished,
			// cancelling is allowed.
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

		private bool UpdateProgress(uint sector, uint sectorCount)
		{
			progressLabel.Text = string.Format("{0} / {1}", sector, sectorCount);
			progressBar.Minimum = 0;
			// Both values are divided by 128 so that any uint sector count fits the int range of
			// the bar. For example, 1,000,000 sectors give a maximum of 7,812, and sector 500,000
			// shows as 3,906.
			progressBar.Maximum = (int)(sectorCount / 128U);
			progressBar.Value = (int)(sector / 128U);
			
			return isRunning;
		}

		private void OnConvertCompleted(IAsyncResult ar)
		{
			convertAction.EndInvoke(ar);
		}

		/// <summary>
		/// Runs on the UI thread. 0 is success; 1 gets its own message and leaves isRunning and any
		/// open cancel question untouched. Any other status, including -207 from RunRestore, is
		/// shown as failure. Success and failure both answer an open cancel question with No.
		/// </summary>
		private void OnConvertFinished(int status)
		{
			if (status == 0)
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
			if (status == 1)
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

		private static byte ReportProgress(uint sector, uint sectorCount, object parameter)
		{
			ConvertProgressPage page = parameter as ConvertProgressPage;
			// Invoke blocks this worker until UpdateProgress has run on the UI thread; the
			// returned bool then becomes 1 to keep going or 0 to stop.
			bool running = (bool)page.Invoke(new ProgressCallback(page.UpdateProgress), new object[]
			{
				sector,
				sectorCount
			});
			byte result;
			if (running)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		private static int RunConversion(ConvertProgressPage page)
		{
			int status = 0;
			// The output path is encoded in the legacy code page before it is handed to Module.
			// Each target format gets its own call with the arguments it takes. If no format
			// matches, status stays 0 and success is reported.
			TextBuffer pathBuffer = new TextBuffer(page.context.OutputPath, TextBuffer.LegacyCodePage);
			if (page.context.TargetFormat == DiskFormat.Vmware)
			{
				status = Module.ConvertToVmware(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ReportProgress, page, page.context.FormatOptions);
			}
			else if (page.context.TargetFormat == DiskFormat.VirtualPc)
			{
				status = Module.ConvertToVirtualPc(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ReportProgress, page, page.context.FormatOptions, page.context.Option);
			}
			else if (page.context.TargetFormat == DiskFormat.VirtualServer)
			{
				status = Module.ConvertToVirtualServer(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ReportProgress, page, page.context.FormatOptions, page.context.Option);
			}
			else if (page.context.TargetFormat == DiskFormat.Parallels)
			{
				status = Module.ConvertToParallels(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ReportProgress, page, page.context.Option);
			}
			else if (page.context.TargetFormat == DiskFormat.Bochs)
			{
				status = Module.ConvertToBochs(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ReportProgress, page, page.context.Option);
			}
			else if (page.context.TargetFormat == DiskFormat.RawImage)
			{
				status = Module.ConvertToRawImage(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ReportProgress, page, page.context.Option);
			}
			else if (page.context.TargetFormat == DiskFormat.QemuQcow)
			{
				// Passes the 16-byte key that CompressEncryptPage built.
				NativeString key = BufferPointer.ToSlice(ref page.context.PasswordKey);
				status = Module.ConvertToQemuQcow(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ReportProgress, page, page.context.Option, key);
			}
			else if (page.context.TargetFormat == DiskFormat.VirtualBox)
			{
				status = Module.ConvertToVirtualBox(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ReportProgress, page, page.context.FormatOptions);
			}
			else if (page.context.TargetFormat == DiskFormat.PlainImage)
			{
				status = Module.ConvertToPlainImage(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ReportProgress, page);
			}
			// The status always goes to OnConvertFinished on the UI thread; the action's own
			// return value is only consumed by EndInvoke.
			page.Invoke(new ResultCallback(page.OnConvertFinished), new object[]
			{
				status
			});
			
			return 0;
		}

		private static int RunRestore(ConvertProgressPage page)
		{
			BufferPointer buffer = new BufferPointer(256U);
			TextBuffer text = default(TextBuffer);
			NativeString key = BufferPointer.ToSlice(ref buffer);
			text.Data = key;
			// -207 is reported when the source image type matches none of the four handled types.
			int status = -207;
			ref TextBuffer resultText = ref Module.GetResultText();
			TextBuffer pathBuffer = new TextBuffer(page.context.SourcePath, TextBuffer.LegacyCodePage);
			// Every branch follows the same order: restore into a typed state, close the source,
			// then either commit the state into the shared result text on status 0 or discard it
			// otherwise.
			if (page.context.SourceDisk.ImageType == Module.TypeVmdkSparse)
			{
				Type0RestoreState state = default(Type0RestoreState);
				status = Module.RestoreType0(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ref state, ReportProgress, page);
				CloseSource(page);
				if (status == 0)
				{
					Module.CommitType0(ref state, ref resultText);
				}
				else
				{
					Module.DiscardType0(ref state);
				}
			}
			else if (page.context.SourceDisk.ImageType == Module.TypeVhdDynamic)
			{
				Type9RestoreState state = default(Type9RestoreState);
				status = Module.RestoreType9(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ref state, ReportProgress, page);
				CloseSource(page);
				if (status == 0)
				{
					Module.CommitType9(ref state, ref resultText);
				}
				else
				{
					Module.DiscardType9(ref state);
				}
			}
			else if (page.context.SourceDisk.ImageType == Module.TypeQcow)
			{
				Type18RestoreState state = default(Type18RestoreState);
				status = Module.RestoreType18(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ref state, ReportProgress, page);
				CloseSource(page);
				if (status == 0)
				{
					Module.CommitType18(ref state, ref resultText);
				}
				else
				{
					Module.DiscardType18(ref state);
				}
			}
			else if (page.context.SourceDisk.ImageType == Module.TypeVdiDynamic)
			{
				Type14RestoreState state = default(Type14RestoreState);
				status = Module.RestoreType14(pathBuffer.Data, page.context.SourceDisk, page.context.SourceReader, ref state, ReportProgress, page);
				CloseSource(page);
				if (status == 0)
				{
					Module.CommitType14(ref state, ref resultText);
				}
				else
				{
					Module.DiscardType14(ref state);
				}
			}
			page.Invoke(new ResultCallback(page.OnConvertFinished), new object[]
			{
				status
			});
			
			return 0;
		}

		private static void CloseSource(ConvertProgressPage page)
		{
			// The reader is closed before the image, and each context field is set to null after
			// release so that later code finds the objects gone.
			Module.CloseReader(page.context.SourceReader);
			Module.Release(page.context.SourceReader);
			page.context.SourceReader = null;
			Module.CloseImage(page.context.SourceDisk);
			Module.Release(page.context.SourceDisk);
			page.context.SourceDisk = null;
			// The unused-space segment belongs to the image: it goes with it.
			Module.ReleaseSegment(page.context.TrimSegment);
			Module.Release(page.context.TrimSegment);
			page.context.TrimSegment = null;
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

		/// <summary>
		/// Set true on activation and cleared on a confirmed cancel, on success or on failure;
		/// UpdateProgress hands it back to the worker.
		/// </summary>
		private volatile bool isRunning;

		private volatile bool isConfirming;

		private ConvertProgressPage.ConvertAction convertAction;

		/// <summary>
		/// Matches RunConversion and RunRestore, which are static and take the page so they can
		/// reach its context.
		/// </summary>
		private delegate int ConvertAction(ConvertProgressPage page);

		private delegate bool ProgressCallback(uint sector, uint sectorCount);

		private delegate void ResultCallback(int status);
	}
}

/*
 * Shows a modal progress window while a ProgressInvoker runs on a thread-pool thread started
 * through the delegate's BeginInvoke. The worker reports through ReportProgress, which marshals to
 * the UI thread with Invoke. The value UpdateProgress returns tells the worker whether to
 * continue, and it turns false once the user confirms cancellation. When the work ends, OnFinished
 * runs on the UI thread, stores the work's return value in Result and closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Storage;

namespace App.About
{
	internal class ProgressDialog : Form
	{
		public int Result;
		Label progressLabel;
		ProgressBar progressBar;
		ConfirmDialog confirmDialog;
		ProgressInvoker proc;
		object parameter;
		/// <summary>
		/// isRunning turns false once cancellation is confirmed or the work ends; isConfirming is
		/// true while the confirmation dialog is open so OnFinished can dismiss it.
		/// </summary>
		volatile bool isRunning;
		volatile bool isConfirming;
		WorkDelegate work;
		
		public ProgressDialog(ProgressInvoker proc, object parameter) {
			this.proc = proc;
			this.parameter = parameter;
			
			try {
				Text = ResourceText.GetText("PdCaption");
				Size = new System.Drawing.Size(ScaleUnits(27), ScaleUnits(11));
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				ShowInTaskbar = false;
				
				Button cancelButton = ControlFactory.CreateButton(18, 6, 7, 2, "PdCancelButton", 1);
				cancelButton.Click += HandleCancelButtonClick;
				progressLabel = ControlFactory.CreateLabel(2, 5, 11, 2, "", 2);
				progressBar = ControlFactory.CreateProgressBar(1, 2, 24, 2, 3);
				
				Controls.Add(cancelButton);
				Controls.Add(progressLabel);
				Controls.Add(progressBar);
				
				AcceptButton = cancelButton;
				
				confirmDialog = new ConfirmDialog();
			}
			catch {
				Dispose();
				throw;
			}
		}
		
		public void Run(Form owner) {
			isRunning = true;
			isConfirming = false;
			work = new WorkDelegate(RunWork);
			// The run reports through Invoke, which needs the window's handle before it shows.
			CreateHandle();
			work.BeginInvoke(this, HandleEndInvoke, work);
			ShowDialog(owner);
			// The confirmation dialog is disposed here, so each instance supports one Run.
			confirmDialog.Dispose();
		}
		
		void HandleCancelButtonClick(object sender, EventArgs e) {
			if (isRunning) {
				isConfirming = true;
				DialogResult r = confirmDialog.ShowDialog(this);
				if (r == DialogResult.Yes) isRunning = false;
				isConfirming = false;
			}
		}
		
		delegate bool ProgressDelegate(uint sector, uint sectorCount);
		
		bool UpdateProgress(uint sector, uint sectorCount) {
			progressLabel.Text = string.Format("{0} / {1}", sector, sectorCount);
			progressBar.Minimum = 0;
			// Both values are divided by 128 to stay within the int range of ProgressBar; for
			// example sector 256 of 1024 shows as 2 of 8.
			progressBar.Maximum = (int)(sectorCount / 128);
			progressBar.Value = (int)(sector / 128);
			return isRunning;
		}
		
		void HandleEndInvoke(IAsyncResult r) {
			work.EndInvoke(r);
		}
		
		static byte ReportProgress(uint sector, uint sectorCount, object param) {
			ProgressDialog dialog = param as ProgressDialog;
			// Invoke blocks the worker until UpdateProgress has run on the UI thread; the byte
			// returned is 1 to continue and 0 to stop.
			bool running = (bool)dialog.Invoke(new ProgressDelegate(dialog.UpdateProgress), sector, sectorCount);
			return running ? (byte)1 : (byte)0;
		}
		
		delegate int WorkDelegate(ProgressDialog dialog);
		
		static int RunWork(ProgressDialog dialog) {
			int result = dialog.proc(dialog.parameter, new ReadCallback(ReportProgress), dialog);
			dialog.Invoke(new FinishDelegate(dialog.OnFinished), result);
			return 0;
		}
		
		delegate void FinishDelegate(int result);
		
		void OnFinished(int result) {
			// Result 1 leaves any open confirmation and isRunning as they are; 0 and other values
			// dismiss it with No. The window closes in every case.
			if (result == 0) {
				if (isConfirming) confirmDialog.DialogResult = DialogResult.No;
				isRunning = false;
			}
			else if (result != 1) {
				if (isConfirming) confirmDialog.DialogResult = DialogResult.No;
				isConfirming = false;
				isRunning = false;
			}
			this.Result = result;
			DialogResult = DialogResult.No;
		}
		
		static int ScaleUnits(int units) {
			return units * 12;
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using Storage;

namespace App.About
{
	internal class ProgressDialog : Form
	{
		public int Result;
		Label PathLabel;
		ProgressBar ProgressBar;
		ConfirmDialog cancelform;
		ProgressInvoker proc;
		object lpParam;
		volatile bool bContinue;
		volatile bool bCancelForm;
		WorkDelegate invokeProc;
		
		public ProgressDialog(ProgressInvoker proc, object lpParam) {
			this.proc = proc;
			this.lpParam = lpParam;
			
			try {
				Text = ResourceText.GetText("PdCaption");
				Size = new System.Drawing.Size(ScaleUnits(27), ScaleUnits(11));
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				ShowInTaskbar = false;
				
				Button CancelButton = ControlFactory.CreateButton(18, 6, 7, 2, "PdCancelButton", 1);
				CancelButton.Click += HandleCancelButtonClick;
				PathLabel = ControlFactory.CreateLabel(2, 5, 11, 2, "", 2);
				ProgressBar = ControlFactory.CreateProgressBar(1, 2, 24, 2, 3);
				
				Controls.Add(CancelButton);
				Controls.Add(PathLabel);
				Controls.Add(ProgressBar);
				
				AcceptButton = CancelButton;
				
				cancelform = new ConfirmDialog();
			}
			catch {
				Dispose();
				throw;
			}
		}
		
		public void Run(Form owner) {
			bContinue = true;
			bCancelForm = false;
			invokeProc = new WorkDelegate(Proc);
			// The run reports through Invoke, which needs the window's handle before it shows.
			CreateHandle();
			invokeProc.BeginInvoke(this, HandleEndInvoke, invokeProc);
			ShowDialog(owner);
			cancelform.Dispose();
		}
		
		void HandleCancelButtonClick(object sender, EventArgs e) {
			if (bContinue) {
				bCancelForm = true;
				DialogResult r = cancelform.ShowDialog(this);
				if (r == DialogResult.Yes) bContinue = false;
				bCancelForm = false;
			}
		}
		
		delegate bool ProgressDelegate(uint uiSectorNum, uint uiAllSectorNum);
		
		bool HandleProcess(uint uiSectorNum, uint uiAllSectorNum) {
			PathLabel.Text = string.Format("{0} / {1}", uiSectorNum, uiAllSectorNum);
			ProgressBar.Minimum = 0;
			ProgressBar.Maximum = (int)(uiAllSectorNum / 128);
			ProgressBar.Value = (int)(uiSectorNum / 128);
			return bContinue;
		}
		
		void HandleEndInvoke(IAsyncResult r) {
			invokeProc.EndInvoke(r);
		}
		
		static byte ReportProgress(uint uiSectorNum, uint uiAllSectorNum, object param) {
			ProgressDialog d = param as ProgressDialog;
			bool bContinueProcess = (bool)d.Invoke(new ProgressDelegate(d.HandleProcess), uiSectorNum, uiAllSectorNum);
			return bContinueProcess ? (byte)1 : (byte)0;
		}
		
		delegate int WorkDelegate(ProgressDialog d);
		
		static int Proc(ProgressDialog d) {
			int ret = d.proc(d.lpParam, new ReadCallback(ReportProgress), d);
			d.Invoke(new FinishDelegate(d.EndInvoke), ret);
			return 0;
		}
		
		delegate void FinishDelegate(int iRet);
		
		void EndInvoke(int iRet) {
			if (iRet == 0) {
				if (bCancelForm) cancelform.DialogResult = DialogResult.No;
				bContinue = false;
			}
			else if (iRet != 1) {
				if (bCancelForm) cancelform.DialogResult = DialogResult.No;
				bCancelForm = false;
				bContinue = false;
			}
			this.Result = iRet;
			DialogResult = DialogResult.No;
		}
		
		static int ScaleUnits(int units) {
			return units * 12;
		}
	}
}

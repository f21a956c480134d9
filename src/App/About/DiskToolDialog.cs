using System;
using System.Drawing;
using System.Windows.Forms;
using Storage;

namespace App.About
{
	internal class DiskToolDialog : Form
	{
		public FaultInfo session;
		public NativeString disk;
		public Segment tempFile;
		public byte selectedMode;
		
		public Label infoLabel;
		public Button compressButton;
		public Button decompressButton;
		public CheckBox trimCheckBox;
		public Button createDifferenceButton;
		
		public DiskToolDialog(FaultInfo session, NativeString disk) {
			this.session = session;
			this.disk = disk;
			tempFile = null;
			selectedMode = 0;
			
			try {
				Text = ResourceText.GetText("VvudCaption");
				Size = new System.Drawing.Size(ScaleUnits(42), ScaleUnits(23));
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				ShowInTaskbar = false;
				
				infoLabel = ControlFactory.CreateLabel(1, 1, 39, 2, null, 0);
				Label c1 = ControlFactory.CreateLabel(1, 4, 14, 2, "VvudCommandLabel", 1);
				Label c2 = ControlFactory.CreateLabel(16, 4, 14, 2, "VvudOptionLabel", 2);
				Label l1 = ControlFactory.CreateSeparator(ScaleUnits(1), ScaleUnits(6), ScaleUnits(39));
				compressButton = ControlFactory.CreateButton(1, 7, 14, 2, "VvudCompressButton", 3);
				compressButton.Click += HandleButtonClick;
				decompressButton = ControlFactory.CreateButton(1, 10, 14, 2, "VvudDecompressButton", 4);
				decompressButton.Click += HandleButtonClick;
				trimCheckBox = ControlFactory.CreateCheckBox(16, 8, 11, 2, "VvudTrimCheckBox", 5);
				Label l2 = ControlFactory.CreateSeparator(ScaleUnits(1), ScaleUnits(13), ScaleUnits(39));
				createDifferenceButton = ControlFactory.CreateButton(1, 14, 14, 2, "VvudCreateDifferenceButton", 6);
				createDifferenceButton.Click += HandleCppdButtonClick;
				Label l3 = ControlFactory.CreateSeparator(ScaleUnits(1), ScaleUnits(17), ScaleUnits(39));
				Button CloseButton = ControlFactory.CreateButton(33, 18, 7, 2, "VvudCloseButton", 7);
				CloseButton.Click += HandleCloseButtonClick;
				
				Controls.Add(infoLabel);
				Controls.Add(c1);
				Controls.Add(c2);
				Controls.Add(l1);
				Controls.Add(compressButton);
				Controls.Add(decompressButton);
				Controls.Add(trimCheckBox);
				Controls.Add(l2);
				Controls.Add(createDifferenceButton);
				Controls.Add(l3);
				Controls.Add(CloseButton);
				
				AcceptButton = CloseButton;
				
				TextBuffer diskName = default(TextBuffer);
				Module.LoadText(ref diskName, disk);
				infoLabel.Text = diskName.GetString();
				
				ReviseButtons();
			}
			catch {
				Dispose();
				throw;
			}
		}
		
		void HandleButtonClick(object sender, EventArgs e) {
			if (MessageBox.Show(ResourceText.GetText("ComBeginProcessMessage"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes) return;
			if (trimCheckBox.Checked) {
				tempFile = ImageValidator.Validate(session);
				if (tempFile == null) return;
			}
			if (sender == compressButton) selectedMode = 1;
			else selectedMode = 0;
			
			using (ProgressDialog d = new ProgressDialog(new ProgressInvoker(PrepareProc), this)) {
				d.Run(this);
				switch (d.Result) {
				case 0:
					MessageBox.Show(ResourceText.GetText("ComProcessSuccessMessage"));
					break;
				case 1:
					MessageBox.Show(ResourceText.GetText("ComProcessCancelMessage"));
					break;
				default:
					MessageBox.Show(ResourceText.GetText("ComProcessFailureMessage"));
					break;
				}
			}
			
			if (tempFile != null) {
				Module.ReleaseSegment(tempFile);
				Module.Release(tempFile);
				tempFile = null;
			}
			
			if (session == null) {
				DialogResult = System.Windows.Forms.DialogResult.Abort;
				return;
			}
		}
		
		void HandleCppdButtonClick(object sender, EventArgs e) {
			SaveFileDialog d = new SaveFileDialog();
			d.Filter = ResourceText.GetText("IdppFileFilterVMware");
			if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
				d.Dispose();
				return;
			}
			
			TextBuffer p = new TextBuffer(d.FileName, TextBuffer.LegacyCodePage);
			d.Dispose();
			int iRet = Module.CreateDifference((DecodeState)session.Context, disk, p.Data);
			
			if (iRet == 0) {
				MessageBox.Show(ResourceText.GetText("ComProcessSuccessMessage"));
			}
			else if (iRet == 1) {
				MessageBox.Show(ResourceText.GetText("ComProcessCancelMessage"));
			}
			else {
				MessageBox.Show(ResourceText.GetText("ComProcessFailureMessage"));
			}
		}
		
		void HandleCloseButtonClick(object sender, EventArgs e) {
			DialogResult = System.Windows.Forms.DialogResult.OK;
		}
		
		int ReviseButtons() {
			DecodeState pImage = (DecodeState)session.Context;
			uint uImageFlags = Module.GetImageFlags(pImage);
			bool bQueryInformationEnabled = (uImageFlags == 0) ? true : false;
			bool b = (Module.HasParentImage(pImage) != 0) ? true : false;
			
			compressButton.Enabled = bQueryInformationEnabled;
			decompressButton.Enabled = bQueryInformationEnabled;
			trimCheckBox.Enabled = (bQueryInformationEnabled && !b) ? true : false;
			
			return 0;
		}
		
		static int PrepareProc(object f, ReadCallback p, object p_param) {
			DiskToolDialog m = (DiskToolDialog)f;
			OperationStatus cb;
			cb = default(OperationStatus);
			Module.InitStatus(ref cb);
			
			int iRet = Module.CompactImage(m.disk, m.session, m.tempFile, ref cb, m.selectedMode, p, p_param);
			if (iRet != 0) {
				Module.FreeStatus(ref cb);
				return iRet;
			}
			else {
				Module.CloseImage(m.session);
				Module.CommitStatus(ref cb, ref Module.DefaultStatus());
				iRet = Module.OpenImage(m.session, m.disk, 1);
				if (iRet != 0) {
					m.session = null;
					return iRet;
				}
			}
			
			return 0;
		}
		
		static int ScaleUnits(int units) {
			return units * 12;
		}
	}
}

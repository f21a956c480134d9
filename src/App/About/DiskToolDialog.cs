/*
 * Presents maintenance commands for one open disk image: compacting it in either of two modes with
 * an optional trim step, and creating a difference image from it. The compress and decompress
 * buttons share HandleButtonClick, which records the chosen mode and any trim segment in fields.
 * It then hands this dialog as the parameter of a ProgressDialog that runs RunCompaction on a
 * worker thread. RunCompaction closes and reopens the image after a successful run; if reopening
 * fails it clears image, and the click handler then closes the dialog with Abort.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Storage;

namespace App.About
{
	internal class DiskToolDialog : Form
	{
		public FaultInfo image;
		public NativeString path;
		/// <summary>
		/// Holds the segment from ImageValidator only while a trimming compaction runs; null means
		/// no trim.
		/// </summary>
		public Segment trimSegment;
		/// <summary>
		/// 1 for the compress button, 0 for the decompress button; passed to CompactImage as its
		/// mode.
		/// </summary>
		public byte selectedMode;
		
		public Label infoLabel;
		public Button compressButton;
		public Button decompressButton;
		public CheckBox trimCheckBox;
		public Button createDifferenceButton;
		
		public DiskToolDialog(FaultInfo image, NativeString path) {
			this.image = image;
			this.path = path;
			trimSegment = null;
			selectedMode = 0;
			
			// If any step fails, the partly built form is disposed before the exception
			// propagates.
			try {
				Text = ResourceText.GetText("VvudCaption");
				Size = new System.Drawing.Size(ScaleUnits(42), ScaleUnits(23));
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				ShowInTaskbar = false;
				
				infoLabel = ControlFactory.CreateLabel(1, 1, 39, 2, null, 0);
				Label commandLabel = ControlFactory.CreateLabel(1, 4, 14, 2, "VvudCommandLabel", 1);
				Label optionLabel = ControlFactory.CreateLabel(16, 4, 14, 2, "VvudOptionLabel", 2);
				// Separators take pixel values, so their positions are scaled here rather than
				// inside ControlFactory.
				Label commandSeparator = ControlFactory.CreateSeparator(ScaleUnits(1), ScaleUnits(6), ScaleUnits(39));
				compressButton = ControlFactory.CreateButton(1, 7, 14, 2, "VvudCompressButton", 3);
				compressButton.Click += HandleButtonClick;
				decompressButton = ControlFactory.CreateButton(1, 10, 14, 2, "VvudDecompressButton", 4);
				decompressButton.Click += HandleButtonClick;
				trimCheckBox = ControlFactory.CreateCheckBox(16, 8, 11, 2, "VvudTrimCheckBox", 5);
				Label differenceSeparator = ControlFactory.CreateSeparator(ScaleUnits(1), ScaleUnits(13), ScaleUnits(39));
				createDifferenceButton = ControlFactory.CreateButton(1, 14, 14, 2, "VvudCreateDifferenceButton", 6);
				createDifferenceButton.Click += HandleCreateDifferenceButtonClick;
				Label closeSeparator = ControlFactory.CreateSeparator(ScaleUnits(1), ScaleUnits(17), ScaleUnits(39));
				Button closeButton = ControlFactory.CreateButton(33, 18, 7, 2, "VvudCloseButton", 7);
				closeButton.Click += HandleCloseButtonClick;
				
				Controls.Add(infoLabel);
				Controls.Add(commandLabel);
				Controls.Add(optionLabel);
				Controls.Add(commandSeparator);
				Controls.Add(compressButton);
				Controls.Add(decompressButton);
				Controls.Add(trimCheckBox);
				Controls.Add(differenceSeparator);
				Controls.Add(createDifferenceButton);
				Controls.Add(closeSeparator);
				Controls.Add(closeButton);
				
				AcceptButton = closeButton;
				
				TextBuffer diskName = default(TextBuffer);
				Module.LoadText(ref diskName, path);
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
				trimSegment = ImageValidator.Validate(image);
				if (trimSegment == null) return;
			}
			if (sender == compressButton) selectedMode = 1;
			else selectedMode = 0;
			
			using (ProgressDialog dialog = new ProgressDialog(new ProgressInvoker(RunCompaction), this)) {
				dialog.Run(this);
				// Result is the value RunCompaction returned: 0 success, 1 cancellation, any other
				// value failure.
				switch (dialog.Result) {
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
			
			// The segment is released only after the progress dialog has closed, since the worker
			// reads it through this dialog's fields until then.
			if (trimSegment != null) {
				Module.ReleaseSegment(trimSegment);
				Module.Release(trimSegment);
				trimSegment = null;
			}
			
			// A null image means RunCompaction could not reopen it, so the dialog closes with
			// Abort instead of staying on an unusable image.
			if (image == null) {
				DialogResult = System.Windows.Forms.DialogResult.Abort;
				return;
			}
		}
		
		void HandleCreateDifferenceButtonClick(object sender, EventArgs e) {
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = ResourceText.GetText("IdppFileFilterVMware");
			if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
				dialog.Dispose();
				return;
			}
			
			TextBuffer pathBuffer = new TextBuffer(dialog.FileName, TextBuffer.LegacyCodePage);
			dialog.Dispose();
			// CreateDifference reports through the same codes as compaction: 0 success, 1
			// cancellation, anything else failure.
			int result = Module.CreateDifference((DecodeState)image.Context, path, pathBuffer.Data);
			
			if (result == 0) {
				MessageBox.Show(ResourceText.GetText("ComProcessSuccessMessage"));
			}
			else if (result == 1) {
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
			DecodeState state = (DecodeState)image.Context;
			uint imageFlags = Module.GetImageFlags(state);
			// Compaction is offered only when every image flag is clear; trimming also requires
			// the image to have no parent. The difference button is left as it is.
			bool compactable = imageFlags == 0;
			bool hasParent = Module.HasParentImage(state) != 0;
			
			compressButton.Enabled = compactable;
			decompressButton.Enabled = compactable;
			trimCheckBox.Enabled = compactable && !hasParent;
			
			return 0;
		}
		
		/// <summary>
		/// Runs on the ProgressDialog worker thread with owner being this dialog; a nonzero result
		/// from CompactImage discards the pending status with FreeStatus and is returned unchanged.
		/// </summary>
		static int RunCompaction(object owner, ReadCallback progress, object progressParameter) {
			DiskToolDialog dialog = (DiskToolDialog)owner;
			OperationStatus operationStatus;
			operationStatus = default(OperationStatus);
			Module.InitStatus(ref operationStatus);
			
			int result = Module.CompactImage(dialog.path, dialog.image, dialog.trimSegment, ref operationStatus, dialog.selectedMode, progress, progressParameter);
			if (result != 0) {
				Module.FreeStatus(ref operationStatus);
				return result;
			}
			else {
				// On success the image is closed, the status committed, and the image reopened
				// with mode 1 so later commands see the compacted file; a failed reopen nulls
				// image for HandleButtonClick to detect.
				Module.CloseImage(dialog.image);
				Module.CommitStatus(ref operationStatus, ref Module.DefaultStatus());
				result = Module.OpenImage(dialog.image, dialog.path, 1);
				if (result != 0) {
					dialog.image = null;
					return result;
				}
			}
			
			return 0;
		}
		
		static int ScaleUnits(int units) {
			return units * 12;
		}
	}
}

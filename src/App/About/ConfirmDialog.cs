/*
 * Yes/No 確認メッセージ画面
 */
using System;
using System.Windows.Forms;

namespace App.About {
	internal class ConfirmDialog : Form {
		//初期化
		public ConfirmDialog()
		{
			bool init_end = false;
			try {
				this.Text = "GARVETRA";
				System.Drawing.Size size = new System.Drawing.Size(Grid(18), Grid(9));
				this.Size = size;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = FormStartPosition.CenterParent;
				ShowInTaskbar = false;

				//部品の追加
				Label yna_Message_Label = ControlFactory.CreateLabel(
					1,	1,	16, 2,
					"YndMessageLabel",
					0);
				Button yna_Yes_Button = ControlFactory.CreateButton(1, 4, 7, 2,
					"YndYesButton",
					1);
				yna_Yes_Button.Click += new EventHandler(OnYesClick);
				Button yna_No_Button = ControlFactory.CreateButton(9, 4, 7, 2,
					"YndNoButton",
					2);
				yna_No_Button.Click += new EventHandler(OnNoClick);

				this.Controls.Add(yna_Message_Label);
				this.Controls.Add(yna_Yes_Button);
				this.Controls.Add(yna_No_Button);
				// Enter chooses Yes.
				AcceptButton = yna_Yes_Button;

				init_end = true; // 初期化成功
			} finally {
				// If any step throws, the half-built form is disposed and the exception still
				// propagates.
				if (init_end == false)
					Dispose(true);
			}
		}


		private void OnYesClick(object sender, EventArgs e)
		{
			// Setting DialogResult closes the form when it was shown with ShowDialog.
			this.DialogResult = DialogResult.Yes;
		}

		private void OnNoClick(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.No;
		}

		/// <summary>
		/// Converts grid cells to pixels at 12 per cell, so the 18 by 9 form is 216 by 108.
		/// </summary>
		private static int Grid(int i)
		{
			return i * 12;
		}
	}
}

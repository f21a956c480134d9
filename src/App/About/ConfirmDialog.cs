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
			// The success flag lets the finally block dispose the form and its controls if any
			// setup step throws, before the exception reaches the caller.
			bool success = false;
			try {
				this.Text = "GARVETRA";
				// Grid converts layout units to pixels at 12 per unit, so 18 by 9 units gives a
				// 216 by 108 pixel window.
				this.Size = new System.Drawing.Size(Grid(18), Grid(9));
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = FormStartPosition.CenterParent;
				ShowInTaskbar = false;

				//部品の追加
				Label messageLabel = ControlFactory.CreateLabel(
					1,	1,	16, 2,
					"YndMessageLabel",
					0);
				Button yesButton = ControlFactory.CreateButton(1, 4, 7, 2,
					"YndYesButton",
					1);
				yesButton.Click += new EventHandler(OnYesClick);
				Button noButton = ControlFactory.CreateButton(9, 4, 7, 2,
					"YndNoButton",
					2);
				noButton.Click += new EventHandler(OnNoClick);

				this.Controls.Add(messageLabel);
				this.Controls.Add(yesButton);
				this.Controls.Add(noButton);
				// Pressing Enter triggers the Yes button.
				AcceptButton = yesButton;

				success = true; // 初期化成功
			} finally {
				if (success == false)
					Dispose(true);
			}
		}


		private void OnYesClick(object sender, EventArgs e)
		{
			// Setting DialogResult closes a modal form, and ShowDialog then returns this value.
			this.DialogResult = DialogResult.Yes;
		}

		private void OnNoClick(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.No;
		}

		private static int Grid(int i)
		{
			return i * 12;
		}
	}
}

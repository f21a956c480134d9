using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.About
{
    internal class AboutDialog: Form
    {
        public AboutDialog()
        {
            bool completed = false;
            try
            {
                Text = ResourceText.GetText("AdCaption");
                Size = new Size(Units(20), Units(13));
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                ShowInTaskbar = false;
                PictureBox pictureBox = new PictureBox();
                pictureBox.Location = new Point(Units(1), Units(2));
                pictureBox.Size = new Size(32, 32);
                pictureBox.Image = (Image)ResourceText.GetBitmap("GarvetraBitmap");
                pictureBox.TabIndex = 0;
                Label value = ControlFactory.CreateLabel(5, 1, 11, 2, "AdNameLabel", 1);
                Label value2 = ControlFactory.CreateLabel(5, 3, 15, 2, "AdCopyrightLabel", 2);
                Label value3 = ControlFactory.CreateLabel(5, 5, 11, 2, "AdMailLabel", 3);
                Button value4 = ControlFactory.CreateButton(7, 8, 6, 2, "AdOkButton", 4);
                value4.Click += new EventHandler(OkButtonClick);
                Controls.Add(pictureBox);
                Controls.Add(value);
                Controls.Add(value2);
                Controls.Add(value3);
                Controls.Add(value4);
                AcceptButton = value4;
                completed = true;
            }
            finally
            {
                if (!completed)
                {
                    Dispose(true);
                }
            }
        }
        private void OkButtonClick(object value, EventArgs eventArgs)
        {
            DialogResult = DialogResult.OK;
        }
        private static int Units(int value)
        {
            return value * 12;
        }
    }
}

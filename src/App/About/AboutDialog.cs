/*
 * Builds a fixed-size About box that is centred on its owner and holds an image, three
 * resource-text labels and an OK button, which Enter also presses. The setup runs inside a
 * try/finally that disposes the form if any step throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.About
{
    internal class AboutDialog: Form
    {
        public AboutDialog()
        {
            // Set only after the last step, so the finally block disposes a form whose setup threw
            // partway.
            bool completed = false;
            try
            {
                Text = ResourceText.GetText("AdCaption");
                // Units(20) by Units(13) gives 240 by 156 pixels.
                Size = new Size(Units(20), Units(13));
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                ShowInTaskbar = false;
                PictureBox pictureBox = new PictureBox();
                pictureBox.Location = new Point(Units(1), Units(2));
                pictureBox.Size = new Size(32, 32);
                pictureBox.Image = (Image)ResourceText.GetBitmap("GarvetraBitmap");
                pictureBox.TabIndex = 0;
                Label nameLabel = ControlFactory.CreateLabel(5, 1, 11, 2, "AdNameLabel", 1);
                Label copyrightLabel = ControlFactory.CreateLabel(5, 3, 15, 2, "AdCopyrightLabel", 2);
                Label mailLabel = ControlFactory.CreateLabel(5, 5, 11, 2, "AdMailLabel", 3);
                Button okButton = ControlFactory.CreateButton(7, 8, 6, 2, "AdOkButton", 4);
                okButton.Click += new EventHandler(OkButtonClick);
                Controls.Add(pictureBox);
                Controls.Add(nameLabel);
                Controls.Add(copyrightLabel);
                Controls.Add(mailLabel);
                Controls.Add(okButton);
                AcceptButton = okButton;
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
        private void OkButtonClick(object sender, EventArgs eventArgs)
        {
            // Setting DialogResult closes the modal dialog that ShowDialog opened.
            DialogResult = DialogResult.OK;
        }
        private static int Units(int units)
        {
            return units * 12;
        }
    }
}

/*
 * Builds the first wizard page, where the user picks a conversion source (an image file, a device,
 * or a new image) and turns that choice into state on the shared ConversionContext. The
 * constructor places the controls on an inner panel. SourceRadioButton_CheckedChanged enables only
 * the controls that belong to the chosen source. OnSetActive offers the device option only when
 * the context holds a device. OnWizardNext then validates the input, opens the source through
 * Module, stores the handle, mode, path and trim choice in the context, and asks the host for the
 * next page. CommandButton_Click opens the named file on its own handle for a separate tool dialog
 * and leaves the context untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Storage;
using Ui.Panels;

namespace App.About
{
    //--------------------------------------------------------------------------

    class SourcePage : CaptionPanel
    {
        // accesses/modifies the wizard data given by the dialog
        private IWizardHost host;

        // stores the wizard data returned by the dialog
        private ConversionContext context;

        // the page number of this page
        private int pageIndex;

        // the Wizard dialog on which this page is placed
        private PageFlags flags;


        /// <summary>
        /// Created once in the constructor and added to the inner panel; the CheckedChanged handler
        /// and OnSetActive switch their Enabled state to match the selected source.
        /// </summary>
        private RadioButton fileRadioButton;
        private RadioButton deviceRadioButton;
        private Label fileNameLabel;
        private TextBox fileNameTextBox;
        private Button browseButton;
        private CheckBox trimCheckBox;
        private Button commandButton;
        private Label deviceLabel;
        private TextBox deviceTextBox;
        private Label deviceInfoLabel;
        private RadioButton newImageRadioButton;


        //----------------------------------------------------------

        // The constructor must be public since another class
        // will be creating instances of this dialog box.

        public SourcePage(IWizardHost host, ConversionContext context, int pageIndex, PageFlags flags)
            : base()
        {
            this.host = host;
            this.context = context;
            this.pageIndex = pageIndex;
            this.flags = flags;

            // Becomes true only after every step below has run; if any step throws, the finally
            // block disposes the half-built page and the exception still reaches the caller.
            bool success = false;

            try
            {
                base.Caption = ResourceText.GetText("IsppHeaderTitle");
                base.SubCaption = ResourceText.GetText("IsppHeaderSubTitle");

                this.Name = "";

                // ToPixels multiplies by 12, so the page starts at the origin and measures 40 * 12
                // = 480 by 15 * 12 = 180 pixels.
                this.Location = new Point(SourcePage.ToPixels(0), SourcePage.ToPixels(0));

                this.Size = new Size(SourcePage.ToPixels(40), SourcePage.ToPixels(15));

                this.TabIndex = 0;


                // create components

                fileRadioButton = ControlFactory.CreateRadioButton(1, 1, 13, 2, "IsppFileRadioButton", 0);
                // All three radio buttons share one handler, which tells them apart by sender.
                fileRadioButton.CheckedChanged += new EventHandler(this.SourceRadioButton_CheckedChanged);

                deviceRadioButton = ControlFactory.CreateRadioButton(1, 8, 13, 2, "IsppRealDeviceRadioButton", 1);
                deviceRadioButton.CheckedChanged += new EventHandler(this.SourceRadioButton_CheckedChanged);

                fileNameLabel = ControlFactory.CreateLabel(2, 3, 12, 2, "IsppFileNameLabel", 2);

                fileNameTextBox = ControlFactory.CreateGridControl(2, 5, 31, 2, 3);

                browseButton = ControlFactory.CreateButton(33, 5, 5, 2, "IsppFileNameButton", 4);
                browseButton.Click += new EventHandler(this.BrowseButton_Click);

                trimCheckBox = ControlFactory.CreateCheckBox(14, 3, 13, 2, "IsppTrimCheckBox", 5);

                commandButton = ControlFactory.CreateButton(29, 3, 9, 2, "IsppCommandButton", 6);
                commandButton.Click += new EventHandler(this.CommandButton_Click);

                deviceLabel = ControlFactory.CreateLabel(2, 10, 11, 2, "IsppRealDeviceLabel", 7);

                deviceTextBox = ControlFactory.CreateGridControl(14, 10, 21, 10, 8);

                // Created without a text key; OnSetActive fills it with the device name or clears
                // it.
                deviceInfoLabel = ControlFactory.CreateLabel(4, 12, 20, 2, null, 9);

                newImageRadioButton = ControlFactory.CreateRadioButton(26, 0, 13, 2, "IsppNewImageRadioButton", 10);
                newImageRadioButton.CheckedChanged += new EventHandler(this.SourceRadioButton_CheckedChanged);


                // The inner panel has the page's 480 by 180 size but starts 4 * 16 = 64 pixels
                // down; every control is added to it, so control positions are relative to this
                // panel rather than to the page.
                Panel panel = new Panel();
                panel.Location = new Point(0, 4 * 16);
                panel.Size = new Size(SourcePage.ToPixels(40), SourcePage.ToPixels(15));
                panel.Controls.Add(fileRadioButton);
                panel.Controls.Add(deviceRadioButton);
                panel.Controls.Add(fileNameLabel);
                panel.Controls.Add(fileNameTextBox);
                panel.Controls.Add(browseButton);
                panel.Controls.Add(trimCheckBox);
                panel.Controls.Add(commandButton);
                panel.Controls.Add(deviceLabel);
                panel.Controls.Add(deviceTextBox);
                panel.Controls.Add(deviceInfoLabel);
                panel.Controls.Add(newImageRadioButton);

                this.Controls.Add(panel);

                // Done after the handlers are attached, so the resulting CheckedChanged event sets
                // the starting enabled state for the file source.
                this.fileRadioButton.Checked = true;

                success = true;
            }
            finally
            {
                if (!success)
                {
                    this.Dispose(true);
                }
            }
        }


        //----------------------------------------------------------

        public override bool OnSetActive()
        {
            // The device radio button is enabled only while context.Device is set, and the info
            // label then shows context.DeviceName; OnWizardNext passes that same context.Device to
            // Module.OpenDevice.
            if (context.Device == null)
            {
                this.deviceRadioButton.Enabled = false;
                this.deviceInfoLabel.Text = "";
            }
            else
            {
                this.deviceRadioButton.Enabled = true;
                this.deviceInfoLabel.Text = context.DeviceName;
            }

            // Re-applies the device controls' state from the radio button on every visit, because
            // context.Device is read anew each time the page is shown.
            this.deviceLabel.Enabled = this.deviceRadioButton.Checked;
            this.deviceTextBox.Enabled = this.deviceRadioButton.Checked;

            // PageFlags.SelectPage also sets Back and Next whenever it switches pages, so these
            // values hold only until the next switch.
            this.flags.BackEnabled = false;
            this.flags.NextEnabled = true;
            this.flags.FinishEnabled = true;

            this.fileRadioButton.Focus();

            return true;
        }

        //--------

        public override int OnWizardNext()
        {
            // Validates the chosen source and fills context. Returns -1 to stay on this page,
            // usually after a message; otherwise returns host.GetNextPage.
            uint count = 0;

            int result;

            // Trim in place applies to an image file only; the file branch sets it again.
            context.Trim = false;

            // Exactly one branch runs, chosen by the checked radio button; if neither file nor
            // device is checked, the else branch treats the choice as a new image.
            if (fileRadioButton.Checked)
            {
                string fileName = fileNameTextBox.Text;
                // Blank or whitespace-only input keeps the page with a message; the trimmed text
                // is what gets resolved below.
                if (fileName == null || fileName.Trim().Length == 0)
                {
                    System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage1"));
                    return -1;
                }

                string fullPath = null;
                // Path.GetFullPath throws on malformed paths; any exception here becomes a message
                // and keeps the page, and nothing has been opened yet that needs releasing.
                try
                {
                    fullPath = Path.GetFullPath(fileName.Trim());
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage2"));
                    return -1;
                }

                // SourcePath and Mode are written before the open attempt, so a -1 return further
                // down leaves them set; the next call writes them again.
                context.SourcePath = fullPath;
                context.Mode = ConversionMode.ImageFile;

                // The native calls receive pathBuffer.Data, built from the full path with
                // TextBuffer.LegacyCodePage, rather than the .NET string.
                TextBuffer pathBuffer = new TextBuffer(fullPath, TextBuffer.LegacyCodePage);
                context.SourceDisk = Module.CreateImage();
                Module.InitializeImage(context.SourceDisk);
                // A zero status keeps Mode as ImageFile and leaves the open image in
                // context.SourceDisk for later pages. A nonzero status leads to one of three
                // outcomes: the file is reopened as a chain, the mode changes and the image is
                // released, or the method returns -1.
                int status = Module.OpenImage(context.SourceDisk, pathBuffer.Data, 1);
                if (status != 0)
                {

                    // When the file is not an image it is still accepted. Mode becomes
                    // UnsupportedImage if the image's ErrorCode equals Module.UnreadableKind and
                    // RawFile otherwise, and no open image is kept.
                    if (status == Module.StatusNotImage)
                    {
                        if (context.SourceDisk.ErrorCode == Module.UnreadableKind)
                        {
                            context.Mode = ConversionMode.UnsupportedImage;
                        }
                        else
                        {
                            context.Mode = ConversionMode.RawFile;
                        }
                        Module.Release(context.SourceDisk);
                        context.SourceDisk = null;
                    }
                    else if (status == Module.StatusCannotOpen)
                    {
                        System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage3"));
                        Module.Release(context.SourceDisk);
                        context.SourceDisk = null;
                        return -1;
                    }
                    else
                    {
                        // Any other status tries to read the file as a chain of disks. If that
                        // works, the user picks one disk and it is opened with its parents. If it
                        // fails, the file is accepted as RawFile.
                        List<DiskChainLoader.DiskEntry> disks = new List<DiskChainLoader.DiskEntry>();
                        if (DiskChainLoader.TryLoadDisks(pathBuffer.Data, disks))
                        {
                            // An empty chain returns -1 without a message.
                            if (disks.Count == 0)
                            {
                                Module.Release(context.SourceDisk);
                                context.SourceDisk = null;
                                return -1;
                            }

                            using (DiskTreeDialog dialog = new DiskTreeDialog(disks))
                            {
                                // Any result other than OK, including closing the dialog, releases
                                // the image and keeps the page.
                                if (dialog.ShowDialog(this) != DialogResult.OK)
                                {
                                    Module.Release(context.SourceDisk);
                                    context.SourceDisk = null;
                                    return -1;
                                }

                                // Walks parentIndex links from the selected entry until
                                // uint.MaxValue marks the root, collecting media nearest parent
                                // first. For example, selected.parentIndex 2, disks[2].parentIndex
                                // 0 and disks[0].parentIndex uint.MaxValue give the media of
                                // disks[2] then disks[0], with a count of 2.
                                List<NativeString> parents = new List<NativeString>();
                                DiskChainLoader.DiskEntry selected = disks[(int)dialog.SelectedDisk];
                                uint parentIndex = selected.parentIndex;
                                while (parentIndex != uint.MaxValue)
                                {
                                    DiskChainLoader.DiskEntry parent = disks[(int)parentIndex];
                                    NativeString parentMedium = BufferPointer.ToSlice(ref parent.medium);
                                    parents.Add(parentMedium);
                                    parentIndex = parent.parentIndex;
                                }
                                ElementSpan parentSpan = new ElementSpan(parents.ToArray(), 0);

                                NativeString selectedMedium = BufferPointer.ToSlice(ref selected.medium);
                                // Opens the selected medium together with the parent count and
                                // span; on success Mode stays ImageFile from above, and the
                                // chained image remains in context.SourceDisk.
                                status = Module.OpenImageChain(context.SourceDisk, selectedMedium, 1, (uint)parents.Count, parentSpan);
                                if (status != 0)
                                {
                                    System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsbippMessage1"));
                                    Module.Release(context.SourceDisk);
                                    context.SourceDisk = null;
                                    return -1;
                                }
                            }
                        }
                        else
                        {
                            context.Mode = ConversionMode.RawFile;
                            Module.Release(context.SourceDisk);
                            context.SourceDisk = null;
                        }
                    }
                }

                // Trim is refused unless the file opened as an image, directly or as a chain, and
                // Module.CanTrim reports nonzero. With the box checked, RawFile and
                // UnsupportedImage sources therefore always stop here.
                if (trimCheckBox.Checked)
                {
                    if (context.Mode != ConversionMode.ImageFile || context.SourceDisk == null || Module.CanTrim(context.SourceDisk) == 0)
                    {
                        System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage6"));
                        Module.Release(context.SourceDisk);
                        context.SourceDisk = null;
                        return -1;
                    }

                    // CreateTrimSegment reports through its ref arguments; a null segment is the
                    // only failure this code checks.
                    Segment trimSegment = Module.CreateTrimSegment(context.SourceDisk, ref status, ref count);
                    if (trimSegment == null)
                    {
                        System.Windows.Forms.MessageBox.Show(ResourceText.GetText("SdtppMessage1"));
                        Module.Release(context.SourceDisk);
                        context.SourceDisk = null;
                        return -1;
                    }

                    // Only a Yes answer continues; any other answer releases both the segment and
                    // the image and keeps the page.
                    if (System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage7"),
                      null, System.Windows.Forms.MessageBoxButtons.YesNo,
                      System.Windows.Forms.MessageBoxIcon.Question)
                      != System.Windows.Forms.DialogResult.Yes)
                    {
                        Module.Release(trimSegment);
                        Module.Release(context.SourceDisk);
                        context.SourceDisk = null;
                        return -1;
                    }

                    // The segment is stored in the context only after the user confirms.
                    context.TrimSegment = trimSegment;
                    context.Trim = true;
                }
                else
                {
                    context.Trim = false;
                }
            }
            else if (deviceRadioButton.Checked)
            {
                // The device name is not resolved or trimmed; SourcePath receives the text exactly
                // as typed.
                string deviceName = deviceTextBox.Text;
                if (deviceName == null || deviceName.Trim().Length == 0)
                {
                    System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage4"));
                    return -1;
                }

                context.SourcePath = deviceName;

                TextBuffer deviceBuffer = new TextBuffer(deviceName, TextBuffer.LegacyCodePage);
                // Mode is set to Device before the open, so a failed open returns -1 with Mode
                // already Device.
                context.Mode = ConversionMode.Device;
                context.SourceDisk = Module.CreateImage();
                Module.InitializeImage(context.SourceDisk);
                // OpenDevice receives both context.Device and the typed name. OnSetActive disables
                // this option whenever context.Device is null.
                int deviceStatus = Module.OpenDevice(context.SourceDisk, context.Device, deviceBuffer.Data, 1);
                if (deviceStatus != 0)
                {
                    System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage5"));
                    Module.Release(context.SourceDisk);
                    context.SourceDisk = null;
                    return -1;
                }
            }
            else
            {
                // A new image needs no source, so nothing is opened and SourceDisk is left as it
                // was.
                context.Mode = ConversionMode.NewImage;
            }

            // Only a fully validated source reaches this call; host.GetNextPage picks the
            // following page from this page's index.
            result = host.GetNextPage(pageIndex);
            return result;
        }

        //----------------------------------------------------------

        public override int OnWizardBack()
        {
            // Back asks the host for the page before pageIndex, with no validation of the current
            // input.
            return host.GetPreviousPage(pageIndex);
        }

        //----------------------------------------------------------
        // Event Handler

        // Is called when the File button is clicked
        private void BrowseButton_Click(object sender, System.EventArgs e)
        {
            // The chosen file replaces the text box contents only on OK; cancelling leaves the
            // typed path as it is.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = ResourceText.GetText("IsppFileFilter");
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                fileNameTextBox.Text = ofd.FileName;
            }
            ofd.Dispose();
        }

        //--------

        // Is called when the Command button is clicked
        private void CommandButton_Click(object sender, System.EventArgs e)
        {
            // Validates and resolves the path the same way as the file branch of OnWizardNext, but
            // opens it on a local handle, so the wizard context is never changed here.
            string fileName = fileNameTextBox.Text;
            if (fileName == null || fileName.Trim().Length == 0)
            {
                System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage1"));
                return;
            }

            string fullPath = null;
            try
            {
                fullPath = Path.GetFullPath(fileName.Trim());
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage2"));
                return;
            }

            TextBuffer pathBuffer = new TextBuffer(fullPath, TextBuffer.LegacyCodePage);
            FaultInfo image = Module.CreateImage();
            Module.InitializeImage(image);
            // Opened with 0 where OnWizardNext passes 1; any nonzero status shows one message and
            // releases the handle.
            int status = Module.OpenImage(image, pathBuffer.Data, 0);
            if (status != 0)
            {
                System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsbippMessage1"));
                Module.Release(image);
                return;
            }

            // A zero status can still come with a nonzero ErrorCode; the image is then closed as
            // well as released before returning.
            if (image.ErrorCode != 0)
            {
                System.Windows.Forms.MessageBox.Show(ResourceText.GetText("IsppMessage8"));
                Module.CloseImage(image);
                Module.Release(image);
                return;
            }

            // The dialog gets the open image and the encoded path. After it closes, this method
            // closes and releases the handle unless the dialog returned Abort.
            using (DiskToolDialog dialog = new DiskToolDialog(image, pathBuffer.Data))
            {
                if (dialog.ShowDialog(this) == DialogResult.Abort)
                {
                    return;
                }
            }
            Module.CloseImage(image);
            Module.Release(image);
        }

        //--------

        // Is called when a radio button is clicked
        private void SourceRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            // Keys on which button raised the event, not on its Checked value. The file source
            // enables its name, browse, trim and command controls. The device source enables only
            // its label and text box. The new-image source disables both groups.
            if (object.ReferenceEquals(sender, fileRadioButton))
            {
                this.fileNameLabel.Enabled = true;
                this.fileNameTextBox.Enabled = true;
                this.browseButton.Enabled = true;
                this.trimCheckBox.Enabled = true;
                this.commandButton.Enabled = true;

                this.deviceLabel.Enabled = false;
                this.deviceTextBox.Enabled = false;
            }
            else if (object.ReferenceEquals(sender, deviceRadioButton))
            {
                this.fileNameLabel.Enabled = false;
                this.fileNameTextBox.Enabled = false;
                this.browseButton.Enabled = false;
                this.trimCheckBox.Enabled = false;
                this.commandButton.Enabled = false;

                this.deviceLabel.Enabled = true;
                this.deviceTextBox.Enabled = true;
            }
            else if (object.ReferenceEquals(sender, newImageRadioButton))
            {
                this.fileNameLabel.Enabled = false;
                this.fileNameTextBox.Enabled = false;
                this.browseButton.Enabled = false;
                this.trimCheckBox.Enabled = false;
                this.commandButton.Enabled = false;

                this.deviceLabel.Enabled = false;
                this.deviceTextBox.Enabled = false;
            }
        }

        /// <summary>
        /// Converts layout units to pixels at 12 pixels per unit, so 40 units become 480 pixels.
        /// </summary>
        private static int ToPixels(int units)
        {
            return units * 12;
        }
    }

}

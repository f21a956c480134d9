/*
 * Confirms the guessed heads and sectors-per-track for the open source disk and, when the module
 * says the image needs one, gets the path of a base image. OnSetActive guesses the geometry from
 * the DecodeState in SourceDisk.Context. It enables the file name row only when NeedsBaseImage
 * returns nonzero. OnWizardNext applies the geometry first, then checks, resolves and opens the
 * base image path. A Browse button fills the path box from a file dialog.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Storage;
using Ui.Panels;

namespace App.About
{
    class ImagePathPage : CaptionPanel
    {
        private IWizardHost host ;
        private ConversionContext context ;
        private int pageIndex ;
        private PageFlags flags ;

        private TextBox headsBox ;
        private TextBox sectorsBox ;
        private Label fileNameLabel ;
        private TextBox fileNameBox ;
        private Button browseButton ;

        /// <summary>
        /// Page-local copies; each activation replaces them with a fresh guess and an empty file
        /// name.
        /// </summary>
        private UInt32 heads ;
        private UInt32 sectors ;
        private String fileName ;

        public ImagePathPage( IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags )
        {
            host = wizardHost ;
            context = conversionContext ;
            pageIndex = index ;
            flags = pageFlags ;

            bool success = false;
            try
            {

            this.Caption = ResourceText.GetText( "IsbgippHeaderTitle" );
            this.SubCaption = ResourceText.GetText( "IsbgippHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( GridToPixels(0), GridToPixels(0) );
            this.Size = new Size( GridToPixels(40), GridToPixels(15) );
            this.TabIndex = 0;

            Label headsLabel = ControlFactory.CreateLabel( 1, 3, 7, 2, "IsbippHeadNumLabel", 0 );
            headsBox = ControlFactory.CreatePanelControl( 8, 3, 8, 2, 1 );
            Label sectorsLabel = ControlFactory.CreateLabel( 20, 3, 7, 2, "IsbippSectorLabel", 2 );
            sectorsBox = ControlFactory.CreatePanelControl( 27, 3, 8, 2, 3 );

            // The label, box and Browse button form one row that is enabled or disabled together.
            fileNameLabel = ControlFactory.CreateLabel( 1, 6, 12, 2, "IsbgippFileNameLabel", 2 );
            fileNameBox = ControlFactory.CreateGridControl( 1, 8, 31, 2, 3 );
            browseButton = ControlFactory.CreateButton( 32, 8, 5, 2, "IsppFileNameButton", 4 );
            browseButton.Click += new EventHandler( OnBrowseClick );

            Panel panel = new Panel() ;
            panel.Location = new Point( 0, 64 );
            panel.Size = new Size( GridToPixels(40), GridToPixels(15) );
            panel.Controls.Add( headsLabel );
            panel.Controls.Add( headsBox );
            panel.Controls.Add( sectorsLabel );
            panel.Controls.Add( sectorsBox );
            panel.Controls.Add( fileNameLabel );
            panel.Controls.Add( fileNameBox );
            panel.Controls.Add( browseButton );
            this.Controls.Add( panel );

            success = true;
            }
            finally
            {
              if (! success)
                Dispose(true);
            }
        }

        public override bool OnSetActive()
        {
            flags.BackEnabled = true ;
            flags.NextEnabled = true ;
            flags.FinishEnabled = true ;

            // Needs SourceDisk opened earlier with a DecodeState context; the cast throws
            // otherwise.
            DecodeState state = (DecodeState)context.SourceDisk.Context ;

            DiskInfo guessed = default(DiskInfo);
            // Only Heads and SectorsPerTrack of the guess are used.
            Module.GuessGeometry( state, ref guessed );
            this.heads = guessed.Heads;
            this.sectors = guessed.SectorsPerTrack;

            // The path is cleared on every visit, so a base image chosen earlier must be picked
            // again.
            this.fileName = "";
            // The file row is enabled only when the module reports that this image needs a base
            // image.
            if ( Module.NeedsBaseImage( state ) != 0 )
            {
              fileNameLabel.Enabled = true;
              fileNameBox.Enabled = true;
              browseButton.Enabled = true;
            }
            else
            {
              fileNameLabel.Enabled = false;
              fileNameBox.Enabled = false;
              browseButton.Enabled = false;
            }

            headsBox.Text = this.heads.ToString() ;
            sectorsBox.Text = this.sectors.ToString() ;
            fileNameBox.Text = this.fileName ;

            headsBox.Focus() ;

            return true ;
        }
        public override int OnWizardNext()
        {
            try
            {
                // A failed parse focuses and selects the box and returns -1 instead of a page
                // index.
                this.heads = UInt32.Parse( headsBox.Text ) ;
            }
            catch (Exception)
            {
                headsBox.Focus();
                headsBox.SelectAll() ;
                return -1 ;
            }
            try
            {
                this.sectors = UInt32.Parse( sectorsBox.Text ) ;
            }
            catch (Exception)
            {
                sectorsBox.Focus();
                sectorsBox.SelectAll() ;
                return -1 ;
            }
            this.fileName = fileNameBox.Text;

            DecodeState state = (DecodeState)context.SourceDisk.Context ;
            // The geometry is applied before the base image is checked, so a later failure here
            // still leaves the new geometry set, and a retry sets it again.
            Module.SetGeometry( state, this.heads, this.sectors );
            if ( Module.NeedsBaseImage( state ) != 0 )
            {
              string text = fileNameBox.Text ;
              // Empty or whitespace-only text is rejected with the same message as a failed open.
              if ( text == null || (text.Trim().Length == 0) )
              {
                MessageBox.Show( ResourceText.GetText("IsppMessage1") );
                return -1;
              }
              string fullPath = null;
              try
              {
                 // Trimmed, then resolved against the current directory; any exception, such as
                 // from invalid path characters, shows the second message and returns -1.
                 fullPath = Path.GetFullPath(text.Trim());
              }
              catch
              {
                 MessageBox.Show( ResourceText.GetText("IsppMessage2") );
                 return -1;
              }
              // The resolved path is encoded with the legacy code page for the module.
              TextBuffer pathBuffer = new TextBuffer( fullPath, TextBuffer.LegacyCodePage );
              // A nonzero result shows the first message and returns -1 instead of a page index.
              int ret = Module.OpenBaseImage( state, pathBuffer.Data );
              if ( ret != 0 )
              {
                MessageBox.Show( ResourceText.GetText("IsppMessage1") );
                return -1 ;
              }
            }

            return host.GetNextPage( pageIndex );
        }
        public override int OnWizardBack()
        {
            return host.GetPreviousPage( pageIndex );
        }

        /// <summary>
        /// Layout uses a 12-pixel grid: 40 by 15 cells gives a 480 by 180 pixel page.
        /// </summary>
        private static int GridToPixels( int n )
        {
            return ( n*12 );
        }

        private void OnBrowseClick( object sender, EventArgs e )
        {
           OpenFileDialog ofd = new OpenFileDialog();
           ofd.Filter = ResourceText.GetText( "IsppFileFilter" );
           // A cancelled dialog leaves the box unchanged.
           if ( ofd.ShowDialog() == DialogResult.OK )
           {
              fileNameBox.Text = ofd.FileName;
           }
           // Disposed after use, since a new dialog is created on each click.
           ofd.Dispose();
        }
    }
}

/*
 * Shows the geometry the storage module reports for the open source disk and lets the user edit it
 * before it is written back. OnSetActive reads into the geometry field through ReadDiskInfo and
 * fills in zero heads or sectors with defaults. OnWizardNext parses the four boxes in order and
 * stops at the first bad one. It then passes the whole struct to WriteDiskInfo on the DecodeState
 * held in SourceDisk.Context.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Storage;
using Ui.Panels;

namespace App.About
{
    class GeometryReviewPage : CaptionPanel
    {
        private IWizardHost host ;
        private ConversionContext context ;
        private int pageIndex ;
        private PageFlags flags ;

        private TextBox sectorCountBox ;
        private TextBox headsBox ;
        private TextBox sectorsBox ;
        private TextBox bytesPerSectorBox ;
        private Label messageLabel ;

        /// <summary>
        /// Passed by reference both to ReadDiskInfo and to WriteDiskInfo, so it carries its current
        /// field values into each call.
        /// </summary>
        private DiskInfo geometry ;

        public GeometryReviewPage( IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags )
        {
            host = wizardHost ;
            context = conversionContext ;
            pageIndex = index ;
            flags = pageFlags ;

            bool success = false;
            try
            {

            this.Caption = ResourceText.GetText( "IsrdippHeaderTitle" );
            this.SubCaption = ResourceText.GetText( "IsrdippHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( GridToPixels(0), GridToPixels(0) );
            this.Size = new Size( GridToPixels(40), GridToPixels(15) );
            this.TabIndex = 0;

            Label sectorCountLabel = ControlFactory.CreateLabel( 1, 2, 7, 2, "IsbippSectorNumLabel", 0 );
            sectorCountBox = ControlFactory.CreatePanelControl( 8, 2, 8, 2, 1 );
            Label headsLabel = ControlFactory.CreateLabel( 20, 2, 7, 2, "IsbippHeadNumLabel", 2 );
            headsBox = ControlFactory.CreatePanelControl( 27, 2, 8, 2, 3 );

            Label sectorsLabel = ControlFactory.CreateLabel( 1, 5, 7, 2, "IsbippSectorLabel", 4 );
            sectorsBox = ControlFactory.CreatePanelControl( 8, 5, 8, 2, 5 );
            Label bytesPerSectorLabel = ControlFactory.CreateLabel( 20, 5, 7, 2, "IsbippBytesPerSectorLabel", 6 );
            bytesPerSectorBox = ControlFactory.CreatePanelControl( 27, 5, 8, 2, 7 );

            // A fixed resource text shown in red; no code changes it after construction.
            messageLabel = ControlFactory.CreateLabel( 1, 8, 37, 3, "IsrdippMessageLabel", 8 );
            messageLabel.ForeColor = Color.Red;

            Panel panel = new Panel() ;
            panel.Location = new Point( 0, 64 );
            panel.Size = new Size( GridToPixels(40), GridToPixels(15) );
            panel.Controls.Add( sectorCountLabel );
            panel.Controls.Add( sectorCountBox );
            panel.Controls.Add( headsLabel );
            panel.Controls.Add( headsBox );
            panel.Controls.Add( sectorsLabel );
            panel.Controls.Add( sectorsBox );
            panel.Controls.Add( bytesPerSectorLabel );
            panel.Controls.Add( bytesPerSectorBox );

            panel.Controls.Add( messageLabel );
            this.Controls.Add( panel );

            // Starting values the struct holds before ReadDiskInfo first receives it.
            geometry.SectorCount = 1 ;
            geometry.Heads = 16 ;
            geometry.SectorsPerTrack = 63 ;
            geometry.SectorSize = 512 ;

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
            // Reads from SourceDisk itself, while the write in OnWizardNext goes to
            // SourceDisk.Context cast to DecodeState.
            Module.ReadDiskInfo( context.SourceDisk, ref geometry );

            // A reported 0 is shown as 16 heads or 63 sectors per track; SectorCount and
            // SectorSize are shown as reported, even when 0.
            if ( geometry.Heads == 0 ) geometry.Heads = 16;
            if ( geometry.SectorsPerTrack == 0 ) geometry.SectorsPerTrack = 63;

            sectorCountBox.Text = geometry.SectorCount.ToString() ;
            headsBox.Text = geometry.Heads.ToString() ;
            sectorsBox.Text = geometry.SectorsPerTrack.ToString() ;
            bytesPerSectorBox.Text = geometry.SectorSize.ToString() ;

            flags.BackEnabled = true ;
            flags.NextEnabled = true ;
            flags.FinishEnabled = true ;

            sectorCountBox.Focus() ;

            return true ;
        }
        public override int OnWizardNext()
        {
            // Any parse failure focuses and selects that box and returns -1 instead of a page
            // index; boxes parsed before it have already updated the field.
            try
            {
                geometry.SectorCount = UInt32.Parse( sectorCountBox.Text ) ;
            }
            catch (Exception)
            {
                sectorCountBox.Focus();
                sectorCountBox.SelectAll() ;
                return -1 ;
            }
            try
            {
                geometry.Heads = UInt32.Parse( headsBox.Text ) ;
            }
            catch (Exception)
            {
                headsBox.Focus();
                headsBox.SelectAll() ;
                return -1 ;
            }
            try
            {
                geometry.SectorsPerTrack = UInt32.Parse( sectorsBox.Text ) ;
            }
            catch (Exception)
            {
                sectorsBox.Focus();
                sectorsBox.SelectAll() ;
                return -1 ;
            }
            try
            {
                geometry.SectorSize = UInt32.Parse( bytesPerSectorBox.Text ) ;
            }
            catch (Exception)
            {
                bytesPerSectorBox.Focus();
                bytesPerSectorBox.SelectAll() ;
                return -1 ;
            }

            DecodeState state = (DecodeState)context.SourceDisk.Context ;
            // Reached only when all four values parsed, so the module gets a complete geometry.
            Module.WriteDiskInfo( state, ref geometry );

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
    }
}

/*
 * Asks for a disk size in megabytes and creates a blank source image of that size with 512-byte
 * sectors. OnSetActive only enables the buttons and focuses the box. OnWizardNext checks the
 * number so the sector count fits in 32 bits, then creates, initializes and blanks a new
 * SourceDisk.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Storage;
using Ui.Panels;

namespace App.About
{
    class SizePage : CaptionPanel
    {
        private IWizardHost host ;
        private ConversionContext context ;
        private int pageIndex ;
        private PageFlags flags ;

        private TextBox sizeBox ;

        /// <summary>
        /// Size in megabytes; it is converted to 512-byte sectors at 2048 per megabyte.
        /// </summary>
        private UInt32 sizeMegabytes ;

        public SizePage( IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags )
        {
            host = wizardHost ;
            context = conversionContext ;
            pageIndex = index ;
            flags = pageFlags ;

            bool success = false;
            try
            {

            this.Caption = ResourceText.GetText( "IsnippHeaderTitle" );
            this.SubCaption = ResourceText.GetText( "IsnippHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( GridToPixels(0), GridToPixels(0) );
            this.Size = new Size( GridToPixels(40), GridToPixels(15) );
            this.TabIndex = 0;

            Label sizeLabel = ControlFactory.CreateLabel( 1, 2, 7, 2, "IsnippSizeLabel", 0 );
            sizeBox = ControlFactory.CreatePanelControl( 8, 2, 8, 2, 1 );
            Label megabytesLabel = ControlFactory.CreateLabel( 17, 2, 4, 2, "IsnippMbLabel", 2 );

            Panel panel = new Panel() ;
            panel.Location = new Point( 0, 64 );
            panel.Size = new Size( GridToPixels(40), GridToPixels(15) );
            panel.Controls.Add( sizeLabel );
            panel.Controls.Add( sizeBox );
            panel.Controls.Add( megabytesLabel );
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

            // The box is not refilled, so it keeps whatever text it last had.
            sizeBox.Focus() ;

            return true ;
        }
        public override int OnWizardNext()
        {
            try
            {
                sizeMegabytes = UInt32.Parse( sizeBox.Text ) ;
                // Keeps MB × 2048 within 32 bits: the largest value accepted is 2097151, giving
                // 4294963200 sectors, and 2097152 is refused.
                if ( sizeMegabytes > UInt32.MaxValue / 2048 ) throw new OverflowException() ;
            }
            catch (Exception)
            {
                // A parse error, an out-of-range number or the size check all focus and select the
                // box and return -1 instead of a page index.
                sizeBox.Focus();
                sizeBox.SelectAll() ;
                return -1 ;
            }

            // A new image replaces any SourceDisk left by an earlier visit.
            context.SourceDisk = Module.CreateImage();
            Module.InitializeImage( context.SourceDisk );
            DiskInfo sect = default(DiskInfo);
            // 1 MB is 1024 KB, and each KB is two 512-byte sectors; for example 100 MB gives
            // 204800 sectors.
            sect.SectorCount = (sizeMegabytes*1024*2);
            // Heads and sectors-per-track are passed as 0.
            sect.Heads = 0;
            sect.SectorsPerTrack = 0;
            sect.SectorSize = 512;
            // The struct goes by reference, so the module may change its fields.
            Module.CreateBlankImage( context.SourceDisk, ref sect );

            return host.GetNextPage( pageIndex );
        }
        public override int OnWizardBack()
        {
            return host.GetPreviousPage( pageIndex );
        }

        private static int GridToPixels( int n )
        {
            return ( n*12 );
        }
    }
}

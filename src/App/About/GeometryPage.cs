/*
 * Collects a byte offset and a full disk geometry for a raw source image, then opens SourcePath as
 * a raw image with them. The five values live in page fields, so OnSetActive redisplays whatever
 * was last parsed, starting from the constructor's defaults. OnWizardNext parses the boxes in
 * order and stops at the first bad one. Only after all five parse does it create SourceDisk and
 * open the file. A TextChanged handler strips non-digits from the offset box as the user types.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
    class GeometryPage : CaptionPanel
    {
        private IWizardHost host ;
        private ConversionContext context ;
        private int pageIndex ;
        private PageFlags flags ;

        private TextBox offsetBox ;
        private TextBox sectorCountBox ;
        private TextBox headsBox ;
        private TextBox sectorsBox ;
        private TextBox bytesPerSectorBox ;

        /// <summary>
        /// Offset passed to OpenRawImage; it starts at 0 and keeps the last value that parsed.
        /// </summary>
        private UInt32 offset ;
        /// <summary>
        /// Geometry passed by reference to OpenRawImage; its fields are updated one by one as each
        /// box parses.
        /// </summary>
        private DiskInfo geometry ;

        public GeometryPage( IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags )
        {
            host = wizardHost ;
            context = conversionContext ;
            pageIndex = index ;
            flags = pageFlags ;

            bool success = false;
            try
            {

            this.Caption = ResourceText.GetText( "IsbippHeaderTitle" );
            this.SubCaption = ResourceText.GetText( "IsbippHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( GridToPixels(0), GridToPixels(0) );
            this.Size = new Size( GridToPixels(40), GridToPixels(15) );
            this.TabIndex = 0;

            Label offsetLabel = ControlFactory.CreateLabel( 1, 2, 11, 2, "IsbippOffsetLabel", 0 );
            offsetBox = ControlFactory.CreatePanelControl( 12, 2, 8, 2, 1 );
            // Filtered as typed, so the offset box only ever holds digits; the other boxes are
            // checked only on Next.
            offsetBox.TextChanged += new EventHandler( OnOffsetTextChanged );

            Label sectorCountLabel = ControlFactory.CreateLabel( 1, 5, 7, 2, "IsbippSectorNumLabel", 2 );
            sectorCountBox = ControlFactory.CreatePanelControl( 8, 5, 8, 2, 3 );
            Label headsLabel = ControlFactory.CreateLabel( 20, 5, 7, 2, "IsbippHeadNumLabel", 4 );
            headsBox = ControlFactory.CreatePanelControl( 27, 5, 8, 2, 5 );

            Label sectorsLabel = ControlFactory.CreateLabel( 1, 8, 7, 2, "IsbippSectorLabel", 6 );
            sectorsBox = ControlFactory.CreatePanelControl( 8, 8, 8, 2, 7 );
            Label bytesPerSectorLabel = ControlFactory.CreateLabel( 20, 8, 7, 2, "IsbippBytesPerSectorLabel", 8 );
            bytesPerSectorBox = ControlFactory.CreatePanelControl( 27, 8, 8, 2, 9 );

            Panel panel = new Panel() ;
            panel.Location = new Point( 0, 64 );
            panel.Size = new Size( GridToPixels(40), GridToPixels(15) );
            panel.Controls.Add( offsetLabel );
            panel.Controls.Add( offsetBox );
            panel.Controls.Add( sectorCountLabel );
            panel.Controls.Add( sectorCountBox );
            panel.Controls.Add( headsLabel );
            panel.Controls.Add( headsBox );
            panel.Controls.Add( sectorsLabel );
            panel.Controls.Add( sectorsBox );
            panel.Controls.Add( bytesPerSectorLabel );
            panel.Controls.Add( bytesPerSectorBox );
            this.Controls.Add( panel );

            // Starting values shown on the first visit: offset 0, 1 sector, 16 heads, 63 sectors
            // per track and 512-byte sectors.
            offset = 0 ;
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
            // Shows stored state, not the text last typed, so an unparsed edit is replaced by the
            // last good value.
            offsetBox.Text = offset.ToString() ;
            sectorCountBox.Text = geometry.SectorCount.ToString() ;
            headsBox.Text = geometry.Heads.ToString() ;
            sectorsBox.Text = geometry.SectorsPerTrack.ToString() ;
            bytesPerSectorBox.Text = geometry.SectorSize.ToString() ;

            flags.BackEnabled = true ;
            flags.NextEnabled = true ;
            flags.FinishEnabled = true ;

            offsetBox.Focus() ;

            return true ;
        }
        public override int OnWizardNext()
        {
            // Parses in screen order; if, say, heads fails, offset and SectorCount have already
            // been stored and will show on the next visit.
            try
            {
                offset = UInt32.Parse( offsetBox.Text ) ;
            }
            catch (Exception)
            {
                offsetBox.Focus();
                offsetBox.SelectAll() ;
                return -1 ;
            }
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

            // A new image object is created on every successful parse, replacing whatever
            // SourceDisk held before.
            context.SourceDisk = Module.CreateImage();
            Module.InitializeImage( context.SourceDisk );
            // The path is encoded with the legacy code page so the module gets a byte string.
            TextBuffer pathBuffer = new TextBuffer( context.SourcePath, TextBuffer.LegacyCodePage );
            // Geometry goes by reference, so the module may change the fields this page shows on a
            // later visit.
            int ret = Module.OpenRawImage( context.SourceDisk, pathBuffer.Data, 1, offset, ref geometry );
            if ( ret != 0 )
            {
                // On a nonzero result the image is released and SourceDisk set to null, so later
                // pages never see a half-opened disk.
                Module.Release(context.SourceDisk);
                context.SourceDisk = null ;
                MessageBox.Show( ResourceText.GetText("IsbippMessage1" ) );
                return -1 ;
            }
            return host.GetNextPage( pageIndex );
        }
        public override int OnWizardBack()
        {
            return host.GetPreviousPage( pageIndex );
        }

        private void OnOffsetTextChanged( object sender, EventArgs e )
        {
            // Removes every run of non-digit characters; for example "12a3" becomes "123".
            String text = offsetBox.Text ;
            Regex nonDigits = new Regex( "[^0-9]+" );
            String digits = nonDigits.Replace( text, "" );
            if ( text != digits )
            {
                // Moves the caret back by the number of removed characters and clamps it at 0:
                // with "12a3" and the caret at 3 after typing 'a', it ends at 2.
                int caret = offsetBox.SelectionStart - ( text.Length - digits.Length ) ;
                // Setting Text raises TextChanged again, but the new text is all digits, so that
                // second call changes nothing and the handler does not loop.
                offsetBox.Text = digits ;
                offsetBox.SelectionStart = Math.Max( 0, caret ) ;
            }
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

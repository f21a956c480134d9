/*
 * Shows the heads and sectors-per-track that the storage module guesses for an already opened
 * source disk, and lets the user correct them. OnSetActive reads the guess from the DecodeState
 * held in SourceDisk.Context, and OnWizardNext parses the two boxes and hands them back through
 * SetGeometry. Both methods need an earlier page to have opened SourceDisk with a DecodeState
 * context.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Storage;
using Ui.Panels;

namespace App.About
{
    class ExistingGeometryPage : CaptionPanel
    {
        private IWizardHost host ;
        private ConversionContext context ;
        private int pageIndex ;
        private PageFlags flags ;

        private TextBox headsBox ;
        private TextBox sectorsBox ;

        /// <summary>
        /// Last values shown or parsed; OnSetActive overwrites them with a fresh guess on each
        /// visit.
        /// </summary>
        private UInt32 heads ;
        private UInt32 sectors ;

        public ExistingGeometryPage( IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags )
        {
            host = wizardHost ;
            context = conversionContext ;
            pageIndex = index ;
            flags = pageFlags ;

            bool success = false;
            try
            {

            this.Caption = ResourceText.GetText( "IshsippHeaderTitle" );
            this.SubCaption = ResourceText.GetText( "IshsippHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( GridToPixels(0), GridToPixels(0) );
            this.Size = new Size( GridToPixels(40), GridToPixels(15) );
            this.TabIndex = 0;

            Label headsLabel = ControlFactory.CreateLabel( 1, 5, 7, 2, "IsbippHeadNumLabel", 0 );
            headsBox = ControlFactory.CreatePanelControl( 8, 5, 8, 2, 1 );
            Label sectorsLabel = ControlFactory.CreateLabel( 20, 5, 7, 2, "IsbippSectorLabel", 2 );
            sectorsBox = ControlFactory.CreatePanelControl( 27, 5, 8, 2, 3 );

            Panel panel = new Panel() ;
            panel.Location = new Point( 0, 64 );
            panel.Size = new Size( GridToPixels(40), GridToPixels(15) );
            panel.Controls.Add( headsLabel );
            panel.Controls.Add( headsBox );
            panel.Controls.Add( sectorsLabel );
            panel.Controls.Add( sectorsBox );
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
            // Throws InvalidCastException if the context is not a DecodeState, and fails if
            // SourceDisk is null.
            DecodeState state = (DecodeState)context.SourceDisk.Context ;

            DiskInfo guessed = default(DiskInfo) ;
            // The guess starts from an all-default DiskInfo; only its Heads and SectorsPerTrack
            // are used here.
            Module.GuessGeometry( state, ref guessed );
            heads = guessed.Heads ;
            sectors = guessed.SectorsPerTrack ;

            // User edits from an earlier visit are lost, because the boxes always show the new
            // guess.
            headsBox.Text = heads.ToString() ;
            sectorsBox.Text = sectors.ToString() ;

            flags.BackEnabled = true ;
            flags.NextEnabled = true ;
            flags.FinishEnabled = true ;

            headsBox.Focus() ;

            return true ;
        }
        public override int OnWizardNext()
        {
            try
            {
                // Any parse failure (empty text, letters, a negative number or more than
                // UInt32.MaxValue) focuses and selects the bad box and returns -1 instead of a
                // page index.
                heads = UInt32.Parse( headsBox.Text ) ;
            }
            catch (Exception)
            {
                headsBox.Focus();
                headsBox.SelectAll() ;
                return -1 ;
            }
            try
            {
                sectors = UInt32.Parse( sectorsBox.Text ) ;
            }
            catch (Exception)
            {
                sectorsBox.Focus();
                sectorsBox.SelectAll() ;
                return -1 ;
            }

            DecodeState state = (DecodeState)context.SourceDisk.Context ;
            // Runs only after both values parsed, so the module never gets a half-updated pair.
            Module.SetGeometry( state, heads, sectors );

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

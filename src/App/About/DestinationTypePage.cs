/*
 * Lets the user pick the output disk format and whether to build a trim segment from the source
 * disk, then records both in the shared ConversionContext. OnSetActive runs each time the page is
 * shown: it may swap SourceDisk for an image extracted from its load context, and it sets the
 * checkbox to match whether context.TrimSegment already exists. OnWizardNext validates the format
 * against the conversion mode. It then creates, keeps or frees TrimSegment to match the checkbox,
 * and stores TargetFormat. OnWizardBack always frees any TrimSegment, so going forward again
 * builds a fresh one.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Storage;
using Ui.Panels;

namespace App.About
{
    partial class DestinationTypePage : CaptionPanel
    {
        private IWizardHost host ;
        /// <summary>
        /// Wizard state shared with the other pages: this page reads Mode, may replace SourceDisk,
        /// creates and frees TrimSegment, and writes TargetFormat.
        /// </summary>
        private ConversionContext context ;
        private int pageIndex ;
        /// <summary>
        /// Button-state flags handed in by the host; each activation of this page enables Back,
        /// Next and Finish.
        /// </summary>
        private PageFlags flags ;

        private Label destTypeLabel ;
        /// <summary>
        /// The selected index is cast straight to DiskFormat, so the order of the items added below
        /// decides which format each entry means.
        /// </summary>
        private ComboBox destTypeBox ;
        /// <summary>
        /// Checked means a trim segment should exist when leaving forward; it is disabled in
        /// GhostExtract mode.
        /// </summary>
        private CheckBox fileSystemCheckBox ;

        public DestinationTypePage( IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags )
        {
            host = wizardHost ;
            context = conversionContext ;
            pageIndex = index ;
            flags = pageFlags ;

            // success becomes true only after every control is built; any exception before that
            // reaches the finally block with it still false.
            bool success = false;
            try
            {

            this.Caption = ResourceText.GetText( "SdtppHeaderTitle" );
            this.SubCaption = ResourceText.GetText( "SdtppHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( GridToPixels(0), GridToPixels(0) );
            this.Size = new Size( GridToPixels(40), GridToPixels(15) );
            this.TabIndex = 0;

            destTypeLabel = ControlFactory.CreateLabel( 1, 2, 13, 2, "SdtppDestTypeLabel", 0 );
            destTypeBox = ControlFactory.CreateComboBox( 1, 4, 23, 17, 1 );
            destTypeBox.Items.Add(ResourceText.GetText("SdtppVMwareVmdk"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppVirtualPCDynamic"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppVirtualPCFixed"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppParallelsExtensible"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppBochsGrowing"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppBochsSparse"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppQemuQcow"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppVirtualBoxDynamic"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppBeta"));
            destTypeBox.SelectedIndex = 0;

            fileSystemCheckBox = ControlFactory.CreateCheckBox( 1, 7, 37, 4, "SdtppFileSystemCheckBox", 2 );

            Panel panel = new Panel() ;
            panel.Location = new Point( 0, 64 );
            panel.Size = new Size( GridToPixels(40), GridToPixels(15) );
            panel.Controls.Add( destTypeLabel );
            panel.Controls.Add( destTypeBox );
            panel.Controls.Add( fileSystemCheckBox );
            this.Controls.Add( panel );

            success = true;
            }
            finally
            {
              // Disposes the partly built panel when construction threw, then lets the exception
              // continue to the caller.
              if (! success)
                Dispose(true);
            }
        }

        public override bool OnSetActive()
        {
            flags.BackEnabled = true ;
            flags.NextEnabled = true ;
            flags.FinishEnabled = true ;

            // Every activation resets the choice to the first entry, so a format picked on an
            // earlier visit is not kept on screen.
            destTypeBox.SelectedIndex = 0 ;

            // Only a source image whose type equals this exact value is replaced; for any other
            // type SourceDisk is left as it is.
            if (context.SourceDisk.ImageType == 0xFFFFFFFBu)
            {
               LoadContext loadContext;
               // The load context is read through SourceDisk, so it must be taken before
               // SourceDisk is released; it is released only after ExtractImage has used it.
               loadContext = (LoadContext)context.SourceDisk.Context ;
               Module.Release(context.SourceDisk);
               context.SourceDisk = Module.ExtractImage(loadContext);
               Module.Release(loadContext);
            }
            // In GhostExtract mode no trim segment can be requested, so the box is both disabled
            // and cleared.
            if (context.Mode == ConversionMode.GhostExtract)
            {
               fileSystemCheckBox.Enabled = false;
               fileSystemCheckBox.Checked = false;
            }
            else
            {
               fileSystemCheckBox.Enabled = true;
               // Outside GhostExtract the box reflects the current state: checked exactly when an
               // earlier visit left a TrimSegment in the context.
               if (context.TrimSegment == null)
               {
                  fileSystemCheckBox.Checked = false;
               }
               else
               {
                  fileSystemCheckBox.Checked = true;
               }
            }

            destTypeBox.Focus() ;

            return true ;
        }
        public override int OnWizardNext()
        {
            // In GhostExtract mode only four formats are accepted; any other choice puts focus
            // back on the list and returns -1 instead of a page index.
            if ( context.Mode == ConversionMode.GhostExtract )
            {
               DiskFormat dest;
               dest = (DiskFormat) destTypeBox.SelectedIndex;
               switch (dest)
               {
               case DiskFormat.Vmware:
               case DiskFormat.VirtualPc:
               case DiskFormat.VirtualServer:
               case DiskFormat.QemuQcow:
                  break;
               default:
                  destTypeBox.Focus();
                  return -1 ;
               }
            }

            // A segment is built only when none exists yet; if one is already stored and the box
            // stays checked, it is reused without being filled again.
            if ( fileSystemCheckBox.Checked && context.TrimSegment == null )
            {
                  Segment segment = Module.CreateSegment();
                  // A null result from CreateSegment shows the same message as a failed fill and
                  // leaves TrimSegment unset.
                  if ( segment == null )
                  {
                    MessageBox.Show( ResourceText.GetText("SdtppMessage1") );
                    return -1 ;
                  }
                  // The segment is cleared before FillSegment reads SourceDisk into it; a nonzero
                  // result from the fill counts as failure.
                  Module.ClearSegment( segment );
                  int ret = Module.FillSegment( segment, context.SourceDisk );
                  if ( ret != 0 )
                  {
                     MessageBox.Show( ResourceText.GetText("SdtppMessage1") );
                     // On a failed fill the new segment is released before returning, so nothing
                     // half-filled is stored in the context.
                     Module.Release( segment );
                     return -1 ;
                  }
                  // Counts the filled entries among the first segment.Offset ones, with
                  // uint.MaxValue marking an empty slot; for Offset 4 and positions 10, MaxValue,
                  // 20, 30 the count is 3.
                  UInt32 hits = 0;
                  for ( UInt32 i=0; i<segment.Offset; i++ )
                  {
                      if (segment.Entries[ (int) i ].Position != uint.MaxValue)
                         hits++;
                  }
                  // Zero hits and a nonzero count both let the wizard continue; they differ only
                  // in the message, and the count is formatted into the second one.
                  if ( hits == 0 )
                  {
                    MessageBox.Show( ResourceText.GetText("SdtppMessage2") );
                  }
                  else
                  {
                    MessageBox.Show( String.Format(ResourceText.GetText("SdtppMessage3"), hits) );
                  }
                  // The segment is stored even when it has zero hits.
                  context.TrimSegment = segment;
            }
            else if ( (!fileSystemCheckBox.Checked) && context.TrimSegment != null )
            {
                  // Unchecking with a segment present frees it in two calls and clears the
                  // reference, so later pages see no trim.
                  Module.ReleaseSegment( context.TrimSegment );
                  Module.Release( context.TrimSegment );
                  context.TrimSegment = null;
            }

            // Set after the segment handling, on every path that reaches the next page.
            context.TargetFormat = (DiskFormat) destTypeBox.SelectedIndex ;
            return host.GetNextPage( pageIndex );
        }
        public override int OnWizardBack()
        {
           // Leaving backward always discards the segment whatever the checkbox says.
           if (context.TrimSegment != null)
           {
              Module.ReleaseSegment(context.TrimSegment);
              Module.Release( context.TrimSegment );
              context.TrimSegment = null;
           }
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

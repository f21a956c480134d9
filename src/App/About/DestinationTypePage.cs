using System;
using System.Windows.Forms;
using System.Drawing;
using Storage;
using Ui.Panels;

namespace App.About
{
    partial class DestinationTypePage : CaptionPanel
    {
        private IWizardHost wizard ;
        private ConversionContext context ;
        private int headerNumber ;
        private PageFlags buttons ;

        private Label destTypeLabel ;
        private ComboBox destTypeBox ;
        private CheckBox inheritCheckBox ;

        public DestinationTypePage( IWizardHost pWizard, ConversionContext VProc, int header_num, PageFlags set_buttons )
        {
            wizard = pWizard ;
            context = VProc ;
            headerNumber = header_num ;
            buttons = set_buttons ;

            bool b = false;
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

            inheritCheckBox = ControlFactory.CreateCheckBox( 1, 7, 37, 4, "SdtppFileSystemCheckBox", 2 );

            Panel jPanel1 = new Panel() ;
            jPanel1.Location = new Point( 0, 64 );
            jPanel1.Size = new Size( GridToPixels(40), GridToPixels(15) );
            jPanel1.Controls.Add( destTypeLabel );
            jPanel1.Controls.Add( destTypeBox );
            jPanel1.Controls.Add( inheritCheckBox );
            this.Controls.Add( jPanel1 );

            b = true;
            }
            finally
            {
              if (! b)
                Dispose(true);
            }
        }

        public override bool OnSetActive()
        {
            buttons.BackEnabled = true ;
            buttons.NextEnabled = true ;
            buttons.FinishEnabled = true ;

            destTypeBox.SelectedIndex = 0 ;

            if (context.SourceDisk.ImageType == 0xFFFFFFFBu)
            {
               LoadContext adisk1;
               adisk1 = (LoadContext)context.SourceDisk.Context ;
               Module.Release(context.SourceDisk);
               context.SourceDisk = Module.ExtractImage(adisk1);
               Module.Release(adisk1);
            }
            if (context.Mode == ConversionMode.GhostExtract)
            {
               inheritCheckBox.Enabled = false;
               inheritCheckBox.Checked = false;
            }
            else
            {
               inheritCheckBox.Enabled = true;
               if (context.TrimSegment == null)
               {
                  inheritCheckBox.Checked = false;
               }
               else
               {
                  inheritCheckBox.Checked = true;
               }
            }

            destTypeBox.Focus() ;

            return true ;
        }
        public override int OnWizardNext()
        {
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

            if ( inheritCheckBox.Checked && context.TrimSegment == null )
            {
                  Segment hh = Module.GarvetraDB_Alloc();
                  if ( hh == null )
                  {
                    MessageBox.Show( ResourceText.GetText("SdtppMessage1") );
                    return -1 ;
                  }
                  Module.nkip_ct_ClearContents( hh );
                  int ret = Module.nkip_jt_MakeSearchStrForm( hh, context.SourceDisk );
                  if ( ret != 0 )
                  {
                     MessageBox.Show( ResourceText.GetText("SdtppMessage1") );
                     Module.Release( hh );
                     return -1 ;
                  }
                  UInt32 hits = 0;
                  for ( UInt32 i=0; i<hh.Offset; i++ )
                  {
                      if (hh.Entries[ (int) i ].Position != 0xffffffffU)
                         hits++;
                  }
                  if ( hits == 0 )
                  {
                    MessageBox.Show( ResourceText.GetText("SdtppMessage2") );
                  }
                  else
                  {
                    MessageBox.Show( String.Format(ResourceText.GetText("SdtppMessage3"), hits) );
                  }
                  context.TrimSegment = hh;
            }
            else if ( (!inheritCheckBox.Checked) && context.TrimSegment != null )
            {
                  Module.ReleaseSegment( context.TrimSegment );
                  Module.Release( context.TrimSegment );
                  context.TrimSegment = null;
            }

            context.TargetFormat = (DiskFormat) destTypeBox.SelectedIndex ;
            return wizard.GetNextPage( headerNumber );
        }
        public override int OnWizardBack()
        {
           if (context.TrimSegment != null)
           {
              Module.ReleaseSegment(context.TrimSegment);
              Module.Release( context.TrimSegment );
              context.TrimSegment = null;
           }
           return wizard.GetPreviousPage( headerNumber );
        }

        private static int GridToPixels( int n )
        {
            return ( n*12 );
        }
    }
}

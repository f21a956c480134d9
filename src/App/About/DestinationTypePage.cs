using System;
using System.Runtime.InteropServices;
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

            this.Caption = ResourceText.GetText( "" );
            this.exu = ResourceText.GetText( "SdtppHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( czv(0), czv(0) );
            this.Size = new Size( czv(40), czv(15) );
            this.TabIndex = 0;

            destTypeLabel = ControlFactory.CreateLabel( 1, 2, 13, 2, "SdtppDestTypeLabel", 0 );
            destTypeBox = ControlFactory.CreateComboBox( 1, 4, 23, 17, 1 );
            destTypeBox.Items.Add(ResourceText.GetText(""));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppVirtualPCDynamic"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppVirtualPCFixed"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppParallelsExtensible"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppBochsGrowing"));
            destTypeBox.Items.Add(ResourceText.GetText(""));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppQemuQcow"));
            destTypeBox.Items.Add(ResourceText.GetText("SdtppVirtualBoxDynamic"));
            destTypeBox.Items.Add(ResourceText.GetText(""));
            destTypeBox.SelectedIndex = 0;

            inheritCheckBox = ControlFactory.CreateCheckBox( 1, 7, 37, 4, "SdtppFileSystemCheckBox", 2 );

            Panel jPanel1 = new Panel() ;
            jPanel1.Location = new Point( 0, 64 );
            jPanel1.Size = new Size( czv(40), czv(15) );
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

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool AllowsFocus()
        {
            buttons.eyf = true ;
            buttons.eye = true ;
            buttons.eyg = true ;

            destTypeBox.SelectedIndex = 0 ;

            if (context.cwh.anj == 0xFFFFFFFBu)
            {
               LoadContext adisk1;
               adisk1 = (LoadContext)context.cwh.ank ;
               Module.lg(context.cwh);
               context.cwh = Module.se(adisk1);
               Module.lg(adisk1);
            }
            if (context._ == ConversionMode.GhostExtract)
            {
               inheritCheckBox.Enabled = false;
               inheritCheckBox.Checked = false;
            }
            else
            {
               inheritCheckBox.Enabled = true;
               if (context.cwi == null)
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
        public override int GetHeaderOffset()
        {
            if ( context._ == ConversionMode.GhostExtract )
            {
               DiskFormat dest;
               dest = (DiskFormat) destTypeBox.SelectedIndex;
               switch (dest)
               {
               case DiskFormat.Standard:
               case DiskFormat.VirtualPcDynamic:
               case DiskFormat.VirtualPcFixed:
               case DiskFormat.QemuQcow:
                  break;
               default:
                  destTypeBox.Focus();
                  return -1 ;
               }
            }

            if ( inheritCheckBox.Checked && context.cwi == null )
            {
                  Segment hh = Module.rc();
                  if ( hh == null )
                  {
                    MessageBox.Show( ResourceText.GetText("SdtppMessage1") );
                    return -1 ;
                  }
                  Module.rd( hh );
                  int ret = Module.rf( hh, context.cwh );
                  if ( ret != 0 )
                  {
                     MessageBox.Show( ResourceText.GetText("SdtppMessage1") );
                     Module.lg( hh );
                     return -1 ;
                  }
                  UInt32 hits = 0;
                  for ( UInt32 i=0; i<hh.Offset; i++ )
                  {
                      if (hh.arr[ (int) i ].aou != 0xffffffffU)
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
                  context.cwi = hh;
            }
            else if ( (!inheritCheckBox.Checked) && context.cwi != null )
            {
                  Module.re( context.cwi );
                  Module.lg( context.cwi );
                  context.cwi = null;
            }

            context.cwk = (DiskFormat) destTypeBox.SelectedIndex ;
            return wizard.aqj( headerNumber );
        }
        public override int GetMinimumHeight()
        {
           if (context.cwi != null)
           {
              Module.re(context.cwi);
              Module.lg( context.cwi );
              context.cwi = null;
           }
           return wizard.aqk( headerNumber );
        }
    }
}

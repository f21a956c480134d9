using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using Storage;
using Ui.Panels;

namespace App.About
{
    class SizePage : CaptionPanel
    {
        private IWizardHost wizard ;
        private ConversionContext context ;
        private int headerNumber ;
        private PageFlags buttons ;

        private TextBox sizeBox ;

        private UInt32 sizeMegabytes ;

        public SizePage( IWizardHost pWizard, ConversionContext VProc, int header_num, PageFlags set_buttons )
        {
            wizard = pWizard ;
            context = VProc ;
            headerNumber = header_num ;
            buttons = set_buttons ;

            bool b = false;
            try
            {

            this.Caption = ResourceText.GetText( "IsnippHeaderTitle" );
            this.exu = ResourceText.GetText( "IsnippHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( GridToPixels(0), GridToPixels(0) );
            this.Size = new Size( GridToPixels(40), GridToPixels(15) );
            this.TabIndex = 0;

            Label Label1 = ControlFactory.CreateLabel( 1, 2, 7, 2, "IsnippSizeLabel", 0 );
            sizeBox = ControlFactory.CreatePanelControl( 8, 2, 8, 2, 1 );
            Label Label2 = ControlFactory.CreateLabel( 17, 2, 4, 2, "IsnippMbLabel", 2 );

            Panel jPanel1 = new Panel() ;
            jPanel1.Location = new Point( 0, 64 );
            jPanel1.Size = new Size( GridToPixels(40), GridToPixels(15) );
            jPanel1.Controls.Add( Label1 );
            jPanel1.Controls.Add( sizeBox );
            jPanel1.Controls.Add( Label2 );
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

            sizeBox.Focus() ;

            return true ;
        }
        public override int GetHeaderOffset()
        {
            try
            {
                sizeMegabytes = UInt32.Parse( sizeBox.Text ) ;
            }
            catch (Exception)
            {
                sizeBox.Focus();
                sizeBox.SelectAll() ;
                return -1 ;
            }

            context.cwh = Module.qd();
            Module.qe( context.cwh );
            DiskInfo sect = default(DiskInfo);
            sect.anu = (sizeMegabytes*1024*2);
            sect.anv = 0;
            sect.anw = 0;
            sect.anx = 512;
            Module.ql( context.cwh, ref sect );

            return wizard.aqj( headerNumber );
        }
        public override int GetMinimumHeight()
        {
            return wizard.aqk( headerNumber );
        }

        private static int GridToPixels( int n )
        {
            return ( n*12 );
        }
    }
}

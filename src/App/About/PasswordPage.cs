using System;
using System.Windows.Forms;
using System.Drawing;
using Storage;
using Ui.Panels;

namespace App.About
{
    class PasswordPage : CaptionPanel
    {
        private IWizardHost wizard ;
        private ConversionContext context ;
        private int pageIndex ;
        private PageFlags buttons ;

        private TextBox passwordBox ;

        private String password ;

        public PasswordPage( IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags )
        {
            wizard = wizardHost ;
            context = conversionContext ;
            pageIndex = index ;
            buttons = pageFlags ;

            bool success = false;
            try
            {

            this.Caption = ResourceText.GetText( "IqpppHeaderTitle" );
            this.SubCaption = ResourceText.GetText( "IqpppHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( GridToPixels(0), GridToPixels(0) );
            this.Size = new Size( GridToPixels(40), GridToPixels(15) );
            this.TabIndex = 0;

            Label Label1 = ControlFactory.CreateLabel( 1, 2, 16, 2, "IqpppPasswordLabel", 0 );
            passwordBox = ControlFactory.CreateTextBox( 1, 4, 10, 2, 1 );
            passwordBox.MaxLength = 16;
            passwordBox.PasswordChar = '*';

            Panel jPanel1 = new Panel() ;
            jPanel1.Location = new Point( 0, 64 );
            jPanel1.Size = new Size( GridToPixels(40), GridToPixels(15) );
            jPanel1.Controls.Add( Label1 );
            jPanel1.Controls.Add( passwordBox );
            this.Controls.Add( jPanel1 );

            password = "";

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
            buttons.BackEnabled = false ;
            buttons.NextEnabled = true ;
            buttons.FinishEnabled = true ;

            passwordBox.Text = password ;

            passwordBox.Focus() ;

            return true ;
        }
        public override int OnWizardNext()
        {
            password = passwordBox.Text;

            context.SourceDisk = Module.CreateImage();
            Module.InitializeImage( context.SourceDisk );
            TextBuffer image = new TextBuffer( password, TextBuffer.LegacyCodePage );
            if ( image.ByteLength > 16 )
            {
                Module.Release(context.SourceDisk);
                context.SourceDisk = null ;
                passwordBox.Focus();
                passwordBox.SelectAll() ;
                return -1 ;
            }
            BufferPointer passwd = new BufferPointer(16) ;
            BufferPointer.CopyInto( ref image.Data, ref passwd, ((int) image.ByteLength) );
            BufferPointer.Fill( BufferPointer.AddOffset( ref passwd, ((int) image.ByteLength) ), 0, ( 16 - ((int) image.ByteLength) ) );
            TextBuffer anyfile = new TextBuffer( context.SourcePath, TextBuffer.LegacyCodePage );

            NativeString key = BufferPointer.ToSlice(ref passwd);

            int ret = Module.OpenEncryptedImage( context.SourceDisk, anyfile.Data, 1, key, 16 );
            if ( ret != 0 )
            {
                Module.Release(context.SourceDisk);
                context.SourceDisk = null ;
                MessageBox.Show( ResourceText.GetText("IsbippMessage1" ) );
                return -1 ;
            }

            return  wizard.GetNextPage( pageIndex );
        }
        public override int OnWizardBack()
        {
            return wizard.GetPreviousPage( pageIndex );
        }

        private static int GridToPixels( int n )
        {
            return ( n*12 );
        }
    }
}

/*
 * Asks for the password of an encrypted source image and opens SourcePath with a 16-byte key built
 * from it. The password is kept in a field and shown again when the page comes back. OnWizardNext
 * creates and initializes SourceDisk before checking the encoded length, so each failure path
 * releases it and sets it back to null. This page disables the Back button while it is active.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Storage;
using Ui.Panels;

namespace App.About
{
    class PasswordPage : CaptionPanel
    {
        private IWizardHost host ;
        private ConversionContext context ;
        private int pageIndex ;
        private PageFlags flags ;

        private TextBox passwordBox ;

        /// <summary>
        /// Keeps the last typed password; starts empty.
        /// </summary>
        private String password ;

        public PasswordPage( IWizardHost wizardHost, ConversionContext conversionContext, int index, PageFlags pageFlags )
        {
            host = wizardHost ;
            context = conversionContext ;
            pageIndex = index ;
            flags = pageFlags ;

            bool success = false;
            try
            {

            this.Caption = ResourceText.GetText( "IqpppHeaderTitle" );
            this.SubCaption = ResourceText.GetText( "IqpppHeaderSubTitle" );

            this.Name = "";
            this.Location = new Point( GridToPixels(0), GridToPixels(0) );
            this.Size = new Size( GridToPixels(40), GridToPixels(15) );
            this.TabIndex = 0;

            Label passwordLabel = ControlFactory.CreateLabel( 1, 2, 16, 2, "IqpppPasswordLabel", 0 );
            passwordBox = ControlFactory.CreateTextBox( 1, 4, 10, 2, 1 );
            // Limits characters, not bytes; the byte length after encoding is checked again in
            // OnWizardNext.
            passwordBox.MaxLength = 16;
            passwordBox.PasswordChar = '*';

            Panel panel = new Panel() ;
            panel.Location = new Point( 0, 64 );
            panel.Size = new Size( GridToPixels(40), GridToPixels(15) );
            panel.Controls.Add( passwordLabel );
            panel.Controls.Add( passwordBox );
            this.Controls.Add( panel );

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
            // Back is disabled while this page is active; the other two buttons are enabled.
            flags.BackEnabled = false ;
            flags.NextEnabled = true ;
            flags.FinishEnabled = true ;

            // Redisplays the password typed on an earlier visit.
            passwordBox.Text = password ;

            passwordBox.Focus() ;

            return true ;
        }
        public override int OnWizardNext()
        {
            password = passwordBox.Text;

            // The image is created before any check, so every failure path below must release it.
            context.SourceDisk = Module.CreateImage();
            Module.InitializeImage( context.SourceDisk );
            TextBuffer passwordBuffer = new TextBuffer( password, TextBuffer.LegacyCodePage );
            // The legacy code page can need more than one byte per character, so 16 characters can
            // exceed 16 bytes; such input is refused without a message.
            if ( passwordBuffer.ByteLength > 16 )
            {
                Module.Release(context.SourceDisk);
                context.SourceDisk = null ;
                passwordBox.Focus();
                passwordBox.SelectAll() ;
                return -1 ;
            }
            // A fixed 16-byte key: the password bytes first, then zeros to the end.
            BufferPointer keyBuffer = new BufferPointer(16) ;
            BufferPointer.CopyInto( ref passwordBuffer.Data, ref keyBuffer, ((int) passwordBuffer.ByteLength) );
            // Zeros the tail after the copied bytes; a 5-byte password fills bytes 0 to 4 and
            // zeros the other 11.
            BufferPointer.Fill( BufferPointer.AddOffset( ref keyBuffer, ((int) passwordBuffer.ByteLength) ), 0, ( 16 - ((int) passwordBuffer.ByteLength) ) );
            TextBuffer pathBuffer = new TextBuffer( context.SourcePath, TextBuffer.LegacyCodePage );

            NativeString key = BufferPointer.ToSlice(ref keyBuffer);

            // The key length is always passed as 16, whatever the password length.
            int ret = Module.OpenEncryptedImage( context.SourceDisk, pathBuffer.Data, 1, key, 16 );
            if ( ret != 0 )
            {
                // A failed open releases the image and clears SourceDisk before showing the
                // message.
                Module.Release(context.SourceDisk);
                context.SourceDisk = null ;
                MessageBox.Show( ResourceText.GetText("IsbippMessage1" ) );
                return -1 ;
            }

            return  host.GetNextPage( pageIndex );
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

/*
 * Opens the wizard and checks its first page's caption, file choice and disabled device choice,
 * then clicks help and checks the about dialog's caption and that the wizard stays visible.
 */
using System.Linq;
using System.Windows.Forms;
using App.About;
using Xunit;

namespace Garvetra.Tests
{
	public class StartTests
	{
		[Fact]
		public void WindowOpensOnTheSourcePageAndAboutOpensAndCloses()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				Assert.Equal(WizardForm.SourcePageIndex, wizard.PageIndex);
				Assert.Equal(WizardDriver.Text("IsppHeaderTitle"), wizard.Page.Caption);
				Assert.Equal(WizardDriver.Text("IsppFileRadioButton"), wizard.Field<RadioButton>("fileRadioButton").Text);
				Assert.False(wizard.Field<RadioButton>("deviceRadioButton").Enabled);

				string about = null;
				// The handler reads the dialog's caption and clicks its only button; returning
				// true stops the driver from answering it too.
				wizard.OnDialog = dialog =>
				{
					about = dialog.Text;
					dialog.Controls.OfType<Button>().Single().PerformClick();
					return true;
				};
				WizardDriver.Field<Button>(wizard.Flags, "helpButton").PerformClick();
				Assert.Equal(WizardDriver.Text("AdCaption"), about);
				Assert.True(wizard.Form.Visible);
			}
		}
	}
}

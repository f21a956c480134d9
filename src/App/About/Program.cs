/*
 * Runs the wizard window as the application's main form.
 */
using System;
using System.Windows.Forms;

namespace App.About
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new WizardForm());
		}
	}
}

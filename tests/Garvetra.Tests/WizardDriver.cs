using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.About;
using Ui.Panels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garvetra.Tests
{
	/// <summary>
	/// Runs the wizard window as Program.Main does and works its pages as a person would:
	/// message boxes and dialogs that open are read and answered.
	/// </summary>
	internal sealed class WizardDriver : IDisposable
	{
		public readonly WizardForm Form;
		public readonly List<string> Messages = new List<string>();

		/// <summary>How the next dialogs are answered.</summary>
		public DialogResult Answer = DialogResult.Yes;

		/// <summary>Called with each dialog that opens, before it is answered; true when it was handled.</summary>
		public Func<Form, bool> OnDialog;

		private readonly Timer timer = new Timer();
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "garvetra-" + Guid.NewGuid().ToString("N"));

		public WizardDriver()
		{
			Directory.CreateDirectory(Folder);
			Form = new WizardForm();
			Form.Show();
			timer.Interval = 50;
			timer.Tick += AnswerDialogs;
			timer.Start();
			Pump(200);
		}

		public PageFlags Flags
		{
			get { return Field<PageFlags>(Form, "pageFlags"); }
		}

		public CaptionPanel Page
		{
			get { return Flags.CurrentPage; }
		}

		public int PageIndex
		{
			get { return Flags.Pages.IndexOfPage(Flags.CurrentPage); }
		}

		public string File(string name)
		{
			return Path.Combine(Folder, name);
		}

		/// <summary>A field of the current page, by its name.</summary>
		public T Field<T>(string name)
		{
			return Field<T>(Page, name);
		}

		public static T Field<T>(object owner, string name)
		{
			FieldInfo field = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			return (T)field.GetValue(owner);
		}

		/// <summary>The controls inside parent, at every depth.</summary>
		public static IEnumerable<Control> AllControls(Control parent)
		{
			return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(AllControls(child)));
		}

		public void Type(string field, string text)
		{
			Field<TextBox>(field).Text = text;
		}

		public void Check(string field)
		{
			Control control = Field<Control>(field);
			if (control is RadioButton)
			{
				((RadioButton)control).Checked = true;
			}
			else
			{
				((CheckBox)control).Checked = true;
			}
		}

		public void Next()
		{
			Flags.nextButton.PerformClick();
			Pump(50);
		}

		public void Back()
		{
			Field<Button>(Flags, "backButton").PerformClick();
			Pump(50);
		}

		/// <summary>Pumps the window's messages until the condition holds; false after the time is up.</summary>
		public bool WaitFor(Func<bool> condition, int milliseconds = 60000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds)
				{
					return false;
				}
				Application.DoEvents();
				System.Threading.Thread.Sleep(5);
			}
			return true;
		}

		public void Pump(int milliseconds)
		{
			WaitFor(() => false, milliseconds);
		}

		/// <summary>The progress page's status text once its run has ended.</summary>
		public string WaitForResult()
		{
			Label status = Field<Label>("statusLabel");
			string running = Text("CppMessage1");
			Assert.True(WaitFor(() => status.Text != running), "the conversion did not end");
			return status.Text;
		}

		public static string Text(string key)
		{
			return ResourceText.GetText(key);
		}

		private void AnswerDialogs(object sender, EventArgs e)
		{
			foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
			{
				if (dialog == Form || !dialog.Visible || !dialog.Modal)
				{
					continue;
				}
				if (OnDialog != null && OnDialog(dialog))
				{
					continue;
				}
				FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
				Messages.Add(text != null ? (string)text.GetValue(dialog) : dialog.Text);
				dialog.DialogResult = text != null && Answer == DialogResult.Yes && !HasButton(dialog, "Yes") ? DialogResult.OK : Answer;
			}
		}

		private static bool HasButton(Form dialog, string text)
		{
			return dialog.Controls.OfType<Button>().Any(button => button.Text.Contains(text));
		}

		public void Dispose()
		{
			timer.Stop();
			Form.Dispose();
			Pump(50);
			try
			{
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}

/*
 * Builds Windows Forms controls on a grid where every coordinate and size is a unit count that
 * ToPixels turns into 12-pixel steps, so dialogs can lay out controls with small integers. Each
 * factory method places the control and sets its tab order from tabid. Methods for controls that
 * carry text look the caption up through ResourceText.GetText as a resource key. CreateSeparator
 * is the exception: it takes raw pixel values, so callers scale them first.
 */
using System.Windows.Forms;

namespace App.About
{
	internal class ControlFactory
	{
		/// <summary>
		/// One layout unit is 12 pixels; for example x = 16 becomes 192 pixels and w = 14 becomes
		/// 168.
		/// </summary>
		public static int ToPixels(int size) { return size * 12; }
		
		public static Label CreateLabel(int x, int y, int w, int h, string text, int tabid) {
			Label l = new Label();
			l.Location = new System.Drawing.Point(ToPixels(x), ToPixels(y));
			l.Size = new System.Drawing.Size(ToPixels(w), ToPixels(h));
			// A null key leaves the label blank so the caller can fill the text later, as
			// DiskToolDialog does with its path label.
			if (text != null) l.Text = ResourceText.GetText(text);
			l.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			l.TabIndex = tabid;
			return l;
		}
		
		public static Button CreateButton(int x, int y, int w, int h, string text, int tabid) {
			Button b = new Button();
			b.Location = new System.Drawing.Point(ToPixels(x), ToPixels(y));
			b.Size = new System.Drawing.Size(ToPixels(w), ToPixels(h));
			b.Text = ResourceText.GetText(text);
			// Buttons and radio buttons are marked as tab stops explicitly; the other controls
			// keep their default.
			b.TabStop = true;
			b.TabIndex = tabid;
			return b;
		}
		
		public static TextBox CreateTextBox(int x, int y, int w, int h, int tabid) {
			TextBox t = new TextBox();
			t.Location = new System.Drawing.Point(ToPixels(x), ToPixels(y));
			t.Size = new System.Drawing.Size(ToPixels(w), ToPixels(h));
			t.TabIndex = tabid;
			return t;
		}
		
		public static PanelControl CreatePanelControl(int x, int y, int w, int h, int tabid) {
			PanelControl pf = new PanelControl();
			pf.Location = new System.Drawing.Point(ToPixels(x), ToPixels(y));
			pf.Size = new System.Drawing.Size(ToPixels(w), ToPixels(h));
			pf.TabIndex = tabid;
			return pf;
		}
		
		public static GridControl CreateGridControl(int x, int y, int w, int h, int tabid) {
			GridControl pf = new GridControl();
			pf.Location = new System.Drawing.Point(ToPixels(x), ToPixels(y));
			pf.Size = new System.Drawing.Size(ToPixels(w), ToPixels(h));
			pf.TabIndex = tabid;
			return pf;
		}
		
		public static RadioButton CreateRadioButton(int x, int y, int w, int h, string text, int tabid) {
			RadioButton rb = new RadioButton();
			rb.Location = new System.Drawing.Point(ToPixels(x), ToPixels(y));
			rb.Size = new System.Drawing.Size(ToPixels(w), ToPixels(h));
			rb.Text = ResourceText.GetText(text);
			rb.TabStop = true;
			rb.TabIndex = tabid;
			return rb;
		}
		
		public static ComboBox CreateComboBox(int x, int y, int w, int h, int tabid) {
			ComboBox cb = new ComboBox();
			cb.Location = new System.Drawing.Point(ToPixels(x), ToPixels(y));
			cb.Size = new System.Drawing.Size(ToPixels(w), ToPixels(h));
			// DropDownList lets the user pick only from listed items, with no free text entry.
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			cb.TabIndex = tabid;
			return cb;
		}
		
		public static CheckBox CreateCheckBox(int x, int y, int w, int h, string text, int tabid) {
			CheckBox cb = new CheckBox();
			cb.Location = new System.Drawing.Point(ToPixels(x), ToPixels(y));
			cb.Size = new System.Drawing.Size(ToPixels(w), ToPixels(h));
			cb.Text = ResourceText.GetText(text);
			cb.TabIndex = tabid;
			return cb;
		}
		
		public static ProgressBar CreateProgressBar(int x, int y, int w, int h, int tabid) {
			ProgressBar pb = new ProgressBar();
			pb.Location = new System.Drawing.Point(ToPixels(x), ToPixels(y));
			pb.Size = new System.Drawing.Size(ToPixels(w), ToPixels(h));
			pb.TabIndex = tabid;
			return pb;
		}
		
		/// <summary>
		/// Unlike the other methods, x, y and h are pixels, not units; h sets the width, and the
		/// height is fixed at 2 pixels so the Fixed3D border draws as a horizontal rule.
		/// </summary>
		public static Label CreateSeparator(int x, int y, int h) {
			Label l = new Label();
			l.Location = new System.Drawing.Point(x, y);
			l.Size = new System.Drawing.Size(h, 2);
			l.BorderStyle = BorderStyle.Fixed3D;
			return l;
		}
	}
}

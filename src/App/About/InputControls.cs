using System.Windows.Forms;

namespace App.About
{
	/// <summary>A box for a number.</summary>
	internal class PanelControl : TextBox
	{
	}

	/// <summary>A box for a file or device name.</summary>
	internal class GridControl : TextBox
	{
	}
}

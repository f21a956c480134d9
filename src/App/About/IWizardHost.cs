namespace App.About
{
	/// <summary>
	/// The wizard that holds the pages: where Next and Back lead from a page.
	/// </summary>
	internal interface IWizardHost
	{
		int GetNextPage(int index);

		int GetPreviousPage(int index);
	}
}

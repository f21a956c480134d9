/*
 * Hosts the conversion wizard, where one ConversionContext is shared by all nineteen pages.
 * OnPageChanging asks the current page for its target through OnWizardNext or OnWizardBack.
 * Forward moves push the page being left onto history and accepted back moves pop it, so
 * GetPreviousPage retraces the path taken. GetNextPage routes by the source mode, the opened
 * image's ErrorCode and the target format. closeConfirmed stops the page being asked twice about
 * closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Storage;
using Ui.Panels;

namespace App.About
{
	/// <summary>
	/// The wizard window: one PageFlags holding every page, and the way from each page to the next.
	/// </summary>
	internal class WizardForm : Form, IWizardHost
	{
		// The pages, in the order they are added to the PageFlags.
		public const int SourcePageIndex = 0;
		public const int GeometryPageIndex = 1;
		public const int PasswordPageIndex = 2;
		public const int ImagePathPageIndex = 3;
		public const int ExistingGeometryPageIndex = 4;
		public const int GeometryReviewPageIndex = 5;
		public const int SizePageIndex = 6;
		public const int DestinationTypePageIndex = 7;
		/// <summary>
		/// Pages 8 to 16 are the per-format option pages. GetNextPage sends every index from
		/// AdapterPageIndex up that its switch does not catch to FileNamePageIndex, so these pages
		/// must stay together.
		/// </summary>
		public const int AdapterPageIndex = 8;
		public const int VersionBlockSizePageIndex = 9;
		public const int VersionPageIndex = 10;
		public const int CompatibilityPageIndex = 11;
		public const int IncDecPageIndex = 12;
		public const int ConvertOptionPageIndex = 13;
		public const int CompressEncryptPageIndex = 14;
		public const int DiskVersionPageIndex = 15;
		public const int ConvertCheckPageIndex = 16;
		public const int FileNamePageIndex = 17;
		public const int ConvertProgressPageIndex = 18;

		// The option page of each DiskFormat, in the enum's order.
		private static readonly int[] optionPages = {
			AdapterPageIndex, VersionBlockSizePageIndex, VersionPageIndex, CompatibilityPageIndex, IncDecPageIndex,
			ConvertOptionPageIndex, CompressEncryptPageIndex, DiskVersionPageIndex, ConvertCheckPageIndex };

		private PageFlags pageFlags;
		private ConversionContext context;
		/// <summary>
		/// Indices of pages left by forward moves; the top is where Back leads.
		/// </summary>
		private Stack<int> history = new Stack<int>();
		/// <summary>
		/// True when the PageFlags Closing handler already got the page's consent, so OnFormClosing
		/// does not ask a second time.
		/// </summary>
		private bool closeConfirmed;

		public WizardForm()
		{
			context = new ConversionContext();
			context.Device = Module.FindDevice();
			if (context.Device != null)
			{
				// FindDevice may return null; the name is filled only when a device is found.
				context.DeviceName = ((HostDrive)context.Device).Name;
			}
			Text = "GARVETRA";
			Icon = ResourceText.GetIcon("GarvetraIcon");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(480, 64 + 17 * 12 + 48);

			pageFlags = new PageFlags();
			pageFlags.DockPosition = DockStyle.Fill;
			pageFlags.NextText = ResourceText.GetText("WizardNextButton");
			pageFlags.BackText = ResourceText.GetText("WizardBackButton");
			pageFlags.FinishText = ResourceText.GetText("WizardCancelButton");
			pageFlags.HelpText = ResourceText.GetText("WizardAboutButton");
			// Each page's position in this array must equal the index it is given, since routing
			// returns these indices as targets.
			pageFlags.Pages.AddPages(new CaptionPanel[] {
				new SourcePage(this, context, SourcePageIndex, pageFlags),
				new GeometryPage(this, context, GeometryPageIndex, pageFlags),
				new PasswordPage(this, context, PasswordPageIndex, pageFlags),
				new ImagePathPage(this, context, ImagePathPageIndex, pageFlags),
				new ExistingGeometryPage(this, context, ExistingGeometryPageIndex, pageFlags),
				new GeometryReviewPage(this, context, GeometryReviewPageIndex, pageFlags),
				new SizePage(this, context, SizePageIndex, pageFlags),
				new DestinationTypePage(this, context, DestinationTypePageIndex, pageFlags),
				new AdapterPage(this, context, AdapterPageIndex, pageFlags),
				new VersionBlockSizePage(this, context, VersionBlockSizePageIndex, pageFlags),
				new VersionPage(this, context, VersionPageIndex, pageFlags),
				new CompatibilityPage(this, context, CompatibilityPageIndex, pageFlags),
				new IncDecPage(this, context, IncDecPageIndex, pageFlags),
				new ConvertOptionPage(this, context, ConvertOptionPageIndex, pageFlags),
				new CompressEncryptPage(this, context, CompressEncryptPageIndex, pageFlags),
				new DiskVersionPage(this, context, DiskVersionPageIndex, pageFlags),
				new ConvertCheckPage(this, context, ConvertCheckPageIndex, pageFlags),
				new FileNamePage(this, context, FileNamePageIndex, pageFlags),
				new ConvertProgressPage(this, context, ConvertProgressPageIndex, pageFlags) });
			pageFlags.PageChanging += OnPageChanging;
			pageFlags.PageChanged += OnPageChanged;
			pageFlags.Closing += OnWizardClosing;
			pageFlags.HelpRequested += OnHelpRequested;
			Controls.Add(pageFlags);
		}

		public int GetNextPage(int index)
		{
			switch (index)
			{
			case SourcePageIndex:
				// A trim run skips every option page: the reader is built here and the wizard goes
				// straight to the progress page.
				if (context.Trim)
				{
					CreateSourceReader();
					return ConvertProgressPageIndex;
				}
				// ImageFile and GhostExtract fall through to PageForImage.
				switch (context.Mode)
				{
				case ConversionMode.RawFile:
				case ConversionMode.UnsupportedImage:
					return GeometryPageIndex;
				case ConversionMode.Device:
					return GeometryReviewPageIndex;
				case ConversionMode.NewImage:
					return SizePageIndex;
				}
				return PageForImage();
			case PasswordPageIndex:
				return PageForImage();
			case DestinationTypePageIndex:
				// Options are made before the page is chosen. For example, VirtualBox (7) maps to
				// optionPages[7], the DiskVersion page.
				CreateFormatOptions();
				return optionPages[(int)context.TargetFormat];
			case FileNamePageIndex:
				CreateSourceReader();
				return ConvertProgressPageIndex;
			// -1 means no page follows the progress page.
			case ConvertProgressPageIndex:
				return -1;
			}
			// Option pages lead to the file name page; the geometry, image path and size pages
			// lead to the destination page.
			if (index >= AdapterPageIndex)
			{
				return FileNamePageIndex;
			}
			return DestinationTypePageIndex;
		}

		public int GetPreviousPage(int index)
		{
			if (history.Count == 0)
			{
				return -1;
			}
			// Peek, not Pop: OnPageChanging removes the entry only once the page accepts the back
			// move.
			return history.Peek();
		}

		/// <summary>
		/// The page that an opened image still needs, or the destination page.
		/// </summary>
		private int PageForImage()
		{
			switch (context.SourceDisk.ErrorCode)
			{
			// PasswordPage's next page is decided here too, so the same ErrorCode test runs again
			// after it.
			case Module.NeedsPassword:
				return PasswordPageIndex;
			case Module.NeedsGeometry:
				return ExistingGeometryPageIndex;
			case Module.NeedsBochsGeometry:
				return ImagePathPageIndex;
			}
			return DestinationTypePageIndex;
		}

		/// <summary>
		/// The options object that the chosen format's page reads, unless it holds one already.
		/// </summary>
		private void CreateFormatOptions()
		{
			// An options object of the right type is kept, so settings survive Back and Next. A
			// mismatched one left from another format is replaced, and unlisted formats keep
			// whatever is stored.
			object options = context.FormatOptions;
			switch (context.TargetFormat)
			{
			case DiskFormat.Vmware:
				if (!(options is Table))
				{
					options = Module.CreateTable(1u);
				}
				break;
			case DiskFormat.VirtualPc:
				if (!(options is Bounds))
				{
					options = new Bounds();
				}
				break;
			case DiskFormat.VirtualServer:
				if (!(options is Counter))
				{
					options = new Counter();
				}
				break;
			case DiskFormat.VirtualBox:
				if (!(options is ImageOptions))
				{
					options = new ImageOptions();
				}
				break;
			}
			context.FormatOptions = options;
		}

		private void CreateSourceReader()
		{
			// Next from the source or file name page can run this again after going back, so an
			// earlier reader is closed and released first.
			if (context.SourceReader != null)
			{
				Module.CloseReader(context.SourceReader);
				Module.Release(context.SourceReader);
			}
			context.SourceReader = Module.CreateReader(context.SourceDisk, context.TrimSegment);
		}

		private void OnPageChanging(object sender, PageFlags.ItemQueryArgs e)
		{
			CaptionPanel page = pageFlags.CurrentPage;
			// A target of -1 means the page refused to move; history is then left alone.
			int target = e.IsForward ? page.OnWizardNext() : page.OnWizardBack();
			if (target != -1)
			{
				if (e.IsForward)
				{
					history.Push(e.PreviousIndex);
				}
				else if (history.Count > 0)
				{
					history.Pop();
				}
			}
			e.TargetIndex = target;
		}

		private void OnPageChanged(object sender, PageFlags.PageActivateArgs e)
		{
			pageFlags.CurrentPage.OnSetActive();
		}

		private void OnWizardClosing(object sender, CancelEventArgs e)
		{
			e.Cancel = !pageFlags.CurrentPage.OnQueryCancel();
			// Remembered so a following OnFormClosing does not ask the page again.
			closeConfirmed = !e.Cancel;
		}

		private void OnHelpRequested(object sender, EventArgs e)
		{
			using (AboutDialog dialog = new AboutDialog())
			{
				dialog.ShowDialog(this);
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			pageFlags.CurrentPage.OnSetActive();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Closing from the window frame asks the page unless the PageFlags handler already
			// did.
			if (!closeConfirmed && !pageFlags.CurrentPage.OnQueryCancel())
			{
				e.Cancel = true;
			}
			// Reset so a later close attempt asks again, including after a cancelled one.
			closeConfirmed = false;
			base.OnFormClosing(e);
		}
	}
}

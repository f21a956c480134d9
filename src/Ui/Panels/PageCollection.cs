/*
 * Typed list of wizard pages that keeps its owner's CurrentPageIndex in step with changes. Every
 * insertion, through AddPage, AddPages or InsertPage, makes the inserted page current, so AddPages
 * leaves the last page of the array current.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Ui.Panels
{
	public class PageCollection : CollectionBase
	{
		internal PageCollection(PageFlags owner)
		{
			this.owner = owner;
		}

		[IndexerName("Page")]
		public CaptionPanel this[int index]
		{
			get
			{
				return (CaptionPanel)List[index];
			}
			set
			{
				// Replacing a page through the indexer does not change CurrentPageIndex.
				List[index] = value;
			}
		}

		public int AddPage(CaptionPanel page)
		{
			return List.Add(page);
		}

		public void AddPages(CaptionPanel[] pages)
		{
			CaptionPanel[] array = pages;
			for (int i = 0; i < array.Length; i++)
			{
				CaptionPanel page = array[i];
				AddPage(page);
			}
		}

		public int IndexOfPage(CaptionPanel page)
		{
			return List.IndexOf(page);
		}

		public void InsertPage(int index, CaptionPanel page)
		{
			List.Insert(index, page);
		}

		public void RemovePage(CaptionPanel page)
		{
			List.Remove(page);
		}

		public bool ContainsPage(CaptionPanel page)
		{
			return List.Contains(page);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			owner.CurrentPageIndex = index;
		}

		/// <summary>
		/// Only a removal at the current index moves it. The following page takes that index, or,
		/// when the last page was removed, the new last index, which is -1 once the list is empty.
		/// For three pages with current 2, removing index 2 leaves current 1.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete(index, value);
			if (owner.CurrentPageIndex == index)
				if (index < InnerList.Count)
				{
					owner.CurrentPageIndex = index;
					return;
				}
				else
					owner.CurrentPageIndex = InnerList.Count - 1;
		}

		private PageFlags owner;
	}
}

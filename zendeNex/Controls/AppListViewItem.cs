/*
 * Keeps a list item's tag in its own field, hiding the base Tag property.
 */
using System;
using System.Windows.Forms;

namespace zendeNex.Controls
{
	public class AppListViewItem : ListViewItem
	{
		public AppListViewItem(String text) : base(text)
		{
		}

		public new object Tag
		{
			set
			{
				_tag = value;
			}
			get
			{
				return _tag;
			}
		}

		private object _tag = null;
	}
}

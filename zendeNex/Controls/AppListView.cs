/*
 * Wraps a single ListView that fills this control and passes its SelectedIndexChanged and
 * ItemActivate events on to subscribers. SelectNext and SelectPrevious step the selection one item
 * at a time, and the very first step jumps to the first or last item. Through GroupingManager the
 * control joins a named group, and setting Selected to true clears Selected on the other members
 * of that group. OnResize keeps the inner list and its one column sized to the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace zendeNex.Controls
{
	public class AppListView : Control, IGroupable
	{
		public delegate void EventDelegate(object sender, EventArgs e);
		public event EventDelegate SelectedIndexChanged;
		public event EventDelegate ItemActivate;

		#region Member Variables
		private ListView _listView = new ListView();
		private ColumnHeader _columnHeader = new ColumnHeader();
		/// <summary>
		/// Starts true and is set false by the first SelectNext or SelectPrevious and never reset,
		/// so only that first step jumps to an end of the list.
		/// </summary>
		private bool _bFirstNav = true;
		private bool _isSelected = false;
		private string _groupName = null;
		private bool _tabStop = true;
		private int _tabIndex = 0;
		#endregion

		#region Ctor/Init
		public AppListView()
		{
			_columnHeader.Text = "columnHeader";
			// This is the control's width at construction; OnResize resets it once the real size
			// is known.
			_columnHeader.Width = this.Width;

			_listView.Activation = ItemActivation.OneClick;
			_listView.Columns.Add(_columnHeader);
			_listView.FullRowSelect = true;
			_listView.HeaderStyle = ColumnHeaderStyle.None;
			_listView.Location = new Point(0, 0);
			_listView.Size = new Size(this.Width, this.Height);
			_listView.View = View.Details;
			_listView.Font = new Font("Tahoma", 9F, FontStyle.Regular);

			_listView.ItemActivate += new EventHandler(_listView_ItemActivate);
			_listView.SelectedIndexChanged += new EventHandler(_listView_SelectedIndexChanged);
			_listView.GotFocus += new EventHandler(_listView_GotFocus);

			this.Controls.Add(_listView);
		}
		#endregion

		#region Properties
		public int SelectedIndex
		{
			get
			{
				// Returns 0 both when item 0 is selected and when nothing is selected.
				int ciSelection = 0;
				if (_listView.SelectedIndices.Count > 0)
				{
					ciSelection = _listView.SelectedIndices[0];
				}
				return ciSelection;
			}
			set
			{
				// All current selections are cleared first, so an out-of-range value such as -1
				// leaves nothing selected.
				foreach (int ciIndex in _listView.SelectedIndices)
				{
					_listView.Items[ciIndex].Selected = false;
				}
				if (value >= 0 && value < _listView.Items.Count)
				{
					_listView.Items[value].Selected = true;
					// Place the selected index within the view, but do not necessarely place it at the top:
					_listView.EnsureVisible(value);
				}
			}
		}

		public string SelectedItem
		{
			get
			{
				if (_listView.SelectedIndices.Count < 1)
					return null;
				// Items must be AppListViewItem instances with a Tag; the result is the Tag's
				// text, not the displayed text.
				AppListViewItem ali = (AppListViewItem)_listView.Items[_listView.SelectedIndices[0]];
				return ali.Tag.ToString();
			}
		}

		public ListView.SelectedIndexCollection SelectedIndices
		{
			get
			{
				return _listView.SelectedIndices;
			}
		}

		public ListView.ListViewItemCollection Items
		{
			get
			{
				return _listView.Items;
			}
		}
		#endregion

		#region Methods
		public void SelectNext()
		{
			if (_listView.Items.Count < 1)
				return;
			// Example with 3 items: the first call selects index 0, and later calls step to 1 and
			// then 2, stopping at 2.
			if (_bFirstNav)
			{
				_bFirstNav = false;
				SelectedIndex = 0;
			}
			else if (SelectedIndex < _listView.Items.Count - 1)
				SelectedIndex += 1;
		}

		public void SelectPrevious()
		{
			if (_listView.Items.Count < 1)
				return;
			// Example with 3 items: the first call selects index 2, and later calls step down and
			// stop at 0.
			if (_bFirstNav)
			{
				_bFirstNav = false;
				SelectedIndex = Math.Max(0, _listView.Items.Count - 1);
			}
			else if (SelectedIndex > 0)
				SelectedIndex -= 1;
		}

		public void BeginUpdate()
		{
			_listView.BeginUpdate();
		}

		public void EndUpdate()
		{
			_listView.EndUpdate();
		}
		#endregion

		#region Event Handling
		private void _listView_GotFocus(object sender, EventArgs e)
		{
			// Moves focus from the inner ListView to this wrapper.
			this.Focus();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			_listView.Size = this.Size;
			// The column is kept 25 pixels narrower than the list; for example, a 240-wide list
			// gives a 215-wide column.
			_columnHeader.Width = _listView.Width - 25;
		}

		private void _listView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The sender passed on is the inner ListView, not this control.
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(sender, e);
		}

		private void _listView_ItemActivate(object sender, EventArgs e)
		{
			if (ItemActivate != null)
				ItemActivate(sender, e);
		}
		#endregion

		#region IGroupable Members
		public string Group
		{
			get
			{
				return _groupName;
			}
			set
			{
				// Leaves the old group before joining the new one; null means no group.
				if (_groupName != null)
					GroupingManager.RemoveFromGroup(_groupName, this);
				_groupName = value;
				if (_groupName != null)
					GroupingManager.AddToGroup(_groupName, this);
			}
		}

		public bool Selected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				if (_isSelected)
				{
					foreach (IGroupable igr in GroupingManager.GetControlsInGroup(_groupName))
					{
						if (igr.Selected && !igr.Equals(this))
							igr.Selected = false;
					}
				}
				this.Refresh();
			}
		}

		public void Select()
		{
			Selected = true;
			this.Focus();
		}
		#endregion

		#region IGroupable Members: tab order
		/// <summary>
		/// These only store values in private fields and hide the base Control members without
		/// changing the control's real tab behaviour.
		/// </summary>
		public bool TabStop
		{
			get
			{
				return _tabStop;
			}
			set
			{
				_tabStop = value;
			}
		}

		public int TabIndex
		{
			get
			{
				return _tabIndex;
			}
			set
			{
				_tabIndex = value;
			}
		}
		#endregion
	}
}

/*
 * Extends the standard check box with membership in a GroupingManager selection group. A click or
 * focus marks it Selected and clears Selected on every other selected member of its group.
 * Selected is tracked apart from the Checked state.
 */
using System;
using System.Windows.Forms;

namespace zendeNex.Controls
{
	/// <summary>
	/// Summary description for Checkbox.
	/// </summary>
	public class AppCheckBox : CheckBox, IGroupable, IDisposable
	{
		private bool _isSelected = false;
		private string _groupName = null;
		private bool _tabStop = true;
		private int _tabIndex;

		////------------------------------------------------------------------
		////	Protected events.
		////------------------------------------------------------------------
		protected override void OnClick(EventArgs e)
		{
			// Selected is updated before base.OnClick raises Click, so Click handlers already see
			// the group updated.
			this.Selected = true;
			base.OnClick(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			this.Selected = true;
			base.OnGotFocus (e);
		}

		////------------------------------------------------------------------
		////	Public properties from IGroupable.
		////------------------------------------------------------------------
		public bool Selected
		{
			get { return _isSelected; }
			set 
			{ 
				_isSelected = value;
				IGroupable[] grpCtrls;
				
				if(_isSelected)
				{
					grpCtrls = GroupingManager.GetControlsInGroup(_groupName);
					foreach(IGroupable g in grpCtrls)
						if(g.Selected && (! g.Equals(this)))
							g.Selected = false;

				}
				this.Refresh();
			}
		}

		public string Group
		{
			get { return _groupName; }
			set 
			{ 
				// Leaves the old group before joining the new one; null only leaves.
				if(_groupName != null)
					GroupingManager.RemoveFromGroup(_groupName, this);

				_groupName = value;

				if(_groupName != null)
					GroupingManager.AddToGroup(_groupName, this);
			}
		}

		public void Select()
		{
			this.Selected = true;
			this.Focus();
		}

		public bool TabStop
		{
			get { return _tabStop; }
			set { _tabStop = value; }
		}
		
		public int TabIndex 
		{
			get { return _tabIndex; }
			set { _tabIndex = value; }
		}

		/// <summary>
		/// Reached only through an IDisposable reference; it forwards to the base Dispose.
		/// </summary>
		void IDisposable.Dispose()
		{
			base.Dispose();
		}
	}
}

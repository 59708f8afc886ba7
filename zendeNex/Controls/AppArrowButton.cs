/*
 * Paints a green triangular button that points left or right and outlines itself in blue while
 * pressed. It also belongs to a named selection group kept by GroupingManager. Making it Selected
 * clears Selected on every other selected member of that group, and changing Group moves its
 * registration.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace zendeNex.Controls
{
	/// <summary>
	/// Summary description for ArrowButton.
	/// </summary>
	internal class AppArrowButton : Control, IGroupable
	{
		////------------------------------------------------------------------
		////	Private fields.
		////------------------------------------------------------------------
		private static Brush _BGBrush = 
			new SolidBrush(Color.FromArgb(123, 190, 71));
		private static Pen _SelectPen = 
			new Pen(Color.FromArgb(90, 141, 192));

		private Point[] _pathPoints = new Point[3];
		private ButtonDirections _buttonDirection = ButtonDirections.Left;
		private bool _isSelected = false;
		private string _groupName = null;
		private bool _tabStop = true;
		private int _tabIndex;

		////------------------------------------------------------------------
		////	Public enums.
		////------------------------------------------------------------------
		public enum ButtonDirections : short
		{
			Left = 10,
			Right = 20
		}

		////------------------------------------------------------------------
		////	Public properties.
		////------------------------------------------------------------------
		public ButtonDirections ButtonDirection
		{
			get { return _buttonDirection; }
			set { _buttonDirection = value; }
		}

		////------------------------------------------------------------------
		////	Protected events.
		////------------------------------------------------------------------
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Press and release write the field directly instead of going through Selected.
			// Pressing therefore only outlines the arrow and leaves group peers alone.
			_isSelected = true;
			this.Invalidate();
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			_isSelected = false;
			this.Invalidate();
			base.OnMouseUp (e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// The triangle fills the control and points the button's way.
			int right = Width - 1, bottom = Height - 1;
			// Width 20 and Height 30 give right 19 and bottom 29. Left puts the tip at (0, 14)
			// with the base corners at x 19; Right puts the tip at (19, 14) with the base at x 0.
			int tip = (_buttonDirection == ButtonDirections.Left) ? 0 : right;
			_pathPoints[0] = new Point(right - tip, 0);
			_pathPoints[1] = new Point(tip, bottom / 2);
			_pathPoints[2] = new Point(right - tip, bottom);
			g.FillPolygon(_BGBrush, _pathPoints);
			
			if(_isSelected)
				g.DrawPolygon(_SelectPen, _pathPoints);		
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
					// Each selected peer is set to false, which skips this branch, so deselecting
					// never cascades further. Refresh then repaints at once instead of waiting as
					// Invalidate does.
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
				// Leaving the old group before joining the new one keeps the control in one group
				// at a time. Setting null just leaves.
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
	}
}

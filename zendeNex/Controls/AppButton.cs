/*
 * Draws a flat rectangular button with centred text in three looks: white with blue border and
 * text, solid blue with white text when selected, or gray when disabled. A click or gaining focus
 * makes it Selected. Through GroupingManager that clears every other selected member of the same
 * named group, so one button per group stays highlighted. OnResize sets the inset rectangle that
 * OnPaint draws into.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace zendeNex.Controls
{
	/// <summary>
	/// Summary description for AppButton.
	/// </summary>
	internal class AppButton : Control, IGroupable
	{
		////------------------------------------------------------------------
		////	Private fields.
		////------------------------------------------------------------------
		private static Pen _BorderPen = 
			new Pen(Color.FromArgb(0, 30, 163));
		private static Pen _SelectedBorderPen = 
			new Pen(Color.FromArgb(90, 141, 192));
		private static Pen _DisabledPen = 
			new Pen(Color.Gray);
		private static Brush _FillBrush = 
			new SolidBrush(Color.White);
		private static Brush _SelectedFillBrush = 
			new SolidBrush(Color.FromArgb(0, 30, 163));
		private static Brush _DisabledBrush = 
			new SolidBrush(Color.Gray);
		private static Font _TextFont = 
			new Font("Tahoma", 8, FontStyle.Regular, GraphicsUnit.Point);
		private static Brush _TextBrush = 
			new SolidBrush(Color.FromArgb(0, 30, 163));
		private static Brush _SelectedTextBrush = 
			new SolidBrush(Color.White);

		private Rectangle _drawRect;
		private string _buttonText = "";
		private bool _isSelected = false;
		private string _groupName = null;
		private bool _tabStop = true;
		private int _tabIndex;

		////------------------------------------------------------------------
		////	Public properties.
		////------------------------------------------------------------------
		public string ButtonText
		{
			get { return _buttonText; }
			set { _buttonText = value; Invalidate(); }
		}

		////------------------------------------------------------------------
		////	Protected events.
		////------------------------------------------------------------------
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			// Measured with _TextFont, the font the text is drawn with.
			SizeF stringSize = g.MeasureString(_buttonText, _TextFont);
			// Both sizes are truncated to int and passed through LayoutManager.DPIScaleReverse
			// before centring.
			stringSize.Width = LayoutManager.DPIScaleReverse((int) stringSize.Width);
			stringSize.Height = LayoutManager.DPIScaleReverse((int) stringSize.Height);

			// Centres the text in _drawRect, shifted one pixel right. A 92 by 22 rect at (4, 4)
			// and text of 40 by 14 give xPos (92 - 40) / 2 + 4 + 1 = 31 and yPos (22 - 14) / 2 + 4
			// = 8.
			int xPos = (int) ((_drawRect.Width - stringSize.Width) / 2) + _drawRect.X + 1;
			int yPos = (int) ((_drawRect.Height - stringSize.Height) / 2) + _drawRect.Y;
				
			// The disabled look is chosen whatever the value of _isSelected.
			if(this.Enabled)
			{
				if(! _isSelected)
				{
					g.FillRectangle(_FillBrush, _drawRect);
					g.DrawRectangle(_BorderPen, _drawRect);
					g.DrawString(_buttonText, _TextFont, _TextBrush,
						xPos, yPos);
				}
				else {
					g.FillRectangle(_SelectedFillBrush, _drawRect);
					g.DrawRectangle(_SelectedBorderPen, _drawRect);
					g.DrawString(_buttonText, _TextFont, _SelectedTextBrush,
						xPos, yPos);
				}
			}
			else {
				g.FillRectangle(_FillBrush, _drawRect);
				g.DrawRectangle(_DisabledPen, _drawRect);
				g.DrawString(_buttonText, _TextFont, _DisabledBrush,
					xPos, yPos);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			_drawRect = this.ClientRectangle;
			// Inflate(-4, -4) removes four pixels on each side. A 100 by 30 client area becomes
			// (4, 4, 92, 22), leaving a margin around the border.
			_drawRect.Inflate(-4, -4);
		}

		protected override void OnClick(EventArgs e)
		{
			this.Selected = true;
			base.OnClick(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// Tabbing into the button therefore selects it just as a click does.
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
				// Setting false only clears this control and repaints it; the group is not
				// touched.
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
				if(_groupName != null)
					GroupingManager.RemoveFromGroup(_groupName, this);

				_groupName = value;

				if(_groupName != null)
					GroupingManager.AddToGroup(_groupName, this);
			}
		}

		public void Select()
		{
			// Focus may raise OnGotFocus, which sets Selected once more. By then no peer is
			// selected, so it only repaints.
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

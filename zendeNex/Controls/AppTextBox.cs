/*
 * Draws a bordered, groupable text field from a hidden TextBox and a Label laid over it. The label
 * shows the text while the control is idle; gaining focus swaps in the TextBox for editing, and
 * losing focus copies the text back to the label. Selecting one control deselects the other
 * selected members of its group through GroupingManager, and a selected control paints itself
 * light blue. While _isFirstKey is set, the text is treated as tip text and is cleared, with its
 * color reset, on the first focus, keystroke or text change. Text, Font and ForeColor are read
 * from the TextBox and written to both inner controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace zendeNex.Controls
{
	public class AppTextBox : System.Windows.Forms.Control, IGroupable, IDisposable
	{
		/// <summary>
		/// Only AppTextBox(false) starts without tip text. The field initializer sets _isFirstKey
		/// to true, so the parameterless constructor also starts with it set.
		/// </summary>
		public AppTextBox(bool hasTipText) : this()
		{
			_isFirstKey = hasTipText;
		}
		public AppTextBox()
		{
			// Font and ForeColor are inherited from the parent on this runtime: left unset, the
			// inner controls would ask this control, which asks them back.
			_textBox.Font = _textLabel.Font = Control.DefaultFont;
			_textBox.ForeColor = _textLabel.ForeColor = SystemColors.WindowText;
			Controls.Add(_textBox);
			Controls.Add(_textLabel);
			_textBox.Visible = false;
			_textLabel.Visible = true;
			_textLabel.Text = "";
			// This is captured before ForeColor is set to dark blue, so clearing the tip text
			// restores the system window-text color rather than the dark blue.
			_cachedForeColor = _textBox.ForeColor;
			this.Font = new Font("Tahoma", 8, FontStyle.Regular);
			this.ForeColor = _DarkBlue;
			_textBox.LostFocus  += new EventHandler(_textBox_LostFocus);
			_textBox.KeyDown  += new KeyEventHandler(_textBox_KeyDown);
			_textBox.KeyUp += new KeyEventHandler(_textBox_KeyUp);
			_textBox.TextChanged += new EventHandler(_textBox_TextChanged);
			// A tap on the label is this control's: on the device a label lets taps through.
			_textLabel.Click += new EventHandler(_textLabel_Click);
        }

		private void _textLabel_Click(object sender, EventArgs e)
		{
			OnClick(e);
		}

		/// <summary>
		/// This is an explicit implementation, so it runs only when called through IDisposable, and
		/// it forwards to Control.Dispose.
		/// </summary>
		void IDisposable.Dispose()
		{
			base.Dispose();
		}
		public override Color ForeColor
		{
			get
			{
				return _textBox.ForeColor;
			}
			set
			{
				_textBox.ForeColor = value;
				_textLabel.ForeColor = value;
			}
		}
		public override String Text
		{
			get
			{
				return _textBox.Text;
			}
			set
			{
				_textBox.Text = value;
				_textLabel.Text = value;
			}
		}
		public override Font Font
		{
			get
			{
				return _textBox.Font;
			}
			set
			{
				_textBox.Font = value;
				_textLabel.Font = value;
			}
		}
		public int SelectionStart
		{
			get
			{
				return _textBox.SelectionStart;
			}
			set
			{
				_textBox.SelectionStart = value;
			}
		}
		/// <summary>
		/// Maps the border rectangle into the parent's coordinates. It needs a Parent, because
		/// Parent is dereferenced.
		/// </summary>
		public Rectangle BorderRect
		{
			get
			{
				Rectangle theRect = RectangleToScreen(_textBoxBorderRect);
				return Parent.RectangleToClient(theRect);
			}
		}
		/// <summary>
		/// The TextBox's client area starts at 0,0. Offsetting it by 1,1 lines it up with the
		/// TextBox, which OnResize places at 1,1.
		/// </summary>
		private Rectangle _textBoxBorderRect
		{
			get
			{
				Rectangle theRect = _textBox.ClientRectangle;
				theRect.Offset(1, 1);
				return theRect;
			}
		}
		/// <summary>
		/// _isFirstKey is cleared before the text is emptied, because emptying the text raises
		/// TextChanged, which calls back here and must find nothing left to do. A disabled control
		/// keeps its tip text.
		/// </summary>
		private void DoFirstKeyDown()
		{
			if ((_isFirstKey == true) && Enabled)
			{
				_isFirstKey = false;
				_textBox.Text = "";
				_textBox.ForeColor = _cachedForeColor;
			}
		}

		/// <summary>
		/// A click on an unselected control is handled as gaining focus, so tapping the label
		/// starts editing.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (Selected == false)
				OnGotFocus(e);
		}
		/// <summary>
		/// The TextBox is inset 1 pixel on each side, inside the border. The label starts at 2,2
		/// and is 5 pixels smaller each way, so in a 100 by 20 control it is 95 by 15.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			_textBox.Location = new Point(1, 1);
			_textBox.Size = new Size(Width - 2, Height - 2);
			_textLabel.Location = new Point(2, 2);
			_textLabel.Size = new Size(Width - 5, Height - 5);
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			if (_isSelected)
				e.Graphics.FillRectangle(_SelectedBrush, ClientRectangle);
			else
			{
				e.Graphics.FillRectangle(_WhiteBrush, ClientRectangle);
				e.Graphics.DrawRectangle(_BorderPen, _textBoxBorderRect);
			}
		}
		/// <summary>
		/// The control selects and repaints first, then clears any tip text, then hides the label
		/// and focuses the inner TextBox, which takes over key input.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Selected = true;
			DoFirstKeyDown();
			Refresh();
			_textLabel.Visible = false;
			_textBox.Visible = true;
			_textBox.Focus();
		}
		private void _textBox_LostFocus(object sender, System.EventArgs e)
		{
			_textLabel.Text = Text;
			_textBox.Visible = false;
			_textLabel.Visible = true;
			Selected = false;
			Refresh();
		}
		private void _textBox_TextChanged(object sender, System.EventArgs e)
		{
			DoFirstKeyDown();
		}
        /// <summary>
        /// When text is present, it is saved around DoFirstKeyDown. A still-set tip flag is then
        /// dropped and the color reset, while the text itself stays.
        /// </summary>
        private void _textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (AppGlobal.IsNullOrEmpty(Text) == false)
            {
                String storeStr = Text;
                DoFirstKeyDown();
                Text = storeStr;
            }
            OnKeyDown(e);
        }
        private void _textBox_KeyUp(object sender, KeyEventArgs e)
        {
            OnKeyUp(e);
        }

		public bool Selected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// Setting true deselects every other selected member of the same group, and every
				// set repaints.
				_isSelected = value;
				if (_isSelected)
				{
					IGroupable[] grpArray = GroupingManager.GetControlsInGroup(_groupName);
					foreach (IGroupable grp in grpArray)
						if (grp.Selected && (grp.Equals(this) == false))
							grp.Selected = false;
				}
				Refresh();
			}
		}

		public string Group
		{
			get
			{
				return _groupName;
			}
			// Leaves the old group before joining the new one; null means no group.
			set
			{
				if (_groupName != null)
					GroupingManager.RemoveFromGroup(_groupName, this);
				_groupName = value;
				if (_groupName != null)
					GroupingManager.AddToGroup(_groupName, this);
			}
		}
		public new void Select()
		{
			Selected = true;
			Focus();
		}
		private TextBox _textBox = new TextBox();
		private Label _textLabel = new Label();
		private bool _isSelected = false;
		private string _groupName = null;
		private static Pen _BorderPen = new Pen(Color.Black);
		private static Color _DarkBlue = Color.FromArgb(15,81,125);
		private static Color _LightBlue = Color.FromArgb(90, 141, 192);
		private static SolidBrush _SelectedBrush = new SolidBrush(_LightBlue);
		private static SolidBrush _WhiteBrush = new SolidBrush(Color.White);
		private Color _cachedForeColor;

		private bool _isFirstKey = true;
		/// <summary>
		/// TabStop and TabIndex are hidden, not overridden, and only kept in fields; these setters
		/// don't change the base Control values.
		/// </summary>
		public new bool TabStop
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
		private bool _tabStop = true;
		public new int TabIndex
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
		private int _tabIndex;
	}
}

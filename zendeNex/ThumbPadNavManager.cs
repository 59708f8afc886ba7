using System;
using System.Collections;
using System.Windows.Forms;

namespace zendeNex
{
	/// <summary>
	/// Thumb pad navigation for a dialog. It hooks the key-up of the controls it is given, as they
	/// are when it is made. KeyUpPre runs first and a key it marks handled goes no further; then Up
	/// and Down move the selection between the IGroupable tab stops in TabIndex order; KeyUp runs
	/// last. The dialogs number their tab stops from the bottom of the screen up, so Down steps to
	/// the next lower TabIndex and Up to the next higher one.
	/// </summary>
	public class ThumbPadNavManager : IDisposable
	{
		public event KeyEventHandler KeyUpPre;
		public event KeyEventHandler KeyUp;

		private ArrayList _controls = new ArrayList();

		public ThumbPadNavManager(Control theHost) : this(theHost, theHost.Controls)
		{
		}

		public ThumbPadNavManager(Control theOwner, Control.ControlCollection theControls)
		{
			foreach (Control c in theControls)
			{
				c.KeyUp += new KeyEventHandler(control_KeyUp);
				_controls.Add(c);
			}
		}

		/// <summary>
		/// Selects the tab stop with the next lower TabIndex, wrapping to the highest.
		/// </summary>
		public void SelectTabStopControlDown()
		{
			SelectTabStop(-1);
		}

		/// <summary>
		/// Selects the tab stop with the next higher TabIndex, wrapping to the lowest.
		/// </summary>
		public void SelectTabStopControlUp()
		{
			SelectTabStop(1);
		}

		public void Dispose()
		{
			foreach (Control c in _controls)
				c.KeyUp -= new KeyEventHandler(control_KeyUp);
			_controls.Clear();
		}

		private void SelectTabStop(int step)
		{
			SortedList tabStops = new SortedList();
			foreach (Control c in _controls)
			{
				IGroupable g = c as IGroupable;
				if (g != null && g.TabStop && c.Enabled && c.Visible && !tabStops.ContainsKey(g.TabIndex))
					tabStops.Add(g.TabIndex, g);
			}
			if (tabStops.Count < 1)
				return;

			int current = -1;
			for (int i = 0; i < tabStops.Count; i++)
				if (((IGroupable)tabStops.GetByIndex(i)).Selected || ((Control)tabStops.GetByIndex(i)).Focused)
					current = i;

			int next = (current < 0) ? 0 : (current + step + tabStops.Count) % tabStops.Count;
			((IGroupable)tabStops.GetByIndex(next)).Select();
		}

		private void control_KeyUp(object sender, KeyEventArgs e)
		{
			if (KeyUpPre != null)
				KeyUpPre(sender, e);
			if (e.Handled)
				return;

			if (e.KeyCode == Keys.Down)
				SelectTabStopControlDown();
			else if (e.KeyCode == Keys.Up)
				SelectTabStopControlUp();

			if (KeyUp != null)
				KeyUp(sender, e);
		}
	}
}

/*
 * Draws a static light gray box with a black border, with the words Add, Page and Here stacked in
 * its middle. OnResize caches the rectangle that OnPaint fills and outlines.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace zendeNex.Controls
{
	/// <summary>
	/// Summary description for AppAddPagePanel.
	/// </summary>
	public class AppAddPagePanel : System.Windows.Forms.Control
	{
		////------------------------------------------------------------------
		//// Private fields.
		////------------------------------------------------------------------
		private static Brush _FillBrush = 
			new SolidBrush(Color.LightGray);
		private static Pen _BorderPen = 
			new Pen(Color.Black);
		private static Font _TextFont = 
			new Font("Tahoma", 10, FontStyle.Regular, GraphicsUnit.Point);
		private static Brush _TextBrush = 
			new SolidBrush(Color.Black);

		private Rectangle _paintRect;

		////------------------------------------------------------------------
		////	Protected events.
		////------------------------------------------------------------------
		protected override void OnPaint(PaintEventArgs pe)
		{
			Graphics g = pe.Graphics;
			g.FillRectangle(_FillBrush, _paintRect);
			g.DrawRectangle(_BorderPen, _paintRect);
			
			// Output Add, Page, Here over three lines.
			SizeF stringSize = g.MeasureString("Add", _TextFont);
			Rectangle drawRect = new Rectangle(0, 0, this.Width, 
				(int) stringSize.Height);
			// Centres the three lines as a block. With a line height of 16 and a control height of
			// 100, Y is (100 - 48) / 2 = 26, then 42 and 58.
			drawRect.Y = (this.Height - (drawRect.Height * 3)) / 2;

			g.DrawString("Add", _TextFont, _TextBrush, drawRect);

			drawRect.Y += (int) stringSize.Height;
			g.DrawString("Page", _TextFont, _TextBrush, drawRect);

			drawRect.Y += (int) stringSize.Height;
			g.DrawString("Here", _TextFont, _TextBrush, drawRect);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			_paintRect = this.ClientRectangle;
			// DrawRectangle covers Width + 1 pixels, so the one-pixel shrink keeps the right and
			// bottom border inside the client area.
			_paintRect.Width -= 1;
			_paintRect.Height -= 1;
		}
	}
}

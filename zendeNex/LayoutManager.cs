using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace zendeNex
{
	/// <summary>
	/// Summary description for LayoutManager.
	/// </summary>
	public class LayoutManager
	{
		#region Public members
		/// <summary>
		/// Convenience class for how to anchor a control
		/// </summary>
		public class AnchorSides
		{
			public bool Left	= false;
			public bool Right	= false;
			public bool Top		= false;
			public bool Bottom	= false;

			/// <summary>
			/// int.MinValue marks an offset as not supplied. AddAnchoredControl then replaces it
			/// with the control's current distance from that edge.
			/// </summary>
			public int OffsetLeft	= int.MinValue;
			public int OffsetRight	= int.MinValue;
			public int OffsetTop	= int.MinValue;
			public int OffsetBottom	= int.MinValue;

			public AnchorSides(bool bLeft, bool bRight, bool bTop, bool bBottom)
			{
				this.Left	= bLeft;
				this.Right	= bRight;
				this.Top	= bTop;
				this.Bottom	= bBottom;
			}
		}
		#endregion

		#region Private members
		private Control _hostControl			= null;
		private ArrayList _anchoredControls		= new ArrayList();
		private ArrayList _centeredControls		= new ArrayList();
		#endregion


		#region Constructor / Public methods

		public LayoutManager(Control hostControl)
		{
			_hostControl = hostControl;

			// Register for event(s)
			_hostControl.Resize += new EventHandler(_hostControl_Resize);
		}

		/// <summary>
		/// Scales a single source number into the desired DPI using the device's DPI
		/// See "Programming for the Pocket PC and Windows, Ch.9: Using Fonts and Text" for a description of DPI
		/// </summary>
		/// <param name="srcValue">Source value that will be scaled to the current device DPI</param>
		/// <returns>A number multiplied by the DPI scale factor of the device, rounded up</returns>
		static public int DPIScale(int srcValue)
		{
			// Bail if DPI is normal
			if(_DPIScaleFactor == 1)
				return srcValue;

			// Ceiling rounds up. For example, 10 at 192 DPI (factor 2.0) gives 20, and 7 at 131
			// DPI (about 1.365) gives 9.56, which becomes 10.
			float preRound = srcValue * _DPIScaleFactor;
			return (int)(Math.Ceiling(preRound));
		}
		/// <summary>
		/// De-Scales a single source number using the device's reverse DPI
		/// See "Programming for the Pocket PC and Windows, Ch.9: Using Fonts and Text" for a description of DPI
		/// </summary>
		/// <param name="srcValue">Source value that will be reverse scaled to the current device DPI</param>
		/// <returns>A number divided by the DPI of the device with rounding</returns>
		static public int DPIScaleReverse(int srcValue)
		{
			// Bail if DPI is normal
			if(_DPIScaleFactor == 1)
				return srcValue;

			float preRound = srcValue / _DPIScaleFactor;
			// This also rounds up, so a round trip can grow by one. For example, 10 at a factor of
			// 1.365 gives 7.33, which becomes 8.
			return (int)(Math.Ceiling(preRound));
		}

		/// <summary>
		/// Interface to add an anchored control. The anchor sides determine
		/// which sides of the destination host form are to be used as anchor points.
		/// Bypassing LayoutManager and using the Control.Anchor property directly
		/// woule be simpler but is prevent from doing such things as holding
		/// the control far from the screen edge. The Control.Anchor property
		/// imnplies that the control fully fills the form and thus holds it at 
		/// zero distance from the screen edge.
		/// </summary>
		/// <param name="anchorControl">Control to be anchored.</param>
		/// <param name="anchorSides">Structure that contains anchoring information. If the OffsetXXXXX members are not supplied then a basic set up is assumed.</param>
		public void AddAnchoredControl(Control anchorControl, AnchorSides anchorSides)
		{
			AppGlobal.LogDebug("AddAnchoredControl()");
			// Offsets are taken from the control's position at the time it is registered, so
			// register after the initial layout.
			if(anchorSides.OffsetLeft   == int.MinValue) anchorSides.OffsetLeft   = anchorControl.Left;
			if(anchorSides.OffsetRight  == int.MinValue) anchorSides.OffsetRight  = _hostControl.Right  - anchorControl.Right;
			if(anchorSides.OffsetTop    == int.MinValue) anchorSides.OffsetTop    = anchorControl.Top;
			if(anchorSides.OffsetBottom == int.MinValue) anchorSides.OffsetBottom = _hostControl.Bottom - anchorControl.Bottom;

			_anchoredControls.Add(new AnchoredControl(anchorControl, anchorSides));
		}
		
		public void AddCenteredControl(Control centeredControl, bool centerHorizontal, bool centerVertical)
		{
			AppGlobal.LogDebug("AddCenteredControl()");
			_centeredControls.Add(new CenteredControl(centeredControl, centerHorizontal, centerVertical));
		}

		public void ProcessControls()
		{
			AppGlobal.LogDebug("ProcessControls()");
			int currentRight = 0; // Where the right side of the anchored control is
			int rightChange  = 0; // Difference between currentRight and OffsetRight
			int offsetWidth  = 0; // Revised offset for manipulating control's width
			int currentBottom;
			int bottomChange;
			int offsetHeight;

			// Process anchored controls
			foreach(AnchoredControl ac in _anchoredControls)
			{
				// Horizontal
				if(ac.theSides.Left)
				{
					ac.theControl.Left = ac.theSides.OffsetLeft;

					if(ac.theSides.Right)
					{
						// The width grows or shrinks by the change in the right-hand gap. For
						// example, a saved gap of 10 and a current gap of 30 makes the control 20
						// wider.
						currentRight = _hostControl.Right - ac.theControl.Right;
						rightChange  = currentRight - ac.theSides.OffsetRight;
						offsetWidth  = ac.theControl.Width + rightChange;

						ac.theControl.Width = offsetWidth;
					}
				}
				else if(ac.theSides.Right)
				{
					// A right-only anchor keeps the width and moves the control so the right gap
					// stays at OffsetRight.
					ac.theControl.Location = new Point(_hostControl.Right - ac.theSides.OffsetRight - ac.theControl.Width, ac.theControl.Location.Y);
				}


				// Vertical
				if(ac.theSides.Top)
				{
					ac.theControl.Top = ac.theSides.OffsetTop;

					if(ac.theSides.Bottom)
					{
						// Same as horizontal. The height changes by the difference between the
						// current and saved bottom gaps.
						currentBottom = _hostControl.Bottom - ac.theControl.Bottom;
						bottomChange  = currentBottom - ac.theSides.OffsetBottom;
						offsetHeight  = ac.theControl.Height + bottomChange;

						ac.theControl.Height = offsetHeight;
					}
				}
				else if(ac.theSides.Bottom)
				{
					ac.theControl.Location = new Point(ac.theControl.Location.X, _hostControl.Bottom - ac.theSides.OffsetBottom - ac.theControl.Height);
				}
			}

			// Process centered controls
			int LocX, LocY;
			foreach(CenteredControl cc in _centeredControls)
			{
				LocX = cc.theControl.Location.X;
				LocY = cc.theControl.Location.Y;

				// Integer halving. For example, host width 240 and control width 200 gives X = 20.
				// A control larger than the host gets a negative coordinate.
				if(cc.hCenter) LocX = (_hostControl.Width - cc.theControl.Width) / 2;
				if(cc.vCenter) LocY = (_hostControl.Height - cc.theControl.Height) / 2;

				cc.theControl.Location = new System.Drawing.Point(LocX, LocY);
			}
		}

		#endregion

		#region Event handlers
		/// <summary>
		/// Every host resize re-applies all registered anchors and centring.
		/// </summary>
		private void _hostControl_Resize(object sender, System.EventArgs e)
		{
			ProcessControls();
		}
		#endregion

		#region Internal class defn

		// Internal class to tidy associations of anchored controls
		private class AnchoredControl
		{
			public Control theControl		= null;
			public AnchorSides theSides		= null;

			public AnchoredControl(Control anchorControl, AnchorSides anchorSides)
			{
				this.theControl = anchorControl;
				this.theSides = anchorSides;
			}
		}
		// Internal class to tidy associations of centered controls
		private class CenteredControl
		{
			public Control theControl	= null;
			public bool hCenter			= false;
			public bool vCenter			= false;

			public CenteredControl(Control anchorControl, bool centerHorizontal, bool centerVertical)
			{
				this.theControl = anchorControl;
				this.hCenter = centerHorizontal;
				this.vCenter = centerVertical;
			}
		}
		#endregion



		#region Unmanaged functions
		[DllImport("coredll.dll", SetLastError=true)]
		internal static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
		#endregion

		#region Unmanaged constants
		const int LOGPIXELSX = 88;
		#endregion

		/// <summary>
		/// These are computed once per process when the type initialises. 96 DPI is the unit scale,
		/// so 192 DPI gives 2.0.
		/// </summary>
		static private int _DPI					= GetDeviceCaps(IntPtr.Zero, LOGPIXELSX);
		static private float _DPIScaleFactor	= _DPI/96f;
	}
}

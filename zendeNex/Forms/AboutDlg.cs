using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


/*****************************************************************************
*
*****************************************************************************/
namespace zendeNex.Forms {
	/// <summary>
	/// Shows the version, copyright and remaining trial days.
	/// </summary>
	public class AboutDlg : System.Windows.Forms.Form, IDisposable {
		#region Private members
		/// <summary>
		/// Keypad navigation helper built in the constructor; Dispose releases it and nulls the
		/// field, so a second Dispose skips it.
		/// </summary>
		private ThumbPadNavManager	_thumbPadNav = null;
		private LayoutManager		_layoutManager = null;
		private System.Windows.Forms.PictureBox _theLogo = null;
		/// <summary>
		/// True from construction until the first select-timer tick; while set, the Close button's
		/// click and Enter handlers return without closing.
		/// </summary>
		private bool					_bLoadBlock = true;
		private System.Windows.Forms.Label label_Version;
		private System.Windows.Forms.Label label_zendeNexInc;
		/// <summary>
		/// Invisible, disabled placeholder whose location and size CustomControlInit copies onto
		/// button_Close.
		/// </summary>
		private System.Windows.Forms.Panel panel_CloseBtnLoc;
		private System.Windows.Forms.Label label_Copyright;
		private System.Windows.Forms.Label label_TrialDaysLeft;

		private zendeNex.Controls.AppButton button_Close;
		/// <summary>
		/// Passed by ref to Win32WindowManager both on activation and on closing, so both calls
		/// work on the same stored handle.
		/// </summary>
		private IntPtr				_hWnd = IntPtr.Zero;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="AboutDlg"/> class.
		/// </summary>
		public AboutDlg() {
			// Must run first, because CustomControlInit and the text assignments below read
			// controls it creates.
			InitializeComponent();

			/*************************************************************
				Localize all text
			*************************************************************/
			this.Text = Properties.BuildConfig.UI_WindowTitle;
			// Replaces the designer placeholder text with the real version string.
			this.label_Version.Text = ("Version " + AppGlobal.GetVersionString());
			this.label_Copyright.Text = Properties.UIStrings.AboutDlg_Copyright;
			this.label_zendeNexInc.Text = Properties.UIStrings.AboutDlg_CompanyName;

			if (AppGlobal.IsTrial)
			{
				// The first-run moment is stored as a string of DateTime ticks; when it is null or
				// empty, the label keeps its empty designer text.
				String str = ConfigManager.GetFirstRunTicksStr();

				if (!AppGlobal.IsNullOrEmpty(str))
				{
					DateTime firstRun = new DateTime(Convert.ToInt64(str));
					TimeSpan  timeSpan = DateTime.Now - firstRun;
					// Counts whole days only: a first run 12 days and 20 hours ago gives
					// timeSpan.Days = 12, so 30 - 12 = 18.
					int totalDays = 30 - timeSpan.Days;

					String sOut = Properties.UIStrings.TrialDaysLeft;
					// The localized string carries a {days} token; only that token is swapped for
					// the count, and the surrounding text is kept.
					sOut = sOut.Replace("{days}", (totalDays.ToString()));

					this.label_TrialDaysLeft.Text = sOut;
				}
			}


			// Creates button_Close, so it must come before the Group assignment and layout calls
			// below, which read that field.
			CustomControlInit();
			this.Menu = new zendeNex.Controls.AppMainMenu( MainMenuSuppressTypes.AppSelect | MainMenuSuppressTypes.ExitApp );

			_theLogo = AppGlobal.Logo;
			// AppGlobal.Logo makes a new PictureBox with its own bitmap on every read, so this
			// dialog owns it and disposes it with its other controls.
			this.Controls.Add(_theLogo);

			/*************************************************************
				Instantiate thumbpad helper class
			*************************************************************/
			_thumbPadNav = new ThumbPadNavManager(this);


			// Joins the button to the AboutDlg group, the name Dispose passes to ClearGroup.
			button_Close.Group = "AboutDlg";

			_layoutManager = new LayoutManager(this);
			_layoutManager.AddCenteredControl(_theLogo, true, false);
			_layoutManager.AddCenteredControl(button_Close, true, false);

			// One AnchorSides value with zero left and right offsets is shared by all four labels,
			// so they are anchored identically.
			LayoutManager.AnchorSides sides = new LayoutManager.AnchorSides(true, true, false, false);
			sides.OffsetLeft = 0;
			sides.OffsetRight = 0;
			_layoutManager.AddAnchoredControl(this.label_Copyright, sides);
			_layoutManager.AddAnchoredControl(this.label_zendeNexInc, sides);
			_layoutManager.AddAnchoredControl(this.label_TrialDaysLeft, sides);
			_layoutManager.AddAnchoredControl(this.label_Version, sides);

			label_Version.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_zendeNexInc.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_Copyright.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_TrialDaysLeft.Font = new Font("Tahoma", 9F, FontStyle.Regular);
		}

		/***********************************************************************
		*	void IDisposable.Dispose()
		*
		*	Clears the control group and releases the thumbpad helper
		*
		*
		************************************************************************/
		void IDisposable.Dispose() {

			// Runs only when the form is disposed through an IDisposable reference. It clears the
			// same group name the constructor gave button_Close, then releases the helper, and
			// base.Dispose() runs last.
			GroupingManager.ClearGroup("AboutDlg");

			if (_thumbPadNav != null)
			{
				_thumbPadNav.Dispose();
				_thumbPadNav = null;
			}

			base.Dispose();
		}


		/***********************************************************************
		*	void OnClosing(CancelEventArgs e)
		*
		*	Overrides base. Resets the win32 window pointer
		*
		*
		************************************************************************/
		protected override void OnClosing(CancelEventArgs e) {
			base.OnClosing(e);

			// Pairs with EnterWindowChain in OnActivated; both take _hWnd by reference.
			Win32WindowManager.RemoveWindow(ref _hWnd);
		}


		/***********************************************************************
		*	void OnClosed(EventArgs e)
		*
		*	Overrides base. Activates the main window
		*
		*
		************************************************************************/
		protected override void OnClosed(EventArgs e) {
			base.OnClosed(e);

			Win32WindowManager.ActivateMainWindow();

		}

		/***********************************************************************
		*	void OnActivated(EventArgs e)
		*
		*	Overrides base
		*
		*	Registers for this window with the Win32WindowManager
		*
		************************************************************************/
		protected override void OnActivated(EventArgs e) {
			base.OnActivated(e);

			// OnActivated runs on every activation, so this registration and a new timer repeat
			// each time the form is activated again; after the first tick, _bLoadBlock stays
			// false.
			Win32WindowManager.EnterWindowChain(ref _hWnd);

			//WindowsCEBug: We need to delay a bit b4 we select the
			//control intially.
			button_Close.Select();
			// Each timer detaches its handler, stops and disposes itself on its first tick, so it
			// fires once.
			System.Windows.Forms.Timer defaultSelectTimer = new System.Windows.Forms.Timer();
			defaultSelectTimer.Interval = 500;
			defaultSelectTimer.Tick += new EventHandler(this.defaultSelectTimer_Tick);
			defaultSelectTimer.Enabled = true;

		}

		/***********************************************************************
		*	void defaultSelectTimer_Tick(object sender, EventArgs e)
		*
		*	Selects the first control
		*
		************************************************************************/
		private void defaultSelectTimer_Tick(object sender, EventArgs e) {
			// Cleared before the timer is torn down; from here on the Close handlers act.
			_bLoadBlock = false;

			((System.Windows.Forms.Timer)sender).Tick -= new EventHandler(this.defaultSelectTimer_Tick);
			((System.Windows.Forms.Timer)sender).Enabled = false;
			((System.Windows.Forms.Timer)sender).Dispose();

			//WindowsCEBug: We need to delay a bit b4 we select the
			//control intially.
			button_Close.Select();
		}

		/***********************************************************************
		*	void button_Close_Click(object sender, EventArgs e)
		*
		*
		*
		************************************************************************/
		private void button_Close_Click(object sender, EventArgs e) {

			// Ignores clicks in the first 500 ms after activation.
			if (_bLoadBlock) return;

			// The result is set before Close, so it is already in place when the form closes.
			this.DialogResult = DialogResult.OK;
			Close();
		}

		/***********************************************************************
		*	void button_Close_KeyUp(object sender, KeyEventArgs e)
		*
		*
		*
		************************************************************************/
		private void button_Close_KeyUp(object sender, KeyEventArgs e) {

			if (_bLoadBlock) return;

			// Only Enter closes; any other key released on the button does nothing.
			if (e.KeyCode == Keys.Enter) {
				this.DialogResult = DialogResult.OK;
				Close();
			}

		}

		/***********************************************************************
		*	void CustomControlInit()
		*
		*
		*
		************************************************************************/
		private void CustomControlInit() {
			this.button_Close = new zendeNex.Controls.AppButton();
			// Both the placeholder and the button sit directly on the form, so the copied
			// coordinates share the same origin.
			button_Close.Location = panel_CloseBtnLoc.Location;
			button_Close.Size = panel_CloseBtnLoc.Size;
			button_Close.Text = "Close";
			button_Close.ButtonText = "Close";
			button_Close.TabIndex = 0;
			button_Close.Click += new EventHandler(this.button_Close_Click);
			button_Close.KeyUp += new KeyEventHandler(this.button_Close_KeyUp);

			this.Controls.Add(button_Close);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Windows Forms designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof (AboutDlg));
			this.label_Version = new System.Windows.Forms.Label();
			this.label_zendeNexInc = new System.Windows.Forms.Label();
			this.panel_CloseBtnLoc = new System.Windows.Forms.Panel();
			this.label_Copyright = new System.Windows.Forms.Label();
			this.label_TrialDaysLeft = new System.Windows.Forms.Label();
			// 
			// label_Version
			// 
			this.label_Version.ForeColor = System.Drawing.Color.FromArgb(((byte)(15)), ((byte)(81)), ((byte)(125)));
			this.label_Version.Location = new System.Drawing.Point(3, 46);
			this.label_Version.Size = new System.Drawing.Size(234, 20);
			this.label_Version.Text = "AppGlobal.GetVersionString()";
			this.label_Version.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label_zendeNexInc
			// 
			this.label_zendeNexInc.ForeColor = System.Drawing.Color.FromArgb(((byte)(15)), ((byte)(81)), ((byte)(125)));
			this.label_zendeNexInc.Location = new System.Drawing.Point(3, 85);
			this.label_zendeNexInc.Size = new System.Drawing.Size(234, 20);
			this.label_zendeNexInc.Text = "Strings.AboutDlg_CompanyName";
			this.label_zendeNexInc.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// panel_CloseBtnLoc
			// 
			this.panel_CloseBtnLoc.Enabled = false;
			this.panel_CloseBtnLoc.Location = new System.Drawing.Point(84, 144);
			this.panel_CloseBtnLoc.Size = new System.Drawing.Size(72, 28);
			this.panel_CloseBtnLoc.Visible = false;
			// 
			// label_Copyright
			// 
			this.label_Copyright.ForeColor = System.Drawing.Color.FromArgb(((byte)(15)), ((byte)(81)), ((byte)(125)));
			this.label_Copyright.Location = new System.Drawing.Point(3, 64);
			this.label_Copyright.Size = new System.Drawing.Size(234, 20);
			this.label_Copyright.Text = "Strings.AboutDlg_Copyright";
			this.label_Copyright.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label_TrialDaysLeft
			// 
			this.label_TrialDaysLeft.ForeColor = System.Drawing.Color.FromArgb(((byte)(15)), ((byte)(81)), ((byte)(125)));
			this.label_TrialDaysLeft.Location = new System.Drawing.Point(3, 113);
			this.label_TrialDaysLeft.Size = new System.Drawing.Size(234, 20);
			this.label_TrialDaysLeft.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// AboutDlg
			// 
			this.ClientSize = new System.Drawing.Size(240, 214);
			this.Controls.Add(this.label_TrialDaysLeft);
			this.Controls.Add(this.label_zendeNexInc);
			this.Controls.Add(this.panel_CloseBtnLoc);
			this.Controls.Add(this.label_Copyright);
			this.Controls.Add(this.label_Version);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		}
		#endregion
	}
}

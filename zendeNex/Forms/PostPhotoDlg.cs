/*
 * Shows a notice after a photo, with a Next button and a checkbox whose state is kept in the
 * HidePostPhotoDlg config value. The button and checkbox are custom controls placed over hidden
 * placeholder panels from the designer code, so InitializeComponent must run before
 * CustomControlInit. Each activation enters the Win32 window chain and starts a one-second timer,
 * and Next does nothing until the timer fires. Closing saves the checkbox state and removes the
 * window from the chain, and once closed the dialog brings the main window back to the front.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Xml.Xsl;
using zendeNex.Controls;
using zendeNex.Forms;
using zendeNex.Properties;

namespace zendeNex.Forms
{
	/// <summary>
	/// Summary description for PostPhotoDlg.
	/// </summary>
	public class PostPhotoDlg : System.Windows.Forms.Form
	{
		private ThumbPadNavManager	_thumbPadNav = null;
		private System.Windows.Forms.Panel panel_Border;
		private System.Windows.Forms.Panel panel_Body;
		private System.Windows.Forms.Panel panel_LocContinue;
		private System.Windows.Forms.Panel panel_LocStopShowing;
		private System.Windows.Forms.Label label_PostPhotoText;

		private LayoutManager  _layoutManager		= null;
		/// <summary>
		/// Starts true and is cleared by the first timer tick; nothing sets it back to true.
		/// </summary>
		private bool           _sendBlocked			= true;
		/// <summary>
		/// EnterWindowChain fills this handle and RemoveWindow clears it, both through ref.
		/// </summary>
		private IntPtr         _hWnd				= IntPtr.Zero;

		private AppButton button_Continue;
		private AppCheckBox checkBox_StopShowing;

		public PostPhotoDlg()
		{
			// Must run first, because CustomControlInit reads the placeholder panels and adds
			// controls to panel_Body.
			InitializeComponent();
			CustomControlInit();

			// Create main menu
			this.Menu = new AppMainMenu();

			// Initialize thumb pad nav manager
			_thumbPadNav = new ThumbPadNavManager(this, panel_Body.Controls);

			checkBox_StopShowing.Checked = false;
			// A missing or unparsable setting throws inside the try, which leaves the box
			// unchecked.
			try{checkBox_StopShowing.Checked = System.Boolean.Parse(ConfigManager.GetValue("HidePostPhotoDlg"));}
			catch{}

			this.Text = BuildConfig.UI_WindowTitle;
			label_PostPhotoText.Text = UIStrings.PostPhotoDlg_Info01;

			_layoutManager = new LayoutManager(this);
			// The border panel is re-centered on the form every time the form is resized.
			_layoutManager.AddCenteredControl(panel_Border, true, true);

			label_PostPhotoText.Font                             = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			checkBox_StopShowing.Font  = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
		}


		/// <summary>
		/// Dispose also clears every control group, not just this dialog's.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Clear every control group
			GroupingManager.ClearAllGroups();

			// Nulled after disposal so a second Dispose call skips it.
			if(_thumbPadNav != null)
			{
				_thumbPadNav.Dispose();
				_thumbPadNav = null;
			}

			base.Dispose(disposing);
		}


		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Store preferences
			ConfigManager.SetValue("HidePostPhotoDlg", this.checkBox_StopShowing.Checked.ToString());
			// Saved on every close, whatever the checkbox state is.
			ConfigManager.SaveConfigValues();

			base.OnClosing (e);
			// Remove Win32 window
			Win32WindowManager.RemoveWindow(ref _hWnd);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed (e);
			Win32WindowManager.ActivateMainWindow();
		}

		protected override void OnActivated(System.EventArgs e)
		{
			// Let base do its thing
			base.OnActivated (e);

			// Place window in Win32 Window chain
			Win32WindowManager.EnterWindowChain(ref _hWnd);

			// Give the dialog initial focus
			button_Continue.Select();

			//
			// Implement _sendBlocking
			//
			Timer sendBlockTimer = new Timer();
			// A new timer is created on every activation. Each one unhooks and disposes itself on
			// its first tick.
			sendBlockTimer.Interval = 1000;
			sendBlockTimer.Tick += new EventHandler(sendBlockTimer_Tick);
			sendBlockTimer.Enabled = true;
		}

		private void sendBlockTimer_Tick(object sender, System.EventArgs e)
		{
			_sendBlocked = false;
			((Timer)sender).Tick -= new EventHandler(sendBlockTimer_Tick);
			((Timer)sender).Enabled = false;
			((Timer)sender).Dispose();

			button_Continue.Select();
		}

		private void button_Continue_Click(object sender, System.EventArgs e)
		{
			if(_sendBlocked)
				return;

			this.Close();
		}

		private void button_Continue_KeyUp(object sender, KeyEventArgs e)
		{
			if(_sendBlocked)
				return;
			
			// Only the Enter key closes the dialog, and it acts on key release.
			if(e.KeyCode == Keys.Enter)
				this.Close();
		}

		private void CustomControlInit()
		{
			//
			// App checkbox
			//
			this.checkBox_StopShowing = new AppCheckBox();
			checkBox_StopShowing.BackColor  = System.Drawing.Color.White;
			checkBox_StopShowing.ForeColor  = System.Drawing.Color.FromArgb(((System.Byte)(123)), ((System.Byte)(190)), ((System.Byte)(71)));
			checkBox_StopShowing.Group      = "PostPhotoDlg";
			// The position and size come from a hidden placeholder panel, so moving that panel in
			// the designer moves this control.
			checkBox_StopShowing.Location   = panel_LocStopShowing.Location;
			checkBox_StopShowing.Size       = panel_LocStopShowing.Size;
			checkBox_StopShowing.TabIndex   = 1;
			checkBox_StopShowing.Text       = "Don't show alert again.";

			//
			// App button
			//
			this.button_Continue = new AppButton();
			button_Continue.BackColor   = System.Drawing.Color.White;
			button_Continue.ButtonText  = "Next";
			button_Continue.ForeColor   = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(81)), ((System.Byte)(125)));
			button_Continue.Group       = "PostPhotoDlg";
			button_Continue.Location    = panel_LocContinue.Location;
			button_Continue.Size        = panel_LocContinue.Size;
			button_Continue.Selected    = true;
			button_Continue.TabIndex    = 0;
			button_Continue.Text        = "Next";
			button_Continue.Click      += new System.EventHandler(this.button_Continue_Click);
			button_Continue.KeyUp      += new System.Windows.Forms.KeyEventHandler(this.button_Continue_KeyUp);

			//
			// Add controls to panel
			//
			this.panel_Body.Controls.Add(this.checkBox_StopShowing);
			this.panel_Body.Controls.Add(this.button_Continue);

		}


		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PostPhotoDlg));
			this.panel_Border = new System.Windows.Forms.Panel();
			this.panel_Body = new System.Windows.Forms.Panel();
			this.panel_LocContinue = new System.Windows.Forms.Panel();
			this.panel_LocStopShowing = new System.Windows.Forms.Panel();
			this.label_PostPhotoText = new System.Windows.Forms.Label();
			// 
			// panel_Border
			// 
			this.panel_Border.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(81)), ((System.Byte)(125)));
			this.panel_Border.Controls.Add(this.panel_Body);
			this.panel_Border.Location = new System.Drawing.Point(20, 4);
			this.panel_Border.Size = new System.Drawing.Size(200, 180);
			// 
			// panel_Body
			// 
			this.panel_Body.Controls.Add(this.panel_LocContinue);
			this.panel_Body.Controls.Add(this.panel_LocStopShowing);
			this.panel_Body.Controls.Add(this.label_PostPhotoText);
			this.panel_Body.BackColor = System.Drawing.Color.White;
			this.panel_Body.Location = new System.Drawing.Point(3, 3);
			this.panel_Body.Size = new System.Drawing.Size(194, 174);
			// 
			// panel_LocContinue
			// 
			this.panel_LocContinue.Enabled = false;
			this.panel_LocContinue.Location = new System.Drawing.Point(48, 145);
			this.panel_LocContinue.Size = new System.Drawing.Size(94, 26);
			this.panel_LocContinue.Visible = false;
			// 
			// panel_LocStopShowing
			// 
			this.panel_LocStopShowing.Enabled = false;
			this.panel_LocStopShowing.Location = new System.Drawing.Point(21, 124);
			this.panel_LocStopShowing.Size = new System.Drawing.Size(155, 20);
			this.panel_LocStopShowing.Visible = false;
			// 
			// label_PostPhotoText
			// 
			this.label_PostPhotoText.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(81)), ((System.Byte)(125)));
			this.label_PostPhotoText.Location = new System.Drawing.Point(3, 14);
			this.label_PostPhotoText.Size = new System.Drawing.Size(188, 107);
			this.label_PostPhotoText.Text = "UIStrings.PostPhotoDlg_Info01";
			this.label_PostPhotoText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// PostPhotoDlg
			// 
			this.ClientSize = new System.Drawing.Size(240, 214);
			this.Controls.Add(this.panel_Border);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));

		}
		#endregion
	}
}

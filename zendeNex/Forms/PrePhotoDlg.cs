/*
 * Shows two information texts, a "Don't show alert again." checkbox and a Next button that closes
 * the dialog. The checkbox state is read from, and saved back to, the configuration key
 * HidePrePhotoDlg. The constructor first builds the designer controls, then creates the custom
 * checkbox and button over hidden placeholder panels. Each activation starts a one-second timer,
 * and Next ignores clicks and Enter until that timer first ticks. Closing saves the checkbox value
 * and gives activation back to the main window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using zendeNex.Controls;
using zendeNex.Properties;

namespace zendeNex.Forms {
	public class PrePhotoDlg : System.Windows.Forms.Form, IDisposable {

		private System.Windows.Forms.Panel panel_LocContinue;
		private System.Windows.Forms.Panel panel_LocStopShowing;
		private System.Windows.Forms.Label label_PrePhotoText;
		private System.Windows.Forms.Panel panel_Border;
		private System.Windows.Forms.Panel panel_Body;
		private System.Windows.Forms.Label label_PressAgain;
		private zendeNex.Controls.AppButton button_Continue;
		private zendeNex.Controls.AppCheckBox checkBox_StopShowing;

		private ThumbPadNavManager _thumbPadNav = null;
		private LayoutManager _layoutManager = null;

		/// <summary>
		/// Starts true and becomes false on the first timer tick after activation. Nothing sets it
		/// back, so it then stays false. Continue's click and Enter handlers return early while it
		/// is true.
		/// </summary>
		private bool _sendBlocked = true;
		/// <summary>
		/// Handle slot passed by reference to Win32WindowManager, both when the window enters the
		/// window chain on activation and when it is removed on closing.
		/// </summary>
		private IntPtr _hWnd = IntPtr.Zero;

		public PrePhotoDlg()
		{
			InitializeComponent();
			// Must run after InitializeComponent, because it copies bounds from the placeholder
			// panels created there and adds the new controls to panel_Body.
			CustomControlInit();
			this.Menu = new AppMainMenu();
			// Created after CustomControlInit, so the collection it receives already contains the
			// custom checkbox and button.
			_thumbPadNav = new ThumbPadNavManager(this, panel_Body.Controls); 

			this.checkBox_StopShowing.Checked = false;
			try {
				// A missing or unparseable value throws into the empty catch, which leaves the box
				// unchecked from the line above. A stored "True" checks it.
				this.checkBox_StopShowing.Checked = (Boolean.Parse(ConfigManager.GetValue("HidePrePhotoDlg")));
			} catch {}
		
			this.Text = BuildConfig.UI_WindowTitle;
			this.label_PrePhotoText.Text = UIStrings.PrePhotoDlg_Info01;
			this.label_PressAgain.Text = UIStrings.PrePhotoDlg_Info02;

			_layoutManager = new LayoutManager(this);
			// Keeps panel_Border, which holds all the visible content, centred in the form.
			_layoutManager.AddCenteredControl(this.panel_Border, true, true);

			this.label_PrePhotoText.Font = new Font("Tahoma", 9, System.Drawing.FontStyle.Regular);
			this.checkBox_StopShowing.Font = new Font("Tahoma", 9, System.Drawing.FontStyle.Regular);
		}		

		# region Cleanup

		/// <summary>
		/// Clears the button groups, which include this dialog's "PrePhotoDlg" group, and the
		/// navigation manager before the base form is disposed.
		/// </summary>
		void IDisposable.Dispose() {		
			GroupingManager.ClearAllGroups();
			if (_thumbPadNav!=null) {
				_thumbPadNav.Dispose();
				_thumbPadNav = null;
			}
			base.Dispose(); // Dispose of the base form
		}

		protected override void OnClosing (System.ComponentModel.CancelEventArgs e) {
			// Saves the checkbox state on every close, however the close is triggered, so the next
			// constructor reads it back.
			ConfigManager.SetValue("HidePrePhotoDlg", this.checkBox_StopShowing.Checked.ToString());
			ConfigManager.SaveConfigValues();
			base.OnClosing (e);
			Win32WindowManager.RemoveWindow(ref _hWnd);
		}

		protected override void OnClosed(EventArgs e) {
			base.OnClosed (e);
			Win32WindowManager.ActivateMainWindow();
		}


		protected override void OnActivated (EventArgs e) {
			base.OnActivated (e);
			Win32WindowManager.EnterWindowChain(ref _hWnd);
			this.button_Continue.Select();
			// A new timer is created on every activation. Its tick handler unhooks and disposes
			// it, so each timer fires once.
			Timer sendBlockTimer = new Timer();
			sendBlockTimer.Interval = 1000;
			sendBlockTimer.Tick += new System.EventHandler (this.sendBlockTimer_Tick);
			sendBlockTimer.Enabled = true;
		}

		# endregion


		private void sendBlockTimer_Tick (object sender, System.EventArgs e) {
			this._sendBlocked = false;
			((Timer) sender).Tick -= new System.EventHandler (this.sendBlockTimer_Tick);
			((Timer) sender).Enabled = false;
			((Timer) sender).Dispose();
			this.button_Continue.Select();
		}

		
		private void button_Continue_Click(object sender, System.EventArgs e) {
			if (this._sendBlocked) return;
			this.Close();
		}

		private void button_Continue_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (this._sendBlocked) return;
			if (e.KeyCode == Keys.Enter) this.Close();
		}


		/// <summary>
		/// Creates the checkbox and Next button at runtime and lays each over its hidden, disabled
		/// placeholder panel, which serves only to supply location and size.
		/// </summary>
		private void CustomControlInit() {
			// checkBox_StopShowing
			this.checkBox_StopShowing = new AppCheckBox();
			this.checkBox_StopShowing.BackColor = Color.White;
			this.checkBox_StopShowing.ForeColor = Color.FromArgb(123,190,71);
			this.checkBox_StopShowing.Group = "PrePhotoDlg";
			this.checkBox_StopShowing.Location = this.panel_LocStopShowing.Location;
			this.checkBox_StopShowing.Size = this.panel_LocStopShowing.Size;
			this.checkBox_StopShowing.TabIndex = 1;
			this.checkBox_StopShowing.Text = "Don't show alert again.";

			// button_Continue
			this.button_Continue = new AppButton();
			this.button_Continue.BackColor = Color.White;
			this.button_Continue.ButtonText = "Next";
			this.button_Continue.ForeColor = Color.FromArgb(15,81,125);
			this.button_Continue.Group = "PrePhotoDlg";
			this.button_Continue.Location = this.panel_LocContinue.Location;
			this.button_Continue.Size = this.panel_LocContinue.Size;
			this.button_Continue.Selected = true;
			this.button_Continue.TabIndex = 0;
			this.button_Continue.Text = "Next";			
			this.button_Continue.Click += new EventHandler(this.button_Continue_Click);
			this.button_Continue.KeyUp += new KeyEventHandler(this.button_Continue_KeyUp);

			// Host Controls
			this.panel_Body.Controls.Add(this.checkBox_StopShowing);
			this.panel_Body.Controls.Add(this.button_Continue);
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrePhotoDlg));
			this.panel_LocContinue = new System.Windows.Forms.Panel();
			this.panel_LocStopShowing = new System.Windows.Forms.Panel();
			this.label_PrePhotoText = new System.Windows.Forms.Label();
			this.panel_Border = new System.Windows.Forms.Panel();
			this.panel_Body = new System.Windows.Forms.Panel();
			this.label_PressAgain = new System.Windows.Forms.Label();
			this.panel_LocContinue.Enabled = false;
			this.panel_LocContinue.Location = new System.Drawing.Point(48, 145);
			this.panel_LocContinue.Size = new System.Drawing.Size(94, 26);
			this.panel_LocContinue.Visible = false;
			this.panel_LocStopShowing.Enabled = false;
			this.panel_LocStopShowing.Location = new System.Drawing.Point(21, 124);
			this.panel_LocStopShowing.Size = new System.Drawing.Size(155, 20);
			this.panel_LocStopShowing.Visible = false;
			this.label_PrePhotoText.ForeColor = Color.FromArgb(15,81,125);
			this.label_PrePhotoText.Location = new System.Drawing.Point(3, 3);
			this.label_PrePhotoText.Size = new System.Drawing.Size(188, 75);
			this.label_PrePhotoText.Text = "UIStrings.PrePhotoDlg_Info01";
			this.label_PrePhotoText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.panel_Border.BackColor = System.Drawing.Color.FromArgb(15,81,125);
			this.panel_Border.Controls.Add(this.panel_Body);
			this.panel_Border.Location = new System.Drawing.Point(20, 4);
			this.panel_Border.Size = new System.Drawing.Size(200, 180);
			this.panel_Body.Controls.Add(this.label_PressAgain);
			this.panel_Body.Controls.Add(this.panel_LocContinue);
			this.panel_Body.Controls.Add(this.panel_LocStopShowing);
			this.panel_Body.Controls.Add(this.label_PrePhotoText);
			this.panel_Body.BackColor = System.Drawing.Color.White;
			this.panel_Body.Location = new System.Drawing.Point(3, 3);
			this.panel_Body.Size = new System.Drawing.Size(194, 174);
			this.label_PressAgain.Font = new Font("Tahoma", 9F, FontStyle.Bold);
			this.label_PressAgain.ForeColor = Color.FromArgb(15,81,125);
			this.label_PressAgain.Location = new System.Drawing.Point(3, 81);
			this.label_PressAgain.Size = new System.Drawing.Size(188, 38);
			this.label_PressAgain.Text = "UIStrings.PrePhotoDlg_Info02";
			this.label_PressAgain.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.ClientSize = new System.Drawing.Size(240, 214);
			this.Controls.Add(this.panel_Border);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		}
		#endregion

	}
}

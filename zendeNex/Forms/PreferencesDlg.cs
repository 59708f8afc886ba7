/*
 * Shows two checkboxes for the HidePrePhotoDlg and HidePostPhotoDlg config values inside a
 * centered holder panel, with Save and Cancel buttons. The constructor builds the designer
 * controls, creates the buttons and checkboxes at hidden placeholder panels, and wires keypad
 * navigation over the holder's controls. It then localizes the text and loads the current values
 * into the boxes. Save writes both values as bool strings and persists them, while Cancel writes
 * nothing; both set DialogResult and close. A 500 ms timer started on activation clears
 * _bLoadBlock, and until then SaveNow and CancelNow return at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using zendeNex;

namespace zendeNex.Forms
{
	/// <summary>
	/// Lets the user choose whether the photo comment dialogs are hidden.
	/// </summary>
	public class PreferencesDlg : System.Windows.Forms.Form, IDisposable {
		#region Private members
		/// <summary>
		/// Built over panel_Holder's controls in the constructor; Dispose releases it and nulls the
		/// field.
		/// </summary>
		private ThumbPadNavManager	_thumbPadNav = null;
		private Controls.AppButton	button_Save = null;
		private Controls.AppButton	button_Cancel = null;
		/// <summary>
		/// Mirrors the HidePrePhotoDlg config value, loaded in LoadPrefsToUI and written in
		/// SaveNow.
		/// </summary>
		private Controls.AppCheckBox		checkBox_PrePhoto = null;
		/// <summary>
		/// Mirrors the HidePostPhotoDlg config value, loaded and saved the same way.
		/// </summary>
		private Controls.AppCheckBox		checkBox_PostPhoto = null;
		/// <summary>
		/// Holds every visible control; the thumbpad helper walks its Controls, and the layout
		/// manager centers it as one unit.
		/// </summary>
		private System.Windows.Forms.Panel panel_Holder;
		private LayoutManager				_layoutManager = null;
		/// <summary>
		/// Hidden placeholders: these four panels only supply bounds that CustomControlInit copies
		/// onto the code-built controls.
		/// </summary>
		private System.Windows.Forms.Panel panel_LocCancel;
		private System.Windows.Forms.Panel panel_LocSave;
		private System.Windows.Forms.Label label_CommentsDialogs;
		private System.Windows.Forms.Label label_Header;
		private System.Windows.Forms.Panel panel_CheckBoxLoc02;
		private System.Windows.Forms.Panel panel_CheckBoxLoc01;
		/// <summary>
		/// True until the first select-timer tick; while set, SaveNow and CancelNow return without
		/// acting.
		/// </summary>
		private bool							_bLoadBlock = true;
		/// <summary>
		/// Passed by ref to Win32WindowManager on activation and on closing, so both calls see the
		/// same handle.
		/// </summary>
		private IntPtr							_hWnd = IntPtr.Zero;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="PreferencesDlg"/> class.
		/// </summary>
		public PreferencesDlg() {
			/*************************************************************
				Init controls
			*************************************************************/
			InitializeComponent();
			// Must follow InitializeComponent, since it reads the placeholder panels and adds to
			// panel_Holder. It must also precede every line below that touches the buttons or
			// checkboxes, which are null until it runs.
			CustomControlInit();
			

			/*************************************************************
				Instantiate main menu
			*************************************************************/
			this.Menu = new zendeNex.Controls.AppMainMenu( MainMenuSuppressTypes.Files | MainMenuSuppressTypes.ExitApp | MainMenuSuppressTypes.Search );
			
			/*************************************************************
				Instantiate thumbpad helper class
			*************************************************************/
			_thumbPadNav = new ThumbPadNavManager(this, panel_Holder.Controls);
			// The helper's KeyUp feeds _thumbPadNav_KeyUp, which maps Left and Right to tab-stop
			// moves.
			_thumbPadNav.KeyUp += new KeyEventHandler(_thumbPadNav_KeyUp);

			/*************************************************************
				Localize all text
			*************************************************************/
			this.Text = Properties.BuildConfig.UI_WindowTitle;
			this.label_Header.Text = Properties.UIStrings.PreferencesDlg_Preferences;
			this.label_CommentsDialogs.Text = Properties.UIStrings.PreferencesDlg_CommentsDialogs;
			this.checkBox_PrePhoto.Text = Properties.UIStrings.PreferencesDlg_Checkbox01;
			this.checkBox_PostPhoto.Text = Properties.UIStrings.PreferencesDlg_Checkbox02;

			// Runs after the checkbox texts are set and only changes their Checked state.
			LoadPrefsToUI();

			// All four controls join the PreferencesDlg group, the name Dispose passes to
			// ClearGroup.
			button_Save.Group = "PreferencesDlg";
			button_Cancel.Group = "PreferencesDlg";
			checkBox_PrePhoto.Group = "PreferencesDlg";
			checkBox_PostPhoto.Group = "PreferencesDlg";

			_layoutManager = new LayoutManager(this);
			// Only the holder is registered, so its children keep their positions relative to it
			// while it is centered.
			_layoutManager.AddCenteredControl(panel_Holder, true, false);

			label_CommentsDialogs.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			checkBox_PostPhoto.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			checkBox_PrePhoto.Font = new Font("Tahoma", 9F, FontStyle.Regular);
		}

		/***********************************************************************
		*	void IDisposable.Dispose()
		*
		*	Clears the control group and releases the thumbpad helper
		*
		*
		************************************************************************/
		void IDisposable.Dispose() {

			// Runs only when the form is disposed through an IDisposable reference, and clears the
			// group before releasing the helper and the form.
			GroupingManager.ClearGroup("PreferencesDlg");

			if (_thumbPadNav != null)
			{
				_thumbPadNav.Dispose();
				_thumbPadNav = null;
			}

			base.Dispose();
		}

		/***********************************************************************
		*	void LoadPrefsToUI()
		*
		*
		*
		************************************************************************/
		private void LoadPrefsToUI() {

			AppGlobal.LogDebug("LoadPrefsToUI()");

			// Unchecked is set first, so when GetValue or ToBoolean throws, the empty catch leaves
			// this default in place.
			checkBox_PrePhoto.Checked = false;
			try
			{
				// Round trip: SaveNow stores true.ToString(), which is "True", and
				// Convert.ToBoolean reads it back as true. Text that is not a boolean literal
				// throws FormatException, and the box stays unchecked.
				checkBox_PrePhoto.Checked = Convert.ToBoolean(ConfigManager.GetValue("HidePrePhotoDlg"));
			}
			catch {}

			checkBox_PostPhoto.Checked = false;
			try
			{
				// Same default-then-convert pattern for the post-photo value.
				checkBox_PostPhoto.Checked = Convert.ToBoolean(ConfigManager.GetValue("HidePostPhotoDlg"));
			}
			catch {}

		}


		/***********************************************************************
		*	void SaveNow()
		*
		*
		*
		************************************************************************/
		private void SaveNow() {
			// Guards both the click path and the Enter path, so nothing is saved in the first 500
			// ms after activation.
			if (_bLoadBlock) return;

			AppGlobal.LogDebug("SaveNow()");

			ConfigManager.SetValue("HidePrePhotoDlg", checkBox_PrePhoto.Checked.ToString());
			ConfigManager.SetValue("HidePostPhotoDlg", checkBox_PostPhoto.Checked.ToString());

			// Both values are set first, and this single call then persists them together.
			ConfigManager.SaveConfigValues();

			// OK marks a saved result and is set before Close, so it is in place when the form
			// closes.
			this.DialogResult = DialogResult.OK;
			Close();
		}

			/***********************************************************************
		*	void CancelNow()
		*
		*
		*
		************************************************************************/
		private void CancelNow() {
			if (_bLoadBlock) return;

			// Nothing is written to ConfigManager, so checkbox changes are dropped with the form.
			this.DialogResult = DialogResult.Cancel;
			Close();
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

			// Pairs with EnterWindowChain in OnActivated through the same _hWnd field.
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

			// Repeats on every activation, and so does the timer below; after the first tick,
			// _bLoadBlock stays false.
			Win32WindowManager.EnterWindowChain(ref _hWnd);

			//WindowsCEBug: We need to delay a bit b4 we select the
			//control intially.
			button_Save.Select();
			// The Tick handler detaches, stops and disposes this timer, so it fires once.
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
			// Cleared before the timer is torn down; from here on Save and Cancel act.
			_bLoadBlock = false;

			((System.Windows.Forms.Timer)sender).Tick -= new EventHandler(this.defaultSelectTimer_Tick);
			((System.Windows.Forms.Timer)sender).Enabled = false;
			((System.Windows.Forms.Timer)sender).Dispose();

			//WindowsCEBug: We need to delay a bit b4 we select the
			//control intially.
			button_Save.Select();
		}

		#region Control handlers
		/***********************************************************************
		*	void button_Save_Click(object sender, EventArgs e)
		*
		*
		*
		************************************************************************/
		private void button_Save_Click(object sender, EventArgs e) {
			SaveNow();
		}

		/***********************************************************************
		*	void button_Save_KeyUp(object sender, KeyEventArgs e)
		*
		*
		*
		************************************************************************/
		private void button_Save_KeyUp(object sender, KeyEventArgs e) {
			// Only Enter acts, and SaveNow still applies the load block.
			if (e.KeyCode == Keys.Enter)
				SaveNow();
		}

		/***********************************************************************
		*	void button_Cancel_Click(object sender, EventArgs e)
		*
		*
		*
		************************************************************************/
		private void button_Cancel_Click(object sender, EventArgs e) {
			CancelNow();
		}

		/***********************************************************************
		*	void button_Cancel_KeyUp(object sender, KeyEventArgs e)
		*
		*
		*
		************************************************************************/
		private void button_Cancel_KeyUp(object sender, KeyEventArgs e) {
			// Only Enter acts, and CancelNow still applies the load block.
			if (e.KeyCode == Keys.Enter)
				CancelNow();
		}

		#endregion

		/***********************************************************************
		*	void _thumbPadNav_KeyUp(object sender, KeyEventArgs e)
		*
		*
		*
		************************************************************************/
		private void _thumbPadNav_KeyUp(object sender, KeyEventArgs e) {
			// Left moves with SelectTabStopControlDown and Right with SelectTabStopControlUp; any
			// other key is ignored.
			if (e.KeyCode == Keys.Left)
				_thumbPadNav.SelectTabStopControlDown();
			else if (e.KeyCode == Keys.Right) 
				_thumbPadNav.SelectTabStopControlUp();
		}

		/***********************************************************************
		*	void CustomControlInit()
		*
		*
		*
		************************************************************************/
		private void CustomControlInit() {
			this.button_Save = new zendeNex.Controls.AppButton();
			this.button_Cancel = new zendeNex.Controls.AppButton();

			this.checkBox_PostPhoto = new zendeNex.Controls.AppCheckBox();
			this.checkBox_PrePhoto = new zendeNex.Controls.AppCheckBox();

			// Each control copies its hidden placeholder's bounds; both are children of
			// panel_Holder, so the coordinates share the holder's origin.
			button_Save.Location = panel_LocSave.Location;
			button_Save.Size = panel_LocSave.Size;
			button_Save.Text = "Save";
			button_Save.ButtonText = "Save";
			// Tab order: Save 0, Cancel 1, post-photo box 2, pre-photo box 3.
			button_Save.TabIndex = 0;
			button_Save.Click += new EventHandler(this.button_Save_Click);
			button_Save.KeyUp += new KeyEventHandler(this.button_Save_KeyUp);

			button_Cancel.Location = panel_LocCancel.Location;
			button_Cancel.Size = panel_LocCancel.Size;
			button_Cancel.Text = "Cancel";
			button_Cancel.ButtonText = "Cancel";
			button_Cancel.TabIndex = 1;
			button_Cancel.Click += new EventHandler(this.button_Cancel_Click);
			button_Cancel.KeyUp += new KeyEventHandler(this.button_Cancel_KeyUp);

			checkBox_PrePhoto.BackColor = System.Drawing.Color.White;
			checkBox_PrePhoto.ForeColor = System.Drawing.Color.FromArgb(((byte)(123)), ((byte)(190)), ((byte)(71)));
			checkBox_PrePhoto.Location = this.panel_CheckBoxLoc01.Location;
			checkBox_PrePhoto.Size = this.panel_CheckBoxLoc01.Size;
			checkBox_PrePhoto.TabIndex = 3;

			checkBox_PostPhoto.BackColor = System.Drawing.Color.White;
			checkBox_PostPhoto.ForeColor = System.Drawing.Color.FromArgb(((byte)(123)), ((byte)(190)), ((byte)(71)));
			checkBox_PostPhoto.Location = this.panel_CheckBoxLoc02.Location;
			checkBox_PostPhoto.Size = this.panel_CheckBoxLoc02.Size;
			checkBox_PostPhoto.TabIndex = 2;
			
			// The new controls go into panel_Holder, not the form. That puts them in the
			// collection later handed to the thumbpad helper and inside the area the layout
			// manager centers.
			this.panel_Holder.Controls.Add(button_Cancel);
			this.panel_Holder.Controls.Add(button_Save);
			this.panel_Holder.Controls.Add(checkBox_PrePhoto);
			this.panel_Holder.Controls.Add(checkBox_PostPhoto);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Windows Forms designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = 
				new System.ComponentModel.ComponentResourceManager(typeof (PreferencesDlg));
			this.panel_Holder = new System.Windows.Forms.Panel();
			this.panel_CheckBoxLoc02 = new System.Windows.Forms.Panel();
			this.panel_CheckBoxLoc01 = new System.Windows.Forms.Panel();
			this.panel_LocCancel = new System.Windows.Forms.Panel();
			this.panel_LocSave = new System.Windows.Forms.Panel();
			this.label_CommentsDialogs = new System.Windows.Forms.Label();
			this.label_Header = new System.Windows.Forms.Label();
			// 
			// panel_Holder
			// 
			this.panel_Holder.Controls.Add(this.panel_CheckBoxLoc02);
			this.panel_Holder.Controls.Add(this.panel_CheckBoxLoc01);
			this.panel_Holder.Controls.Add(this.panel_LocCancel);
			this.panel_Holder.Controls.Add(this.panel_LocSave);
			this.panel_Holder.Controls.Add(this.label_CommentsDialogs);
			this.panel_Holder.Controls.Add(this.label_Header);
			this.panel_Holder.Location = new System.Drawing.Point(0, 0);
			this.panel_Holder.Size = new System.Drawing.Size(240, 188);
			// 
			// panel_CheckBoxLoc02
			// 
			this.panel_CheckBoxLoc02.Enabled = false;
			this.panel_CheckBoxLoc02.Location = new System.Drawing.Point(18, 75);
			this.panel_CheckBoxLoc02.Size = new System.Drawing.Size(219, 20);
			this.panel_CheckBoxLoc02.Visible = false;
			// 
			// panel_CheckBoxLoc01
			// 
			this.panel_CheckBoxLoc01.Enabled = false;
			this.panel_CheckBoxLoc01.Location = new System.Drawing.Point(18, 48);
			this.panel_CheckBoxLoc01.Size = new System.Drawing.Size(219, 20);
			this.panel_CheckBoxLoc01.Visible = false;
			// 
			// panel_LocCancel
			// 
			this.panel_LocCancel.Enabled = false;
			this.panel_LocCancel.Location = new System.Drawing.Point(156, 161);
			this.panel_LocCancel.Size = new System.Drawing.Size(72, 24);
			this.panel_LocCancel.Visible = false;
			// 
			// panel_LocSave
			// 
			this.panel_LocSave.Enabled = false;
			this.panel_LocSave.Location = new System.Drawing.Point(12, 161);
			this.panel_LocSave.Size = new System.Drawing.Size(72, 24);
			this.panel_LocSave.Visible = false;
			// 
			// label_CommentsDialogs
			// 
			this.label_CommentsDialogs.ForeColor = System.Drawing.Color.FromArgb(((byte)(15)), ((byte)(81)), ((byte)(125)));
			this.label_CommentsDialogs.Location = new System.Drawing.Point(8, 23);
			this.label_CommentsDialogs.Size = new System.Drawing.Size(208, 22);
			this.label_CommentsDialogs.Text = "UIStrings.PreferencesDld_CommentsDialogs";
			// 
			// label_Header
			// 
			this.label_Header.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.label_Header.ForeColor = System.Drawing.Color.FromArgb(((byte)(123)), ((byte)(190)), ((byte)(71)));
			this.label_Header.Location = new System.Drawing.Point(0, 0);
			this.label_Header.Size = new System.Drawing.Size(216, 20);
			this.label_Header.Text = "UIStrings.PreferencesDld_Preferences";
			// 
			// PreferencesDlg
			// 
			this.ClientSize = new System.Drawing.Size(240, 214);
			this.Controls.Add(panel_Holder);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));

		}
		#endregion
	}
}

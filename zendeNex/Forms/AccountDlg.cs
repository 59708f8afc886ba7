using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using zendeNex.Properties;
using zendeNex.Controls;

namespace zendeNex.Forms
{
	/// <summary>
	/// Edits the account email and password. New values are checked with the server before they are
	/// written to config.
	/// </summary>
	public class AccountDlg : Form, IDisposable
	{
		#region Member Variables
		private Panel panel_Holder;
		private AppButton button_Save;
		private AppButton button_Cancel;
		private AppTextBox textBox_ZendeNexUsername;
		private AppTextBox textBox_ZendeNexPassword;
		private Label label_Bullet;
		private Panel panel_UsernameLoc;
		private Panel panel_PasswordLoc;
		private Panel panel_LocSave;
		private Panel panel_LocCancel;
		private Label label_Info;
		private Label label_Password;
		private Label label_Email;
		private Label label_CommentsZendeNex;
		private Label label_Header;
		private Panel panel_SendingBorder;
		private Panel panel_SendingBody;
		private Label label_InfoText;
		private Label label_Indicator;
		private Label label_Sending;

		private ThumbPadNavManager _thumbPadNav = null;
		private int _currentSendingIndex = 0;
		private LayoutManager _layoutManager = null;
		/// <summary>
		/// Stays true until the timer started in OnActivated fires. Until then SaveNow and
		/// CancelNow ignore input.
		/// </summary>
		private bool _bLoadBlock = true;
		/// <summary>
		/// Set by EnterWindowChain when the form is activated and released in OnClosing. It is used
		/// to give input back to this dialog after a message box.
		/// </summary>
		private IntPtr _hWnd = IntPtr.Zero;
		#endregion

		#region Ctor/Init
		public AccountDlg()
		{
			InitializeComponent();
			//
			// Localize UI
			this.Text = BuildConfig.UI_WindowTitle;
			label_Email.Text = UIStrings.General_Email;
			label_Password.Text = UIStrings.General_Password;
			label_Sending.Text = UIStrings.General_Sending;
			label_InfoText.Text = UIStrings.General_Notes;
			label_Header.Text = UIStrings.AccountDlg_Header;
			label_CommentsZendeNex.Text = UIStrings.AccountDlg_Comments;
			label_Info.Text = UIStrings.AccountDlg_Info;

			// Must run after InitializeComponent, because it reads the placeholder panels and adds
			// to panel_Holder. It must also run before the nav manager, the group assignments and
			// LoadPrefsToUI, which all use the controls it creates.
			CustomControlInit();

			this.Menu = new AppMainMenu(MainMenuSuppressTypes.All);

			_thumbPadNav = new ThumbPadNavManager(this, panel_Holder.Controls);
			_thumbPadNav.KeyUp += new KeyEventHandler(_thumbPadNav_KeyUp);
			LoadPrefsToUI();

			// Add buttons to grouping manager
			button_Save.Group = "AccountDlg";
			button_Cancel.Group = "AccountDlg";
			textBox_ZendeNexPassword.Group = "AccountDlg";
			textBox_ZendeNexUsername.Group = "AccountDlg";

			// Add some controls to the layout manager.
			_layoutManager = new LayoutManager(this);
			_layoutManager.AddCenteredControl(panel_SendingBorder, true, true);
			_layoutManager.AddCenteredControl(panel_Holder, true, false);

			label_CommentsZendeNex.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_Info.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_Sending.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_Password.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_Email.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_InfoText.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_Indicator.Font = new Font("Tahoma", 9F, FontStyle.Regular);
		}
		#endregion

		#region Clean-up
		protected override void Dispose(bool disposing)
		{
			// Empties the group the constructor filled before the controls are disposed.
			GroupingManager.ClearGroup("AccountDlg");
			if (_thumbPadNav != null)
			{
				_thumbPadNav.Dispose();
				_thumbPadNav = null;
			}
			base.Dispose(disposing);
		}

		void IDisposable.Dispose()
		{
			// Component.Dispose() goes on to call Dispose(true) above.
			base.Dispose();
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AccountDlg));
			this.panel_SendingBorder = new Panel();
			this.panel_SendingBody = new Panel();
			this.label_InfoText = new Label();
			this.label_Indicator = new Label();
			this.label_Sending = new Label();
			this.panel_Holder = new Panel();
			this.label_CommentsZendeNex = new Label();
			this.label_Header = new Label();
			this.label_Bullet = new Label();
			this.panel_UsernameLoc = new Panel();
			this.panel_PasswordLoc = new Panel();
			this.panel_LocSave = new Panel();
			this.panel_LocCancel = new Panel();
			this.label_Info = new Label();
			this.label_Password = new Label();
			this.label_Email = new Label();
			// 
			// panel_SendingBorder
			// 
			this.panel_SendingBorder.BackColor = Color.FromArgb(0, 30, 163);
			this.panel_SendingBorder.Controls.Add(this.panel_SendingBody);
			this.panel_SendingBorder.Location = new Point(30, 19);
			this.panel_SendingBorder.Size = new Size(180, 176);
			this.panel_SendingBorder.Visible = false;
			// 
			// panel_SendingBody
			// 
			this.panel_SendingBody.Controls.Add(this.label_InfoText);
			this.panel_SendingBody.Controls.Add(this.label_Indicator);
			this.panel_SendingBody.Controls.Add(this.label_Sending);
			this.panel_SendingBody.BackColor = Color.White;
			this.panel_SendingBody.Location = new Point(2, 2);
			this.panel_SendingBody.Size = new Size(176, 172);
			// 
			// label_InfoText
			// 
			this.label_InfoText.ForeColor = Color.FromArgb(19, 72, 124);
			this.label_InfoText.Location = new Point(4, 91);
			this.label_InfoText.Size = new Size(168, 49);
			this.label_InfoText.Text = "UIStrings.General_Notes";
			this.label_InfoText.TextAlign = ContentAlignment.TopCenter;
			// 
			// label_Indicator
			// 
			this.label_Indicator.Font = new Font("Tahoma", 12F, FontStyle.Regular);
			this.label_Indicator.Location = new Point(2, 47);
			this.label_Indicator.Size = new Size(170, 23);
			this.label_Indicator.Text = ">-------";
			this.label_Indicator.TextAlign = ContentAlignment.TopCenter;
			// 
			// label_Sending
			// 
			this.label_Sending.Font = new Font("Tahoma", 9F, FontStyle.Bold);
			this.label_Sending.ForeColor = Color.FromArgb(19, 72, 124);
			this.label_Sending.Location = new Point(3, 29);
			this.label_Sending.Size = new Size(170, 15);
			this.label_Sending.Text = "UIStrings.General_Sending";
			this.label_Sending.TextAlign = ContentAlignment.TopCenter;
			// 
			// panel_Holder
			// 
			this.panel_Holder.Controls.Add(this.label_CommentsZendeNex);
			this.panel_Holder.Controls.Add(this.label_Header);
			this.panel_Holder.Controls.Add(this.label_Bullet);
			this.panel_Holder.Controls.Add(this.panel_UsernameLoc);
			this.panel_Holder.Controls.Add(this.panel_PasswordLoc);
			this.panel_Holder.Controls.Add(this.panel_LocSave);
			this.panel_Holder.Controls.Add(this.panel_LocCancel);
			this.panel_Holder.Controls.Add(this.label_Info);
			this.panel_Holder.Controls.Add(this.label_Password);
			this.panel_Holder.Controls.Add(this.label_Email);
			this.panel_Holder.Location = new Point(0, 0);
			this.panel_Holder.Size = new Size(240, 186);
			// 
			// label_CommentsZendeNex
			// 
			this.label_CommentsZendeNex.ForeColor = Color.FromArgb(15, 81, 125);
			this.label_CommentsZendeNex.Location = new Point(8, 23);
			this.label_CommentsZendeNex.Size = new Size(208, 22);
			this.label_CommentsZendeNex.Text = "UIStrings.PreferencesDld_CommentsZendeNex";
			// 
			// label_Header
			// 
			this.label_Header.Font = new Font("Tahoma", 12F, FontStyle.Bold);
			this.label_Header.ForeColor = Color.FromArgb(123, 190, 71);
			this.label_Header.Location = new Point(0, 0);
			this.label_Header.Size = new Size(216, 20);
			this.label_Header.Text = "UIStrings.PreferencesDld_Preferences";
			// 
			// label_Bullet
			// 
			this.label_Bullet.Location = new Point(12, 110);
			this.label_Bullet.Size = new Size(10, 20);
			this.label_Bullet.Text = "*";
			// 
			// panel_UsernameLoc
			// 
			this.panel_UsernameLoc.Enabled = false;
			this.panel_UsernameLoc.Location = new Point(80, 50);
			this.panel_UsernameLoc.Size = new Size(153, 21);
			this.panel_UsernameLoc.Visible = false;
			// 
			// panel_PasswordLoc
			// 
			this.panel_PasswordLoc.Enabled = false;
			this.panel_PasswordLoc.Location = new Point(80, 77);
			this.panel_PasswordLoc.Size = new Size(153, 21);
			this.panel_PasswordLoc.Visible = false;
			// 
			// panel_LocSave
			// 
			this.panel_LocSave.Enabled = false;
			this.panel_LocSave.Location = new Point(9, 161);
			this.panel_LocSave.Size = new Size(72, 24);
			this.panel_LocSave.Visible = false;
			// 
			// panel_LocCancel
			// 
			this.panel_LocCancel.Enabled = false;
			this.panel_LocCancel.Location = new Point(153, 161);
			this.panel_LocCancel.Size = new Size(72, 24);
			this.panel_LocCancel.Visible = false;
			// 
			// label_Info
			// 
			this.label_Info.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			this.label_Info.Location = new Point(22, 109);
			this.label_Info.Size = new Size(211, 41);
			this.label_Info.Text = "UIStrings.PreferencesDlg_InfoZendeNex";
			// 
			// label_Password
			// 
			this.label_Password.Location = new Point(8, 80);
			this.label_Password.Size = new Size(66, 20);
			this.label_Password.Text = "UIStrings.General_Password";
			// 
			// label_Email
			// 
			this.label_Email.Location = new Point(7, 53);
			this.label_Email.Size = new Size(66, 20);
			this.label_Email.Text = "UIStrings.General_Email";
			// 
			// AccountDlg
			// 
			this.ClientSize = new Size(240, 214);
			this.Controls.Add(this.panel_Holder);
			this.Controls.Add(this.panel_SendingBorder);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.Text = "AccountDlg";
		}
		#endregion

		#region Sending Indicator
		/// <summary>
		/// Returns true without a network call when the credentials are unchanged. Otherwise it
		/// shows the sending panel while SignUpViaHTTP runs. The finally block restores the menus
		/// and hides the panel, even on failure or exception.
		/// </summary>
		private bool ValidateCredentialsAgainstServer(string newUsername, string newPassword)
		{
			string csCurrentUsername = ConfigManager.GetValue("zendeNexUsername");
			string csCurrentPassword = ConfigManager.GetValue("zendeNexPassword");

			// If user entered the same credentials we already have, just accept without querying the server:
			if (csCurrentUsername == newUsername
				&& csCurrentPassword == newPassword)
			{
				return true;
			}

			// Show sending screen:
			panel_SendingBorder.BringToFront();
			panel_SendingBorder.Visible = true;
			((AppMainMenu)this.Menu).MenusEnabled = false; //lock the menus while the dialog is present.
			try
			{
				// Paints the sending panel before the blocking HTTP call starts.
				this.Refresh();

				SendManager sm = new SendManager();
				if (sm.SignUpViaHTTP(newUsername, newPassword,
					new SendManager.RefreshCallback(RefreshWhileSending)))
				{
					//
					// Confirm the sign-up result via a standard message dialog.
					string csMessage;
					if (SendManager.SignUpDisposition == SendManager.SignUpDispositions.AccountAlreadyExists)
					{
						csMessage = UIErrorMessages.SignUpAlreadyDone;
					}
					else
					{
						csMessage = UIErrorMessages.SignUpSucceeded;
						csMessage = csMessage.Replace("{email_address}", newUsername);
					}
					MessageBox.Show(csMessage);
					// Gives input back to this dialog after the message box closes.
					Win32WindowManager.SetInputWindow(_hWnd);
					AppGlobal.LogDebug("ValidateCredentialsAgainstServer(): " + csMessage);

					return true;
				}
				else
				{
					// NOTE: The SendManager.SignUpViaHTTP() method may have already retried several
					// times and popped-up a dialog and asked the user whether to retry or abort.
					// If it returns false, then there is already a pop-up shown to the
					// user, so none is needed here.
					return false;
				}
			}
			finally
			{
				((AppMainMenu)this.Menu).MenusEnabled = true;
				panel_SendingBorder.Visible = false;
				this.Refresh();
			}
		}

		private void RefreshWhileSending()
		{
			// Called back during sending. The index wraps at the end of the sequence: with length
			// 4 it runs 1,2,3,0,1.
			_currentSendingIndex = (_currentSendingIndex + 1 >= AppGlobal.SendingSequence.Length) ?
				0 : _currentSendingIndex + 1;
			label_Indicator.Text = AppGlobal.SendingSequence[_currentSendingIndex];
			this.Refresh();
		}
		#endregion

		#region Config->UI
		private void LoadPrefsToUI()
		{
			AppGlobal.LogDebug("LoadPrefsToUI()");

			textBox_ZendeNexUsername.Text = ConfigManager.GetValue("zendeNexUsername");
			textBox_ZendeNexPassword.Text = ConfigManager.GetValue("zendeNexPassword");
		}
		#endregion

		#region UI->Config
		private void SaveNow()
		{
			// Prevent false positive from the fact that the selectTimer desn't
			// get stopped when the Cancel is picked from the menu.
			if (_bLoadBlock) return;

			AppGlobal.LogDebug("SaveNow()");
			// Only the username is trimmed. Spaces around the password are kept and validated as
			// typed.
			string newUsername = textBox_ZendeNexUsername.Text.Trim();
			string newPassword = textBox_ZendeNexPassword.Text;
			string actionStatus = "";

			//
			// Validate input here:
			if (AppGlobal.IsNullOrEmpty(newUsername)
				|| !AppGlobal.EmailPattern.IsMatch(newUsername))
			{
				// Errors are collected so both fields are reported in one message box.
				actionStatus +=UIErrorMessages.EmailInvalid + "\r\n\r\n";
			}
			if (AppGlobal.IsNullOrEmpty(newPassword))
			{
				actionStatus += UIErrorMessages.PasswordRequired +"\r\n";
			}
			else if (!AppGlobal.PasswordPattern.IsMatch(newPassword))
			{
				actionStatus +=UIErrorMessages.PasswordInvalid+"\r\n";
			}
	
			if (actionStatus.Length > 0)
			{
				MessageBox.Show(actionStatus);
				Win32WindowManager.SetInputWindow(_hWnd);
				AppGlobal.LogDebug("SaveNow(): " + actionStatus);
			}
			else 
			{
				// Config is written only after the server check passes. On false the dialog stays
				// open for another try.
				if (ValidateCredentialsAgainstServer(newUsername, newPassword))
				{
					//
					// Credentials are valid:
					ConfigManager.SetValue("zendeNexUsername", newUsername);
					ConfigManager.SetValue("zendeNexPassword", newPassword);
					ConfigManager.SaveConfigValues();

					DialogResult = DialogResult.OK;
					Close();
				}
			}
		}

		private void CancelNow()
		{
			// Prevent false positive from the fact that the selectTimer desn't
			// get stopped when the Cancel is picked from the menu.
			if (_bLoadBlock) return;

			DialogResult = DialogResult.Cancel;
			Close();
		}
		#endregion

		#region EventHandlers - Form
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// Leaves the window chain before the form goes away.
			Win32WindowManager.RemoveWindow(ref _hWnd);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			Win32WindowManager.ActivateMainWindow();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// Runs on every activation, so each activation also starts a new 500 ms timer.
			Win32WindowManager.EnterWindowChain(ref _hWnd);

			//REM: Select a default button:
			button_Save.Select();

			//This timer is a hack to block DialogResult from being set too early
			//by a keystroke generated when the WinCE softkeyboard disappears when
			//this dialog opens.  It's not so bad, because the form is the modal
			//window, but it picks "Cancel" sometimes by default if this isn't utilized.
			//
			//Set up a timer to eat a key event that happens when the form is first
			// displayed due to a bug in WinCE; where the SIP popups up, and immeadiately
			// goes away, generating a VK_RETURN.  This has a side effect of occasionally
			// generating a false positive on Button_Click() events.
			Timer defaultSelectTimer = new Timer();
			defaultSelectTimer.Interval = 500;
			defaultSelectTimer.Tick += new System.EventHandler(defaultSelectTimer_Tick);
			defaultSelectTimer.Enabled = true;
		}

		private void defaultSelectTimer_Tick(object sender, EventArgs e)
		{
			// The timer is one-shot: it unsubscribes, stops and disposes itself. After the first
			// tick, input is accepted.
			_bLoadBlock = false;
			((Timer)sender).Tick -= new System.EventHandler(defaultSelectTimer_Tick);
			((Timer)sender).Enabled = false;
			((Timer)sender).Dispose();
			button_Save.Select();
		}
		#endregion

		#region EventHandlers - Controls
		private void button_Save_Click(object sender, System.EventArgs e)
		{
			SaveNow();
		}

		private void button_Save_KeyUp(object sender, KeyEventArgs e)
		{
			// Enter on the focused button saves just like a click does, and is subject to the same
			// _bLoadBlock guard.
			if (e.KeyCode == Keys.Enter)
				SaveNow();
		}

		private void button_Cancel_Click(object sender, System.EventArgs e)
		{
			CancelNow();
		}

		private void button_Cancel_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				CancelNow();
		}
		#endregion

		#region Thumb Pad Nav Manager
		private void _thumbPadNav_KeyUp(object sender, KeyEventArgs e)
		{
			//
			// Special processing for tabbing onto/away from the buttons.
			// Note: This has special-case processing for tabbing off of
			// the buttons, since the buttons aren't next to where the uneven
			// number of controls on the page are.  The last text box isn't
			// in the right place/order.
			if (!button_Cancel.Focused && !button_Save.Focused)
				return;

			// Acts only while a button has focus. Left moves to the control down, Right to the
			// control up.
			if (e.KeyCode == Keys.Left)
			{
				_thumbPadNav.SelectTabStopControlDown();
			}
			else if (e.KeyCode == Keys.Right)
			{
				_thumbPadNav.SelectTabStopControlUp();
			}
		}
		#endregion

		#region CustomCodeInit
		private void CustomControlInit()
		{
			button_Save = new AppButton();
			button_Cancel = new AppButton();
			textBox_ZendeNexUsername = new AppTextBox(false);
			textBox_ZendeNexPassword = new AppTextBox(false);

			//
			// AppButtons Location and Size Filling
			button_Save.Location = panel_LocSave.Location;
			button_Save.Size = panel_LocSave.Size;
			button_Save.Text = "Save";
			// Both Text and ButtonText are set to the label.
			button_Save.ButtonText = "Save";

			button_Cancel.Location = panel_LocCancel.Location;
			button_Cancel.Size = panel_LocCancel.Size;
			button_Cancel.Text = "Cancel";
			button_Cancel.ButtonText = "Cancel";

			//
			// AppTextBox Location and Size Filling
			textBox_ZendeNexUsername.Location = panel_UsernameLoc.Location;
			textBox_ZendeNexUsername.Size = panel_UsernameLoc.Size;
			textBox_ZendeNexUsername.Font = new Font("Tahoma", 8F);
			textBox_ZendeNexPassword.Location = panel_PasswordLoc.Location;
			textBox_ZendeNexPassword.Size = panel_PasswordLoc.Size;
			textBox_ZendeNexPassword.Font = new Font("Tahoma", 8F);

			//
			// Tab Index
			button_Save.TabIndex = 0;
			button_Cancel.TabIndex = 1;
			textBox_ZendeNexPassword.TabIndex = 2;
			textBox_ZendeNexUsername.TabIndex = 3;

			// 
			// Event Handlers
			button_Save.Click +=new EventHandler(button_Save_Click);
			button_Save.KeyUp +=new KeyEventHandler(button_Save_KeyUp);
			button_Cancel.Click+=new EventHandler(button_Cancel_Click);
			button_Cancel.KeyUp+=new KeyEventHandler(button_Cancel_KeyUp);

			//
			// Add Controls to Panel
			panel_Holder.Controls.Add(button_Cancel);
			panel_Holder.Controls.Add(button_Save);
			panel_Holder.Controls.Add(textBox_ZendeNexUsername);
			panel_Holder.Controls.Add(textBox_ZendeNexPassword);
		}
		#endregion
	}
}

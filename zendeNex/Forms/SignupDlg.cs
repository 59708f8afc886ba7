/*
 * A sign-up dialog that collects an email address and password, checks them against AppGlobal
 * patterns, and sends them through SendManager while a progress overlay animates. On a successful
 * send it saves both values to config and shows a confirmation, then closes. The constructor runs
 * InitializeComponent first, then CustomControlInit, which creates the custom text boxes and
 * button and sizes them from hidden placeholder panels. After that it loads the saved values and
 * applies the UI strings. Sending stays blocked until a one-second timer, started on activation,
 * clears _sendBlocked. Activation and closing register and release the window handle with
 * Win32WindowManager.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using zendeNex.Properties;

namespace zendeNex.Forms
	{
	public class SignupDlg : System.Windows.Forms.Form, System.IDisposable
		{
		private System.Windows.Forms.Label label_InfoText;
		private System.Windows.Forms.Panel panel_SendingBorder;
		private System.Windows.Forms.Panel panel_SendingBody;
		private System.Windows.Forms.Label label_Indicator;
		private System.Windows.Forms.Label label_Sending;
		private System.Windows.Forms.Panel panel_Host;
		private System.Windows.Forms.Label label_Signup;
		private System.Windows.Forms.Label label_Email;
		private System.Windows.Forms.Label label_Whiteboards;
		private System.Windows.Forms.Label label_Version;
		private System.Windows.Forms.Panel panel_LocSignup;
		private System.Windows.Forms.Panel panel_LocEmail;
		private System.Windows.Forms.Panel panel_LocPassword;
		private System.Windows.Forms.Label label_Password;
		private Controls.AppTextBox textBox_EmailAddress;
		private Controls.AppTextBox textBox_Password;
		private Controls.AppButton button_Signup;

		/// <summary>
		/// Created over panel_Host in the constructor; Dispose disposes it and sets it to null.
		/// </summary>
		private ThumbPadNavManager _thumbPadNav = null;
		/// <summary>
		/// Index into AppGlobal.SendingSequence, advanced once per RefreshWhileSending call.
		/// </summary>
		private int _currentSendingIndex = 0; // Sending animation
		private LayoutManager _layoutManager = null; // Support dynamic lays
		private PictureBox _theLogo = null; // Logo icon in title bar region
		/// <summary>
		/// Starts true and is cleared only by sendBlockTimer_Tick. While it is true,
		/// UserSelectedSignup returns without any message.
		/// </summary>
		private bool _sendBlocked = true; // Prevent double-click on Ok button
		/// <summary>
		/// EnterWindowChain fills this on activation, message boxes hand input back to it through
		/// SetInputWindow, and RemoveWindow releases it on closing.
		/// </summary>
		private IntPtr _hWnd = IntPtr.Zero; // Parent window handle

		/// <summary>
		/// Only the username is trimmed. The password is validated, sent and saved exactly as
		/// typed, including any leading or trailing spaces.
		/// </summary>
		public string ZendeNexUsername { get { return textBox_EmailAddress.Text.Trim(); } }
		public string ZendeNexPassword { get { return textBox_Password.Text; } }

		/// =======================
		/// Construction and setup

		// Constructor

		public SignupDlg ( )
			{
			// Win32 designer initialization

			InitializeComponent ( );

			// Custom control initialization

			CustomControlInit ( );
			// Must follow CustomControlInit, because the text boxes it fills are created there.
			LoadUserInfo ( );

			// Title bar

			_theLogo = AppGlobal.Logo;
			this.Controls.Add ( _theLogo );
			// UserSelectedSignup casts Menu to AppMainMenu, so assigning a menu of another type
			// would make those casts throw.
			this.Menu = new zendeNex.Controls.AppMainMenu ( );

			// Controls

			_thumbPadNav = new ThumbPadNavManager ( panel_Host );
			// The three custom controls share one group name. Dispose clears groups through
			// GroupingManager.
			this.textBox_EmailAddress.Group = "SignupDlg";
			this.textBox_Password.Group = "SignupDlg";
			this.button_Signup.Group = "SignupDlg";

			// Initial focus goes to the email box. OnActivated and the timer tick later move the
			// selection to the sign-up button.
			this.textBox_EmailAddress.Select ( );
			this.Text = BuildConfig.UI_WindowTitle;

			// These replace the placeholder texts assigned in InitializeComponent.
			this.label_Sending.Text     = UIStrings.General_Sending;
			this.label_InfoText.Text    = UIStrings.General_Notes;
			this.label_Whiteboards.Text = UIStrings.SignupDlg_Header01;
			this.label_Version.Text     = UIStrings.SignupDlg_Header02;
			this.label_Signup.Text      = UIStrings.SignupDlg_Signup;
			this.label_Password.Text    = UIStrings.SignupDlg_Password;
			this.label_Email.Text       = UIStrings.SignupDlg_Email;

			// Layout manager entries

			_layoutManager = new LayoutManager ( this );
			// Only the sending overlay passes true as the last argument.
			_layoutManager.AddCenteredControl ( _theLogo, true, false );
			_layoutManager.AddCenteredControl ( this.panel_Host, true, false );
			_layoutManager.AddCenteredControl ( this.panel_SendingBorder, true, true );

			// Child font scaling works oppositely from laying out child controls

			this.label_InfoText.Font  = new Font ( "Tahoma", 9, FontStyle.Regular );
			// Overrides the 12-point indicator font set in InitializeComponent.
			this.label_Indicator.Font = new Font ( "Tahoma", 9, FontStyle.Regular );
			}

		// IDisposable destructor

		void System.IDisposable.Dispose ( )
			{
			// Parent controls

			GroupingManager.ClearAllGroups ( );
			// The null check and reset make a second Dispose call skip the navigation manager.
			if ( _thumbPadNav != null )
				{
				_thumbPadNav.Dispose ( );
				_thumbPadNav = null;
				}

			// Base class

			base.Dispose ( );
			}

		/// ==========================
		/// Control action delegates

		// Save and exit

		private void UserSelectedSignup ( )
			{
			// Filter non-sence

			if ( _sendBlocked )
				return;

			// Flow: validate the input, show the overlay, send with a refresh callback, save and
			// confirm on success, then always close.
			AppGlobal.LogDebug ( "UserSelectedSignup()" );

			// ------------------------------------
			// Preflight user input

			String Error = "";

			// Errors accumulate into one message box. For example, an empty email together with an
			// empty password shows both the email and the password-required messages. A password
			// gets at most one message, either required or invalid.
			if ( AppGlobal.IsNullOrEmpty ( this.ZendeNexUsername ) ||
				!AppGlobal.EmailPattern.IsMatch ( this.ZendeNexUsername ) )
				Error += UIErrorMessages.EmailInvalid + "\r\n\r\n";

			if ( AppGlobal.IsNullOrEmpty ( this.ZendeNexPassword ) )
				Error += UIErrorMessages.PasswordRequired + "\r\n";
			else
				if ( !AppGlobal.PasswordPattern.IsMatch ( this.ZendeNexPassword ) )
					Error += UIErrorMessages.PasswordInvalid + "\r\n";

			if ( Error.Length > 0 )
				{
				// The dialog stays open so the user can correct the input, and input is handed
				// back to this window afterwards.
				MessageBox.Show ( Error );
				Win32WindowManager.SetInputWindow ( _hWnd );
				AppGlobal.LogDebug ( "UserSelectedSignup(): " + Error );
				return;
				}

			// ------------------------------------
			// Activate connection indicator

			this.panel_SendingBorder.BringToFront ( );
			// The overlay and the disabled menus are both undone in the finally block.
			this.panel_SendingBorder.Visible = true;
			((Controls.AppMainMenu) Menu).MenusEnabled = false;

			// Because of finally, the dialog closes whether the send returns true, returns false
			// or throws. On false, nothing is saved and no message appears.
			try
				{
				// Force screen refresh only once manually

				this.Refresh ( );

				// ------------------------------------
				// Send request

				SendManager Sender = new SendManager ( );

				// The send runs on the UI thread and calls RefreshWhileSending while it works.
				// Values are saved only when it returns true.
				if ( Sender.SignUpViaHTTP ( this.ZendeNexUsername, this.ZendeNexPassword, new SendManager.RefreshCallback ( RefreshWhileSending ) ) )
					{
					// Save user values

					SaveUserInfo ( );

					// Show confirmation

					String ConfirmMsg;

					// The disposition is read from static SendManager state after the call, not
					// from Sender.
					if ( SendManager.SignUpDisposition == SendManager.SignUpDispositions.AccountAlreadyExists )
						ConfirmMsg = UIErrorMessages.SignUpAlreadyDone;
					else
						{
						ConfirmMsg = UIErrorMessages.SignUpSucceeded;
						// The placeholder is replaced with the trimmed address that was sent.
						ConfirmMsg = ConfirmMsg.Replace ( "{email_address}", this.ZendeNexUsername );
						}

					MessageBox.Show ( ConfirmMsg );
					Win32WindowManager.SetInputWindow ( _hWnd );
					AppGlobal.LogDebug ( "UserSelectedSignup(): " + ConfirmMsg );
					}
				}
			finally
				{
				((Controls.AppMainMenu) Menu).MenusEnabled = true;
				this.panel_SendingBorder.Visible = false;
				this.Refresh ( );
				// Close raises OnClosing and OnClosed, which release the handle and reactivate the
				// main window.
				this.Close ( );
				}
			}

		// Refresh callback

		private void RefreshWhileSending ( )
			{
			// 'Fake' a sending indicator

			_currentSendingIndex = ( _currentSendingIndex + 1 ) >= AppGlobal.SendingSequence.Length ? 0 : _currentSendingIndex + 1;
			this.label_Indicator.Text = AppGlobal.SendingSequence [ _currentSendingIndex ];

			// Repaint

			this.Refresh ( );
			}

		// Load from config values

		private void LoadUserInfo ( )
			{
			// Pre-fills both boxes with the values saved by the last successful sign-up.
			this.textBox_EmailAddress.Text = ConfigManager.GetValue ( "zendeNexUsername" );
			this.textBox_Password.Text = ConfigManager.GetValue ( "zendeNexPassword" );
			}

		// Save to config values

		private void SaveUserInfo ( )
			{
			ConfigManager.SetValue ( "zendeNexUsername", this.ZendeNexUsername );
			ConfigManager.SetValue ( "zendeNexPassword", this.ZendeNexPassword );

			// SetValue alone only stages the values; this call persists them.
			ConfigManager.SaveConfigValues ( );
			}

		/// ======================================
		/// Form behavior override event handlers

		// Restore parent on closing

		protected override void OnClosing ( CancelEventArgs e )
			{
			// Unwind

			base.OnClosing(e);
			// RemoveWindow takes the handle by ref, so it may change _hWnd after the base handler
			// runs.
			Win32WindowManager.RemoveWindow ( ref _hWnd );
			}

		// Restore focus to parent dialog when closed

		protected override void OnClosed ( EventArgs e )
			{
			// Workaround mono window manager failure to activate parents

			base.OnClosed ( e );
			// Runs after base.OnClosed so that the main window regains activation once this dialog
			// is gone.
			Win32WindowManager.ActivateMainWindow ( );
			}

		// Form behavior override event handlers

		protected override void OnActivated ( EventArgs e )
			{
			// Unwind to base

			base.OnActivated ( e );
			// Fills _hWnd by ref. Every activation passes through here, not just the first.
			Win32WindowManager.EnterWindowChain ( ref _hWnd );

			// Init

			this.button_Signup.Select ( );

			// Enable send after one second

			Timer ShowDelay = new Timer ( );
			ShowDelay.Interval = 1000;
			ShowDelay.Tick += new EventHandler ( sendBlockTimer_Tick );
			ShowDelay.Enabled = true;
			}

		// Enable send after one second

		private void sendBlockTimer_Tick ( object sender, EventArgs e )
			{
			// The timer is unhooked, stopped and disposed, so each timer fires only once.
			_sendBlocked = false;

			( ( Timer ) sender ).Tick -= new EventHandler ( sendBlockTimer_Tick );
			( ( Timer ) sender ).Enabled = false;
			( ( Timer ) sender ).Dispose ( );

			this.button_Signup.Select ( );
			}

		// Control action event handlers

		private void button_Signup_Click ( object sender, EventArgs e )
			{
			UserSelectedSignup ( );
			}

		private void button_Signup_KeyUp ( object sender, KeyEventArgs e )
			{
			// Hot-key

			if ( e.KeyCode != Keys.Return )
				return;

			UserSelectedSignup ( );
			}

		/// ====================================
		/// Annotated custom controls init only

		private void CustomControlInit ( )
			{
			// Instantiate

			this.textBox_EmailAddress = new Controls.AppTextBox ( );
			this.textBox_Password = new Controls.AppTextBox ( );
			this.button_Signup = new Controls.AppButton ( );

			// Calculated tab-index is launched in order of widget creation

			textBox_EmailAddress.Location = panel_LocEmail.Location;
			textBox_EmailAddress.Size     = panel_LocEmail.Size;
			textBox_EmailAddress.Font     = new Font ( "Tahoma", 8, FontStyle.Regular );
			this.textBox_EmailAddress.TabIndex = 0;

			textBox_Password.Location = panel_LocPassword.Location;
			textBox_Password.Size     = panel_LocPassword.Size;
			textBox_Password.Font     = new Font ( "Tahoma", 8, FontStyle.Regular );
			this.textBox_Password.TabIndex = 2;

			button_Signup.Location  = panel_LocSignup.Location;
			button_Signup.Size      = panel_LocSignup.Size;
			// Both ButtonText and Text are set to the same label.
			button_Signup.ButtonText = "Sign-up";
			button_Signup.ForeColor = Color.FromArgb ( 15, 81, 125 );
			this.button_Signup.TabIndex = 1;
			this.button_Signup.Text = "Sign-up";

			button_Signup.Click += new EventHandler ( button_Signup_Click );
			button_Signup.KeyUp += new KeyEventHandler ( button_Signup_KeyUp );

			// SignupDlg

			this.panel_Host.Controls.Add ( this.textBox_EmailAddress );
			this.panel_Host.Controls.Add ( this.textBox_Password );
			this.panel_Host.Controls.Add ( this.button_Signup );
			}

		/// ===================================================================
		/// From here on down it's all automatically serialized Win32 crapware

		private void InitializeComponent ( )
			{
			// Create

			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager ( typeof ( SignupDlg ) );

			this.label_InfoText       = new Label ( );
			this.panel_SendingBorder  = new Panel ( );
			this.panel_SendingBody    = new Panel ( );
			this.label_Indicator      = new Label ( );
			this.label_Sending        = new Label ( );
			this.panel_Host           = new Panel ( );
			this.label_Whiteboards    = new Label ( );
			this.label_Version        = new Label ( );
			this.panel_LocSignup      = new Panel ( );
			this.label_Signup         = new Label ( );
			this.panel_LocEmail       = new Panel ( );
			this.label_Email          = new Label ( );
			this.panel_LocPassword    = new Panel ( );
			this.label_Password       = new Label ( );

			// Init

			this.label_InfoText.ForeColor = Color.FromArgb ( 19, 72, 124 );
			this.label_InfoText.Location = new Point ( 4, 92 );
			this.label_InfoText.Size = new Size ( 168, 49 );
			// These literal texts are placeholders that the constructor overwrites with UIStrings
			// values.
			this.label_InfoText.Text = "UIStrings.General_Notes";
			this.label_InfoText.TextAlign = ContentAlignment.TopCenter;

			this.panel_SendingBorder.BackColor = Color.FromArgb ( 0, 30, 163 );
			this.panel_SendingBorder.Controls.Add ( this.panel_SendingBody );
			this.panel_SendingBorder.Location = new Point ( 30, 17 );
			this.panel_SendingBorder.Size = new Size ( 180, 176 );
			// The overlay stays hidden until a send starts.
			this.panel_SendingBorder.Visible = false;

			// The 176×172 white body sits 2 pixels inside the 180×176 border panel, so the
			// border's blue shows as a 2-pixel frame.
			this.panel_SendingBody.Controls.Add ( this.label_InfoText );
			this.panel_SendingBody.Controls.Add ( this.label_Indicator );
			this.panel_SendingBody.Controls.Add ( this.label_Sending );
			this.panel_SendingBody.BackColor = Color.White;
			this.panel_SendingBody.Location = new Point ( 2, 2 );
			this.panel_SendingBody.Size = new Size ( 176, 172 );

			this.label_Indicator.Font = new Font ( "Tahoma", 12, FontStyle.Regular );
			this.label_Indicator.Location = new Point ( 2, 48 );
			this.label_Indicator.Size = new Size ( 170, 23 );
			// Replaced with a SendingSequence entry on the first refresh callback.
			this.label_Indicator.Text = ">-------";
			this.label_Indicator.TextAlign = ContentAlignment.TopCenter;

			this.label_Sending.Font = new Font ( "Tahoma", 9, FontStyle.Bold );
			this.label_Sending.ForeColor = Color.FromArgb ( 19, 72, 124 );
			this.label_Sending.Location = new Point ( 3, 25 );
			this.label_Sending.Size = new Size ( 170, 20 );
			this.label_Sending.Text = "UIStrings.General_Sending";
			this.label_Sending.TextAlign = ContentAlignment.TopCenter;

			this.panel_Host.Controls.Add ( this.label_Signup );
			this.panel_Host.Controls.Add ( this.label_Email );
			this.panel_Host.Controls.Add ( this.label_Whiteboards );
			this.panel_Host.Controls.Add ( this.label_Version );
			this.panel_Host.Controls.Add ( this.panel_LocSignup );
			this.panel_Host.Controls.Add ( this.panel_LocEmail );
			this.panel_Host.Controls.Add ( this.panel_LocPassword );
			this.panel_Host.Controls.Add ( this.label_Password );
			this.panel_Host.Location = new Point ( 0, 40 );
			this.panel_Host.Size = new Size ( 240, 148 );

			this.label_Whiteboards.Font = new Font ( "Tahoma", 10, FontStyle.Bold );
			this.label_Whiteboards.ForeColor = Color.FromArgb ( 123, 190, 71 );
			this.label_Whiteboards.Location = new Point ( 3, 3 );
			this.label_Whiteboards.Size = new Size ( 234, 18 );
			this.label_Whiteboards.Text = "UIStrings.SignupDlg_Header01";
			this.label_Whiteboards.TextAlign = ContentAlignment.TopCenter;

			this.label_Version.Font = new Font ( "Tahoma", 8, FontStyle.Regular );
			this.label_Version.ForeColor = Color.Black;
			this.label_Version.Location = new Point ( 3, 20 );
			this.label_Version.Size = new Size ( 234, 14 );
			this.label_Version.Text = "UIStrings.SignupDlg_Header02";
			this.label_Version.TextAlign = ContentAlignment.TopCenter;

			this.panel_LocSignup.Enabled = false;
			this.panel_LocSignup.Location = new Point ( 148, 121 );
			this.panel_LocSignup.Size = new Size ( 92, 24 );
			this.panel_LocSignup.Visible = false;

			this.label_Signup.Font = new Font ( "Tahoma", 9, FontStyle.Bold );
			this.label_Signup.ForeColor = Color.FromArgb ( 123, 190, 71 );
			this.label_Signup.Location = new Point ( 3, 41 );
			this.label_Signup.Size = new Size ( 234, 20 );
			this.label_Signup.Text = "UIStrings.SignupDlg_Signup";

			this.panel_LocEmail.Enabled = false;
			this.panel_LocEmail.Location = new Point ( 86, 69 );
			this.panel_LocEmail.Size = new Size ( 151, 22 );
			this.panel_LocEmail.Visible = false;

			this.label_Email.Font = new Font ( "Tahoma", 8, FontStyle.Regular );
			this.label_Email.ForeColor = Color.FromArgb ( 15, 81, 125 );
			this.label_Email.Location = new Point ( 5, 70 );
			this.label_Email.Size = new Size ( 75, 17 );
			this.label_Email.Text = "UIStrings.SignupDlg_Email";

			this.panel_LocPassword.Enabled = false;
			this.panel_LocPassword.Location = new Point ( 86, 95 );
			this.panel_LocPassword.Size = new Size ( 151, 22 );
			this.panel_LocPassword.Visible = false;

			this.label_Password.Font = new Font ( "Tahoma", 8, FontStyle.Regular );
			this.label_Password.ForeColor = Color.FromArgb ( 15, 81, 125 );
			this.label_Password.Location = new Point ( 5, 97 );
			this.label_Password.Size = new Size ( 60, 17 );
			this.label_Password.Text = "UIStrings.SignupDlg_Password";

			// Activation

			this.ClientSize = new Size ( 240, 214 );
			// panel_Host is added before the overlay, and UserSelectedSignup still calls
			// BringToFront before showing the overlay.
			this.Controls.Add ( this.panel_Host );
			this.Controls.Add ( this.panel_SendingBorder );
			this.Icon = ( ( Icon ) ( resources.GetObject ( "$this.Icon" ) ) );
			}
		}
	}

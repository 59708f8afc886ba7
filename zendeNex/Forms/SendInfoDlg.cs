/*
 * Collects recipient email addresses and a message, validates them, and closes with
 * DialogResult.OK so the caller can read EmailAddress and EmailMessage. InitializeComponent builds
 * the labels and placeholder panels, and CustomControlInit then places the custom text boxes and
 * Send button over those panels. Each activation starts a 500 ms key block, and sending or key
 * handling is ignored until its timer ticks. Enter in the address box toggles a history picker
 * shown above the box. On send, the configured user address and each recipient are checked against
 * EmailPattern, and the recipients are saved to history.
 */
namespace zendeNex.Forms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using zendeNex.Controls;
    using zendeNex.Properties;

    public partial class SendInfoDlg : Form, IDisposable
    {
        /// <summary>
        /// Starts true, so input is blocked until the first activation's timer clears it; while
        /// set, UserSelectedSend and the address box KeyUp handler return early.
        /// </summary>
        private bool _bLoadBlock = true;
        /// <summary>
        /// Built over panel_Host in the constructor and released in the explicit Dispose.
        /// </summary>
        private ThumbPadNavManager _thumbPadNav = null;
        /// <summary>
        /// Stays null until ToggleHistoryPicker or UserSelectedSend first needs it, so every use
        /// checks for null.
        /// </summary>
        private AppHistoryPicker _historyPicker = null;
        private LayoutManager _layoutManager = null;
        /// <summary>
        /// Filled by EnterWindowChain on activation, passed to RemoveWindow on closing, and used to
        /// restore input after message boxes.
        /// </summary>
        private System.IntPtr _hWnd = System.IntPtr.Zero;

        public SendInfoDlg()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it reads the placeholder panels' bounds and
            // adds to panel_Host.
            CustomControlInit();

            // Build menu strip
            Menu = new AppMainMenu();

            this.textBox_EmailAddress.KeyUp += new KeyEventHandler(textBox_EmailAddress_KeyUp);

            // Stays disabled until defaultSelectTimer_Tick enables it after the first key block.
            this.textBox_EmailAddress.Enabled = false;
            _thumbPadNav = new ThumbPadNavManager(panel_Host);
            _thumbPadNav.KeyUp +=new KeyEventHandler(_thumbPadNav_KeyUp);

            _theLogo = AppGlobal.Logo;
            Controls.Add(_theLogo);

            // Moving focus to the message box or Send hides an open picker.
            this.textBox_EmailMessage.GotFocus += new EventHandler(NonEmailControlGotFocus);
            this.button_Send.GotFocus += new EventHandler(NonEmailControlGotFocus);

            // The same setting is read again in UserSelectedSend and must be a valid address
            // before anything is sent.
            this.label_MeAddy.Text = ConfigManager.GetValue("zendeNexUsername");

            // Attach AppButtonGroup
            this.textBox_EmailAddress.Group = "SendInfo";
            this.textBox_EmailMessage.Group = "SendInfo";
            this.button_Send.Group = "SendInfo";

            this.label_MeAddy.BringToFront();
            this.textBox_EmailAddress.BringToFront();
            this.textBox_EmailMessage.BringToFront();

            button_Send.Select();

            // Assign resources
            this.Text = BuildConfig.UI_WindowTitle;
            // Label texts come from UIStrings at runtime, overriding the texts set in
            // InitializeComponent.
            this.label_SendScanTo.Text = UIStrings.SendInfoDlg_Header;
            this.label_Me.Text = UIStrings.SendInfoDlg_Me;
            this.label_OtherEmail.Text = UIStrings.SendInfoDlg_Other;
            this.label_Message.Text = UIStrings.SendInfoDlg_Message;

            // The prompt text doubles as the empty marker: EmailAddress returns null while the box
            // holds exactly this string.
            this.textBox_EmailAddress.Text = UIStrings.SelectContactsText;

            // Layout Manager
            _layoutManager = new LayoutManager(this);

            _layoutManager.AddCenteredControl(_theLogo, true, false);
            _layoutManager.AddCenteredControl(this.panel_Host, true, false);

            // Keeps the picker anchored above the address box when the form size changes.
            this.Resize += new EventHandler(SendInfoDlg_Resize);
        }

        /// <summary>
        /// Explicit reimplementation, so it runs when disposed through IDisposable, as a using
        /// block does; a direct Dispose() call on a SendInfoDlg reference binds to the inherited
        /// public method instead. Nulling _thumbPadNav makes a second call skip its disposal.
        /// </summary>
        void IDisposable.Dispose()
        {
            GroupingManager.ClearAllGroups();

            if (_thumbPadNav != null)
            {
                _thumbPadNav.Dispose();
                _thumbPadNav = null;
            }

            base.Dispose();
        }

        public string EmailAddress
        { 
            get
            {
                // Only an exact match with the prompt counts as empty; any edit, even adding a
                // space, returns the raw text.
                if (this.textBox_EmailAddress.Text == UIStrings.SelectContactsText)
                    return null;

                return this.textBox_EmailAddress.Text;
            }
        }
        
        public string EmailMessage
        {
            get{return this.textBox_EmailMessage.Text;}
        }

        #region Local Methods

        /// <summary>
        /// The first call creates the picker and shows it. Later calls either commit the selected
        /// item and hide it, or show it again.
        /// </summary>
        private void ToggleHistoryPicker()
        {
            AppGlobal.LogDebug("ToggleHistoryPicker()");

            if (_historyPicker == null)
            {
                _historyPicker = new AppHistoryPicker();
                _historyPicker.ItemActivate += new EventHandler(_historyPicker_ItemActivate);

                Rectangle r = textBox_EmailAddress.BorderRect;
                _historyPicker.Size = new Size(r.Width, 80);

                Point p;
                // The picker lives on the form, but the box lives in panel_Host, so the point goes
                // panel to screen to form client. Example: a border top of 57 minus the 80 pixel
                // picker height gives -23 in panel coordinates; with the panel at y 40, that is
                // form y 17.
                p = new Point(r.Left, r.Location.Y - _historyPicker.Size.Height);
                p = panel_Host.PointToScreen(p);

                p = this.PointToClient(p);
                _historyPicker.Location = p;

                Controls.Add(_historyPicker);
                _historyPicker.BringToFront();
                // Focus returns to the box, so Enter, Up and Down keep reaching
                // textBox_EmailAddress_KeyUp, which drives the picker.
                textBox_EmailAddress.Focus();
                _historyPicker.Show();
            }
            else
            {
                if (_historyPicker.Visible) 
                {
                    // Get selected item
                    // Append to addtile box
                    // close picker

                    string s = _historyPicker.SelectedItem;
                    if (!AppGlobal.IsNullOrEmpty(s))
                    {
                        textBox_EmailAddress.Text += s + "; ";
                        textBox_EmailAddress.SelectionStart = textBox_EmailAddress.Text.Length;
                    }

                    _historyPicker.Hide();
                    textBox_EmailAddress.Focus();
                }
                else
                {
                    _historyPicker.BringToFront();
                    textBox_EmailAddress.Focus();
                    _historyPicker.Show();
                }
            }

        }

        /// <summary>
        /// Any invalid address shows a message and returns, leaving the dialog open. An empty
        /// recipient box skips the recipient check, so only the user's own address is required.
        /// </summary>
        private void UserSelectedSend()
        {
            AppGlobal.LogDebug("UserSelectedSend()");

            if (_bLoadBlock)
                return;

            String userEmail = ConfigManager.GetValue("zendeNexUsername");

            if (AppGlobal.IsNullOrEmpty(userEmail) || !AppGlobal.EmailPattern.IsMatch(userEmail))
            {
                MessageBox.Show(UIErrorMessages.EmailBad);
                // After the message box closes, input is pointed back at this dialog's window.
                Win32WindowManager.SetInputWindow(_hWnd);
                AppGlobal.LogDebug("UserSelectedSend(): EmailBad");
            }
            else
            {
                if (!AppGlobal.IsNullOrEmpty(this.EmailAddress))
                {
                    string[] AllEmailAddresses = this.EmailAddress.Split(AppGlobal.EmailParseTokens);
                    foreach (string addy in AllEmailAddresses)
                    {
                        if (!AppGlobal.IsNullOrEmpty(addy.Trim()) && !AppGlobal.EmailPattern.IsMatch(addy.Trim()))
                        {
                            MessageBox.Show(UIErrorMessages.EmailInvalid);
                            Win32WindowManager.SetInputWindow(_hWnd);
                            AppGlobal.LogDebug("UserSelectedSend(): EmailInvalid");
                            return;
                        }
                    }
                }

                // The picker may never have been opened, so it is created here only to record
                // history.
                if (this._historyPicker == null)
                    this._historyPicker = new AppHistoryPicker();

                this._historyPicker.UpdateHistory(this.EmailAddress);
                this._historyPicker.SaveHistory();

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Runs on every activation, so each return to the dialog ignores keys for 500 ms. Each
        /// call makes a fresh timer, and the tick handler disposes that timer.
        /// </summary>
        private void DoKeyBlock()
        {
            _bLoadBlock = true;

            Timer defaultSelectTimer = new Timer();
            defaultSelectTimer.Interval = 500;
            defaultSelectTimer.Tick += new EventHandler(defaultSelectTimer_Tick);
            defaultSelectTimer.Enabled = true;
        }
        #endregion

        #region Win32 Windowing Code
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // The handle is removed during closing, before OnClosed activates the main window.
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
            Win32WindowManager.EnterWindowChain(ref _hWnd);

            // Send gets focus on every activation, and the tick handler selects it again once the
            // block ends.
            this.button_Send.Select();

            DoKeyBlock();
        }
        #endregion

        #region Events

        private void SendInfoDlg_Resize(object sender, System.EventArgs e)
        {
            if (_historyPicker != null)
            {
                Point p;
                // Uses the box's Location here rather than the BorderRect used when the picker was
                // first placed.
                p = new Point(textBox_EmailAddress.Left, textBox_EmailAddress.Location.Y - _historyPicker.Size.Height);
                p = panel_Host.PointToScreen(p);

                p = this.PointToClient(p);
                _historyPicker.Location = p;
            }
        }

        /// <summary>
        /// Fires once: it unhooks, stops and disposes its own timer, enables the address box, and
        /// lifts the block.
        /// </summary>
        private void defaultSelectTimer_Tick(object sender, EventArgs e)
        {
            this.textBox_EmailAddress.Enabled = true;
            _bLoadBlock = false;
            ((Timer)sender).Tick -= defaultSelectTimer_Tick;
            ((Timer)sender).Enabled = false;
            ((Timer)sender).Dispose();

            button_Send.Select();
        }

        private void textBox_EmailAddress_KeyUp(object sender, KeyEventArgs e)
        {
            if (_bLoadBlock)
                return;

            switch (e.KeyCode)
            {
                // Enter opens the picker or commits its selection. Up and Down only move the
                // selection while the picker is visible.
                case Keys.Enter: 
                    ToggleHistoryPicker(); 
                    e.Handled = true; 
                    break;
                case Keys.Down:
                    if (_historyPicker != null && _historyPicker.Visible)
                    {
                        _historyPicker.SelectNext();
                        e.Handled = true;
                    }
                    break;
                case Keys.Up:
                    if (_historyPicker != null && _historyPicker.Visible)
                    {
                        _historyPicker.SelectPrevious();
                        e.Handled = true;
                    }
                    break;
                case Keys.Right:
                    break;
            }
        }

        private void _historyPicker_ItemActivate(Object sender, EventArgs e)
        {
            // Activation goes through the visible branch of ToggleHistoryPicker, which appends the
            // item and hides the picker.
            ToggleHistoryPicker();
        }

        private void NonEmailControlGotFocus(object sender, EventArgs e)
        {
            if (_historyPicker != null && _historyPicker.Visible)
                _historyPicker.Hide();
        }

        private void button_Send_Click(object sender, System.EventArgs e)
        {
            UserSelectedSend();
        }

        private void button_Send_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter on the focused button sends the same way as a click.
            if (e.KeyCode == Keys.Enter)
            {
                UserSelectedSend();
            }
        }

        private void _thumbPadNav_KeyUp(object sender, KeyEventArgs e)
        {
            // With the picker hidden, Left and Right change the tab stop only while Send has
            // focus; Left selects down and Right selects up. With the picker open, the keys
            // navigate away only when nothing is selected, hiding the picker first.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                if (_historyPicker == null || !_historyPicker.Visible)
                {
                    if (!button_Send.Focused)
                        return;

                    if (e.KeyCode == Keys.Left)
                        _thumbPadNav.SelectTabStopControlDown();
                    else
                        _thumbPadNav.SelectTabStopControlUp();
                }
                else
                {
                    if (AppGlobal.IsNullOrEmpty(_historyPicker.SelectedItem))
                    {
                        // Hide picker
                        _historyPicker.Hide();

                        // Navigate from input
                        if (e.KeyCode == Keys.Left)
                            _thumbPadNav.SelectTabStopControlDown();
                        else
                            _thumbPadNav.SelectTabStopControlUp();
                    }
                }
            }
        }
    #endregion

    #region Custom Controls
        /// <summary>
        /// Copies each placeholder panel's bounds, so the designer layout fixes where the custom
        /// controls sit. They are added to panel_Host, the same parent as the panels, so the
        /// coordinates match. Tab order is message 0, address 1, Send 2.
        /// </summary>
        private void CustomControlInit()
        {
            textBox_EmailAddress = new AppTextBox();
            textBox_EmailMessage = new AppTextBox();
            button_Send = new AppButton();

            textBox_EmailAddress.Location = this.panel_LocOtherEmail.Location;
            textBox_EmailAddress.Size = this.panel_LocOtherEmail.Size;
            textBox_EmailAddress.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            textBox_EmailAddress.TabIndex = 1;

            textBox_EmailMessage.Location = this.panel_LocMessage.Location;
            textBox_EmailMessage.Size = this.panel_LocMessage.Size;
            textBox_EmailMessage.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            textBox_EmailMessage.TabIndex = 0;

            button_Send.Location = this.panel_LocSend.Location;
            button_Send.Size = this.panel_LocSend.Size;
            button_Send.ButtonText = "Send";
            button_Send.ForeColor = Color.FromArgb(15, 81, 125);
            button_Send.TabIndex = 2;
            button_Send.Text = "Send";

            button_Send.Click += new EventHandler(this.button_Send_Click);
            button_Send.KeyUp += new KeyEventHandler(this.button_Send_KeyUp);

            panel_Host.Controls.Add(textBox_EmailMessage);
            panel_Host.Controls.Add(button_Send);
            panel_Host.Controls.Add(textBox_EmailAddress);
        }
    #endregion
    }
}

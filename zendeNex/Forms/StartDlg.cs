/*
 * Start-up screen that shows a header, three numbered steps and a Next button that closes the
 * screen. The constructor builds the designer controls and places the Next button at a hidden
 * placeholder's spot. It then adds the logo, the menu and the key navigator, fills in the texts
 * and registers the layout. Each activation joins the window chain and starts a one-shot timer
 * that lifts the input block. Closing leaves the chain and brings the main window forward, and
 * disposal clears the button groups before freeing the navigator.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using zendeNex.Controls;
namespace zendeNex.Forms
{
    /// <summary>
    /// IDisposable is listed again so Dispose can be re-implemented explicitly. A call through the
    /// interface runs the Dispose below, while a call on the form itself uses the inherited
    /// Dispose.
    /// </summary>
    public class StartDlg :
        System.Windows.Forms.Form,
        System.IDisposable
    {
        /// <summary>
        /// Applied in the constructor to both the splash band and the steps panel, so the steps
        /// area blends into the band behind it.
        /// </summary>
        private static System.Drawing.Color _SplashColor = System.Drawing.Color.FromArgb(237, 244, 255);
        System.Windows.Forms.Panel panel_SplashBand;
        System.Windows.Forms.Panel panel_HostSteps;
        System.Windows.Forms.Label label_Step03;
        System.Windows.Forms.Label label_Step02;
        System.Windows.Forms.Label label3;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.Label label_Step01;
        System.Windows.Forms.Label label_Easy;
        System.Windows.Forms.Label label1;
        System.Windows.Forms.Panel panel_HostHeader;
        System.Windows.Forms.Label label_Version;
        System.Windows.Forms.Label label_Whiteboards;
        System.Windows.Forms.PictureBox theLogo;
        System.Windows.Forms.Panel panel_HostButton;
        System.Windows.Forms.Panel panel_LocNext;
        zendeNex.Controls.AppButton button_Next;
        /// <summary>
        /// Stays true until the first start-up timer tick; while it is true, Next and Enter are
        /// ignored.
        /// </summary>
        bool _bLoadBlock = true;
        /// <summary>
        /// Built in the constructor over panel_HostButton's controls. Dispose frees it and sets it
        /// to null.
        /// </summary>
        private ThumbPadNavManager _thumbPadNav = null;
        private LayoutManager _layoutManager = null;
        /// <summary>
        /// Passed by ref to EnterWindowChain in OnActivated and to RemoveWindow in OnClosing, so
        /// those calls can read and change it. It starts at IntPtr.Zero.
        /// </summary>
        private IntPtr _hWnd = IntPtr.Zero;
        public StartDlg() :
            base()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it reads panel_LocNext and adds the
            // button to panel_HostButton.
            CustomControlInit();
            // AppGlobal.Logo makes a new PictureBox for this dialog, and the layout manager
            // centers it horizontally below.
            this.theLogo = AppGlobal.Logo;
            this.Controls.Add(this.theLogo);
            // Each dialog gets its own AppMainMenu instance.
            this.Menu = new AppMainMenu();
            // Navigation goes over panel_HostButton's controls, so button_Next has to be added
            // before this line.
            _thumbPadNav = new ThumbPadNavManager(this, this.panel_HostButton.Controls);
            _thumbPadNav.KeyUp += new KeyEventHandler(_thumbPadNav_KeyUp);
            this.panel_SplashBand.BackColor = StartDlg._SplashColor;
            this.panel_HostSteps.BackColor = StartDlg._SplashColor;
            // Next is selected here and again on every activation and after the timer tick, so
            // focus stays on the only button.
            button_Next.Select();
            // The designer texts are placeholders like "UIStrings.StartDlg_Header01", which these
            // resource strings overwrite at run time.
            this.Text = zendeNex.Properties.BuildConfig.UI_WindowTitle;
            this.label_Whiteboards.Text = zendeNex.Properties.UIStrings.StartDlg_Header01;
            this.label_Version.Text = zendeNex.Properties.UIStrings.StartDlg_Header02;
            this.label_Easy.Text = zendeNex.Properties.UIStrings.StartDlg_InfoLine01;
            this.label_Step01.Text = zendeNex.Properties.UIStrings.StartDlg_InfoLine02;
            this.label_Step02.Text = zendeNex.Properties.UIStrings.StartDlg_InfoLine03;
            this.label_Step03.Text = zendeNex.Properties.UIStrings.StartDlg_InfoLine04;
            _layoutManager = new LayoutManager(this);
            // Pinned on the left and right with zero offsets, so the band stretches across the
            // full width of the form.
            LayoutManager.AnchorSides anchorSplashBand = new LayoutManager.AnchorSides(true, true, false, false);
            anchorSplashBand.OffsetLeft = 0;
            anchorSplashBand.OffsetRight = 0;
            _layoutManager.AddAnchoredControl(this.panel_SplashBand, anchorSplashBand);
            // The logo, header, steps panel and button host are registered with the same flags.
            // The splash band is anchored instead of centered.
            _layoutManager.AddCenteredControl(this.theLogo, true, false);
            _layoutManager.AddCenteredControl(this.panel_HostHeader, true, false);
            _layoutManager.AddCenteredControl(this.panel_HostSteps, true, false);
            _layoutManager.AddCenteredControl(this.panel_HostButton, true, false);
        }
        void IDisposable.Dispose()
        {
            // All button groups are cleared, including "StartDlg", before the key navigator and
            // the form are disposed.
            GroupingManager.ClearAllGroups();
            // Because of the null check and reset, a second Dispose call skips the navigator
            // instead of disposing it twice.
            if (_thumbPadNav != null)
            {
                _thumbPadNav.Dispose();
                _thumbPadNav = null;
            }
            base.Dispose();
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Takes this window out of the chain it joined in OnActivated, after the base class
            // has raised Closing.
            Win32WindowManager.RemoveWindow(ref _hWnd);
        }
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Once this screen has closed, the main window is brought back to the front.
            Win32WindowManager.ActivateMainWindow();
        }
        protected override void OnActivated(System.EventArgs e)
        {
            base.OnActivated(e);
            // Runs on every activation with the same field, not only the first.
            Win32WindowManager.EnterWindowChain(ref _hWnd);
            button_Next.Select();
            // A new 500 ms timer is started on every activation, so the screen accepts Next
            // roughly half a second after it first comes up. _bLoadBlock is never set back to
            // true, so later activations do not block again.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 500;
            timer.Tick += new EventHandler(defaultSelectTimer_Tick);
            timer.Enabled = true;
        }
        private void defaultSelectTimer_Tick(object sender, System.EventArgs e)
        {
            // Until the first tick, _bLoadBlock makes both Click and Enter on Next do nothing, so
            // a key or tap still held from the previous screen cannot close this one. The timer is
            // unhooked, stopped and disposed here so it fires only once.
            _bLoadBlock = false;
            ((System.Windows.Forms.Timer)sender).Tick -= new EventHandler(defaultSelectTimer_Tick);
            ((System.Windows.Forms.Timer)sender).Enabled = false;
            ((System.Windows.Forms.Timer)sender).Dispose();
            // Focus is put back on Next now that it accepts input.
            button_Next.Select();
        }
        private void _thumbPadNav_KeyUp(object sender, KeyEventArgs e)
        {
            // Left moves to the next tab stop down and Right to the next one up. Enter is passed
            // on to the Next handler, so it obeys the same start-up block.
            if (e.KeyCode == Keys.Left)
                _thumbPadNav.SelectTabStopControlDown();
            else if (e.KeyCode == Keys.Right)
                _thumbPadNav.SelectTabStopControlUp();
            else if (e.KeyCode == Keys.Enter)
                this.button_Next_KeyUp(sender, e);
        }
        /// <summary>
        /// Close raises Closing and then Closed, which run OnClosing and OnClosed above.
        /// </summary>
        private void button_Next_Click(object sender, System.EventArgs e)
        {
            if (_bLoadBlock == true)
                return;
            this.Close();
        }
        /// <summary>
        /// Also reached from _thumbPadNav_KeyUp with Enter. The key check means other keys released
        /// on the button do nothing.
        /// </summary>
        private void button_Next_KeyUp(object sender, KeyEventArgs e)
        {
            if (_bLoadBlock == true)
                return;
            if (e.KeyCode == System.Windows.Forms.Keys.Enter)
                this.Close();
        }
        private void CustomControlInit()
        {
            button_Next = new zendeNex.Controls.AppButton();
            button_Next.BackColor = Color.White;
            // ButtonText and Text are both set to "Next".
            button_Next.ButtonText = "Next";
            button_Next.ForeColor = Color.FromArgb(15, 81, 125);
            button_Next.Group = "StartDlg";
            // The button takes the place of panel_LocNext, which InitializeComponent must have
            // created and sized first. That panel is hidden and disabled and only marks the
            // position, 72x24 at (165, 0) within panel_HostButton.
            button_Next.Location = this.panel_LocNext.Location;
            button_Next.Size = this.panel_LocNext.Size;
            // Starts in the selected state before the form is shown.
            button_Next.Selected = true;
            button_Next.TabIndex = 0;
            button_Next.Text = "Next";
            this.button_Next.Click += new System.EventHandler(this.button_Next_Click);
            this.button_Next.KeyUp += new System.Windows.Forms.KeyEventHandler(this.button_Next_KeyUp);
            this.panel_HostButton.Controls.Add(this.button_Next);
        }
        /// <summary>
        /// Designer layout for a 240x214 client area. The header panel sits at y 40, the splash
        /// band at y 76 and the button host at y 161. The logo is not created here; the constructor
        /// adds it. Inside the steps panel, at (4, 4) in the band, the rows are 16 apart at y 22,
        /// 38 and 54. The numbers "1." to "3." sit at x 48 and the step texts at x 64.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(StartDlg));
            this.panel_SplashBand = new System.Windows.Forms.Panel();
            this.panel_HostSteps = new System.Windows.Forms.Panel();
            this.label_Step03 = new System.Windows.Forms.Label();
            this.label_Step02 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label_Step01 = new System.Windows.Forms.Label();
            this.label_Easy = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel_HostHeader = new System.Windows.Forms.Panel();
            this.label_Version = new System.Windows.Forms.Label();
            this.label_Whiteboards = new System.Windows.Forms.Label();
            this.panel_HostButton = new System.Windows.Forms.Panel();
            this.panel_LocNext = new System.Windows.Forms.Panel();
            this.panel_SplashBand.Controls.Add(this.panel_HostSteps);
            this.panel_SplashBand.Location = new System.Drawing.Point(0, 76);
            this.panel_SplashBand.Size = new System.Drawing.Size(240, 79);
            this.panel_HostSteps.Controls.Add(this.label_Step03);
            this.panel_HostSteps.Controls.Add(this.label_Step02);
            this.panel_HostSteps.Controls.Add(this.label3);
            this.panel_HostSteps.Controls.Add(this.label2);
            this.panel_HostSteps.Controls.Add(this.label_Step01);
            this.panel_HostSteps.Controls.Add(this.label_Easy);
            this.panel_HostSteps.Controls.Add(this.label1);
            this.panel_HostSteps.Location = new System.Drawing.Point(4, 4);
            this.panel_HostSteps.Size = new System.Drawing.Size(233, 72);
            this.label_Step03.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label_Step03.ForeColor = System.Drawing.Color.FromArgb(15, 81, 125);
            this.label_Step03.Location = new System.Drawing.Point(64, 54);
            this.label_Step03.Size = new System.Drawing.Size(154, 18);
            this.label_Step03.Text = "UIStrings.StartDlg_InfoLine04";
            this.label_Step02.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label_Step02.ForeColor = System.Drawing.Color.FromArgb(15, 81, 125);
            this.label_Step02.Location = new System.Drawing.Point(64, 38);
            this.label_Step02.Size = new System.Drawing.Size(154, 18);
            this.label_Step02.Text = "UIStrings.StartDlg_InfoLine03";
            this.label3.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label3.ForeColor = System.Drawing.Color.FromArgb(123, 190, 71);
            this.label3.Location = new System.Drawing.Point(48, 54);
            this.label3.Size = new System.Drawing.Size(23, 20);
            this.label3.Text = "3.";
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.Color.FromArgb(123, 190, 71);
            this.label2.Location = new System.Drawing.Point(48, 38);
            this.label2.Size = new System.Drawing.Size(23, 20);
            this.label2.Text = "2.";
            this.label_Step01.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label_Step01.ForeColor = System.Drawing.Color.FromArgb(15, 81, 125);
            this.label_Step01.Location = new System.Drawing.Point(64, 22);
            this.label_Step01.Size = new System.Drawing.Size(154, 18);
            this.label_Step01.Text = "UIStrings.StartDlg_InfoLine02";
            this.label_Easy.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label_Easy.ForeColor = System.Drawing.Color.FromArgb(123, 190, 71);
            this.label_Easy.Location = new System.Drawing.Point(35, 0);
            this.label_Easy.Size = new System.Drawing.Size(152, 20);
            this.label_Easy.Text = "UIStrings.StartDlg_InfoLine01";
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.FromArgb(123, 190, 71);
            this.label1.Location = new System.Drawing.Point(48, 22);
            this.label1.Size = new System.Drawing.Size(23, 20);
            this.label1.Text = "1.";
            this.panel_HostHeader.Controls.Add(this.label_Version);
            this.panel_HostHeader.Controls.Add(this.label_Whiteboards);
            this.panel_HostHeader.Location = new System.Drawing.Point(3, 40);
            this.panel_HostHeader.Size = new System.Drawing.Size(234, 34);
            this.label_Version.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label_Version.ForeColor = System.Drawing.Color.Black;
            this.label_Version.Location = new System.Drawing.Point(0, 22);
            this.label_Version.Size = new System.Drawing.Size(234, 14);
            this.label_Version.Text = "UIStrings.StartDlg_Header02";
            this.label_Version.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label_Whiteboards.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.label_Whiteboards.ForeColor = System.Drawing.Color.FromArgb(123, 190, 71);
            this.label_Whiteboards.Location = new System.Drawing.Point(0, 2);
            this.label_Whiteboards.Size = new System.Drawing.Size(234, 20);
            this.label_Whiteboards.Text = "UIStrings.StartDlg_Header01";
            this.label_Whiteboards.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.panel_HostButton.Controls.Add(this.panel_LocNext);
            this.panel_HostButton.Location = new System.Drawing.Point(0, 161);
            this.panel_HostButton.Size = new System.Drawing.Size(240, 24);
            this.panel_LocNext.Enabled = false;
            this.panel_LocNext.Location = new System.Drawing.Point(165, 0);
            this.panel_LocNext.Size = new System.Drawing.Size(72, 24);
            this.panel_LocNext.Visible = false;
            this.ClientSize = new System.Drawing.Size(240, 214);
            this.Controls.Add(this.panel_SplashBand);
            this.Controls.Add(this.panel_HostHeader);
            this.Controls.Add(this.panel_HostButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        }
    }
}

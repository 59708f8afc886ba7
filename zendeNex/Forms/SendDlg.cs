/*
 * Lets the user page through a list of scanned pages and delete pages, then close the dialog with
 * an action that the caller reads from ButtonPressed. The constructor copies the given list, shows
 * its last page, and sets up custom buttons placed over hidden placeholder panels. The arrow
 * buttons and the Left/Right keys move the current index through ShowNextImage and
 * ShowPreviousImage. Each of these reloads the thumbnail through LoadImageFromScanImage, which
 * then refreshes the page label and buttons through UpdateDisplay. Delete removes the current
 * page, hands it to DeleteCallback and then disposes it. Add closes at once, while Next is ignored
 * until a one-second timer started on activation has ticked.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Imaging;
using System.Windows.Forms;

using zendeNex.Controls;
using zendeNex.Properties;

namespace zendeNex.Forms {
	public class SendDlg : System.Windows.Forms.Form, IDisposable {

		/// <summary>
		/// Result reported through ButtonPressed. If the form closes by any other route, the field
		/// keeps its default value of 0, which matches none of these members.
		/// </summary>
		public enum Actions : short {
			Add = 10,
			Delete = 20,
			Next = 30
		}

		public delegate void DeleteCallbackDelegate (ScanImage deletedImage);

		/// <summary>
		/// Raised by Delete with the removed page while the page is still undisposed. The page is
		/// disposed after the handlers return.
		/// </summary>
		public event DeleteCallbackDelegate DeleteCallback;

		/// <summary>
		/// A copy of the caller's list, so removals here leave the caller's ArrayList unchanged.
		/// Both lists still refer to the same ScanImage objects.
		/// </summary>
		private ArrayList _pagesList;

		/// <summary>
		/// Position in _pagesList of the page being shown. It becomes -1 once the last remaining
		/// page is deleted.
		/// </summary>
		private int _currentPageIndex;

		private System.Windows.Forms.Panel panel_Host;
		private SendDlg.Actions _buttonPressed;
		private System.Windows.Forms.Panel panel_LocRightArrow;
		private System.Windows.Forms.Panel panel_LocLeftArrow;
		private System.Windows.Forms.Panel panel_LocBtnNext;
		private System.Windows.Forms.Panel panel_LocBtnDelete;
		private System.Windows.Forms.Panel panel_LocBtnAdd;
		private System.Windows.Forms.Label label_Scan;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label_Pages;
		private zendeNex.Controls.AppArrowButton arrowButton_Right;
		private zendeNex.Controls.AppArrowButton arrowButton_Left;
		private zendeNex.Controls.AppButton appButton_Add;
		private zendeNex.Controls.AppButton appButton_Delete;
		private zendeNex.Controls.AppButton appButton_Next;

		private ThumbPadNavManager _thumbPadNav = null;
		private LayoutManager _layoutManager = null;

		/// <summary>
		/// Only Send checks this flag; it is cleared by the first tick of the timer started in
		/// OnActivated.
		/// </summary>
		private bool _sendBlocked = true;
		private IntPtr _hWnd = IntPtr.Zero;

		public SendDlg.Actions ButtonPressed {get{return _buttonPressed;}}

		public SendDlg(ArrayList pagesList) {
			InitializeComponent();
			CustomControlInit();

			this.Menu = new AppMainMenu();
			// The manager is given the host panel, and its KeyUp event drives page navigation in
			// _thumbPadNav_KeyUp.
			_thumbPadNav = new ThumbPadNavManager(this.panel_Host);
			_thumbPadNav.KeyUp += new KeyEventHandler(_thumbPadNav_KeyUp);

			arrowButton_Left.ButtonDirection = AppArrowButton.ButtonDirections.Left;
			arrowButton_Right.ButtonDirection = AppArrowButton.ButtonDirections.Right;

			appButton_Add.Group = "send_group";
			appButton_Delete.Group = "send_group";
			appButton_Next.Group = "send_group";
			appButton_Next.Select();
		
			this.Text = BuildConfig.UI_WindowTitle;
			this.label_Pages.Text = UIStrings.SendDlg_Pages;	
			this.label_Scan.Text=UIStrings.SendDlg_OptionsHeader;

			_pagesList = new ArrayList (pagesList);
			// Must follow the copy above, because InitImage reads _pagesList. With an empty list
			// no page is loaded, and the label keeps the text set just before.
			InitImage ();		
			_layoutManager = new LayoutManager (this);
			_layoutManager.AddCenteredControl (this.panel_Host, true, false);
		}

		#region Cleanup

		void IDisposable.Dispose() {		
			GroupingManager.ClearAllGroups();
			if (_thumbPadNav!=null) {
				_thumbPadNav.Dispose();
				_thumbPadNav = null;
			}
			// The picture box holds the bitmap that ThumbnailImage loaded for it; the page itself
			// keeps only the thumbnail's path.
			if (this.pictureBox1.Image!=null) {
				this.pictureBox1.Image.Dispose();
				this.pictureBox1.Image = null;
			}
			base.Dispose();
		}

		#endregion

		#region Image
		private void LoadImageFromScanImage (ScanImage sourcePage) {
			AppGlobal.LogDebug("LoadImageFromScanImage()");
			if (sourcePage.ScanType == CaptureTypes.Whiteboard) {
				this.pictureBox1.Location = AppGlobal.WhiteboardLocation;
				this.pictureBox1.Size = AppGlobal.WhiteboardSize;
			} else {
				this.pictureBox1.Location = AppGlobal.DocLocation;
				this.pictureBox1.Size = AppGlobal.DocSize;
			}

			// Disposes the bitmap of the page shown before; ThumbnailImage loads a new one from
			// the page's file each time, so that page can be shown again.
			if (this.pictureBox1.Image!=null) this.pictureBox1.Image.Dispose();
			this.pictureBox1.Image = sourcePage.ThumbnailImage;
			UpdateDisplay();
		}

		/// <summary>
		/// Starts on the newest page. With 4 pages the index becomes 3 and the label reads "Image 4
		/// of 4".
		/// </summary>
		private void InitImage () {
			if (_pagesList.Count > 0) {
				_currentPageIndex = _pagesList.Count - 1;
				LoadImageFromScanImage ((ScanImage) _pagesList[_currentPageIndex]);
			}
		}

		private void ShowNextImage () {
			// The bounds checks make the arrows do nothing at either end of the list instead of
			// wrapping around.
			if (_currentPageIndex < _pagesList.Count - 1) {
				_currentPageIndex++;
				LoadImageFromScanImage ((ScanImage) _pagesList[_currentPageIndex]);
			}
		}

		private void ShowPreviousImage () {
			if (_currentPageIndex > 0) {
				_currentPageIndex--;
				LoadImageFromScanImage ((ScanImage) _pagesList[_currentPageIndex]);
			}
		}

		private void UpdateDisplay () {
			AppGlobal.LogDebug ("UpdateDisplay()");
			this.pictureBox1.Refresh();
			// The index is shown one-based. After every page has been deleted the index is -1,
			// which gives "Image 0 of 0".
			this.label_Pages.Text = "Image "+(_currentPageIndex+1).ToString()+" of "+_pagesList.Count.ToString();
			// Limits the list to 10 pages by disabling Add once the count reaches 10. Next is
			// disabled only when no pages remain.
			if (_pagesList.Count >= 10)	this.appButton_Add.Enabled = false; else this.appButton_Add.Enabled = true;
			if (_pagesList.Count <= 0) this.appButton_Next.Enabled = false; else this.appButton_Next.Enabled = true;
			this.appButton_Add.Refresh();
			this.appButton_Next.Refresh();
		}

		#endregion

		#region Buttons
		/// <summary>
		/// Not held back by the send timer, so Add works immediately after activation.
		/// </summary>
		private void Add () {
			this._buttonPressed = Actions.Add;
			this.Close();
		}

		private void Delete () {
			AppGlobal.LogDebug("Delete()");
			if (_pagesList.Count == 0) return;
			// The using block disposes the removed page only after the display has been updated
			// and the callback has run.
			using (ScanImage deletedImage = (ScanImage) _pagesList [_currentPageIndex]) {
				_pagesList.RemoveAt(_currentPageIndex);

				// Selecting the last element
				if (_currentPageIndex >= _pagesList.Count)
					_currentPageIndex = _pagesList.Count - 1;

				// Showing/Refreshing the picturebox
				if (_pagesList.Count > 0) {				
					ScanImage sourcePage = (ScanImage) _pagesList[_currentPageIndex];
					LoadImageFromScanImage(sourcePage);
				} else {
					// With no pages left, a panel in the whiteboard area replaces the hidden
					// picture box, and clicking it acts like Add.
					AppAddPagePanel defaultPage = new AppAddPagePanel();
					defaultPage.Location = AppGlobal.WhiteboardLocation;
					defaultPage.Size = AppGlobal.WhiteboardSize;
					defaultPage.Click += new EventHandler(this.addPagePanel_Click);
					this.Controls.Add(defaultPage);
					defaultPage.Visible = true;
					this.pictureBox1.Visible = false;
				}
				UpdateDisplay();
				if (DeleteCallback != null) DeleteCallback(deletedImage);
			}
		}

		private void Send () {
			// Ignored until sendBlockTimer_Tick clears the flag, one second after activation.
			if (!_sendBlocked) {
				this._buttonPressed = Actions.Next;
				this.Close();
			}
		}
		#endregion


		protected override void OnClosing (System.ComponentModel.CancelEventArgs e) { 
			base.OnClosing (e); 
			Win32WindowManager.RemoveWindow(ref _hWnd);
		}

		protected override void OnClosed(EventArgs e) {
			base.OnClosed (e);
			Win32WindowManager.ActivateMainWindow();
		}


		protected override void OnActivated (EventArgs e) {
			base.OnActivated(e);
			Win32WindowManager.EnterWindowChain(ref _hWnd);
			this.appButton_Next.Select();
			// Each activation creates its own timer, which disposes itself on its first tick.
			System.Windows.Forms.Timer sendBlockTimer = new System.Windows.Forms.Timer();
			sendBlockTimer.Interval = 1000;
			sendBlockTimer.Tick += new System.EventHandler (this.sendBlockTimer_Tick);
			sendBlockTimer.Enabled = true;
		}

		private void sendBlockTimer_Tick (object sender, System.EventArgs e) {
			this._sendBlocked = false;
			((System.Windows.Forms.Timer) sender).Tick -= new System.EventHandler (this.sendBlockTimer_Tick);
			((System.Windows.Forms.Timer) sender).Enabled = false;
			((System.Windows.Forms.Timer) sender).Dispose();
			// Add and Delete act at once, so the dialog may already be closed and disposed.
			if (!this.IsDisposed) this.appButton_Next.Select();
		}

		#region Nav Manager
		/// <summary>
		/// Left and Right on the navigation manager step through pages exactly as the arrow buttons
		/// do.
		/// </summary>
		private void _thumbPadNav_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == Keys.Left) this.ShowPreviousImage();
			else if (e.KeyCode == Keys.Right) this.ShowNextImage();
		}
		#endregion

		#region Control Events
		private void arrowButton_Right_Click(object sender, System.EventArgs e) {this.ShowNextImage();}
		private void arrowButton_Left_Click(object sender, System.EventArgs e) {this.ShowPreviousImage();}
		private void appButton_Add_Click(object sender, System.EventArgs e) {this.Add();}
		private void appButton_Add_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {if (e.KeyCode == Keys.Enter) this.Add();}
		private void appButton_Delete_Click(object sender, System.EventArgs e){this.Delete();}
		private void appButton_Delete_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {if (e.KeyCode == Keys.Enter) this.Delete();}
		private void appButton_Next_Click(object sender, System.EventArgs e) {this.Send();}
		private void appButton_Next_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {if (e.KeyCode == Keys.Enter) this.Send();}

		private void addPagePanel_Click(object sender, System.EventArgs e) { this.Add(); }
		#endregion
		/// <summary>
		/// Builds the arrow and action buttons over the placeholder panels from
		/// InitializeComponent, so it must run after that method. The arrows have TabStop turned
		/// off, which leaves the tab order to the three action buttons.
		/// </summary>
		private void CustomControlInit () {
			// arrowButton_Left
			this.arrowButton_Left = new zendeNex.Controls.AppArrowButton();
			this.arrowButton_Left.Location = this.panel_LocLeftArrow.Location;
			this.arrowButton_Left.Size = this.panel_LocLeftArrow.Size;
			this.arrowButton_Left.TabIndex = 7;
			this.arrowButton_Left.TabStop = false;
			this.arrowButton_Left.Click += new System.EventHandler(this.arrowButton_Left_Click);

			// arrowButton_Right
			this.arrowButton_Right = new zendeNex.Controls.AppArrowButton();
			this.arrowButton_Right.Location = this.panel_LocRightArrow.Location;
			this.arrowButton_Right.Size = this.panel_LocRightArrow.Size;
			this.arrowButton_Right.TabIndex = 6;
			this.arrowButton_Right.TabStop = false;
			this.arrowButton_Right.Click += new System.EventHandler(this.arrowButton_Right_Click);

			// appButton_Add
			this.appButton_Add = new zendeNex.Controls.AppButton();
			this.appButton_Add.ButtonText = "Add";
			this.appButton_Add.Location = this.panel_LocBtnAdd.Location;
			this.appButton_Add.Size = this.panel_LocBtnAdd.Size;
			this.appButton_Add.TabIndex = 5;
			this.appButton_Add.Click += new System.EventHandler(this.appButton_Add_Click);
			this.appButton_Add.KeyUp += new System.Windows.Forms.KeyEventHandler(this.appButton_Add_KeyUp);

			// appButton_Delete
			this.appButton_Delete = new zendeNex.Controls.AppButton();
			this.appButton_Delete.ButtonText = "Delete";
			this.appButton_Delete.Location = this.panel_LocBtnDelete.Location;
			this.appButton_Delete.Size = this.panel_LocBtnDelete.Size;
			this.appButton_Delete.TabIndex = 4;
			this.appButton_Delete.Click += new System.EventHandler(this.appButton_Delete_Click);
			this.appButton_Delete.KeyUp += new System.Windows.Forms.KeyEventHandler(this.appButton_Delete_KeyUp);

			// appButton_Next
			this.appButton_Next = new zendeNex.Controls.AppButton();
			this.appButton_Next.Location = this.panel_LocBtnNext.Location;
			this.appButton_Next.Size = this.panel_LocBtnNext.Size;
			this.appButton_Next.ButtonText = "Next";
			this.appButton_Next.TabIndex = 0;
			this.appButton_Next.Click += new System.EventHandler(this.appButton_Next_Click);
			this.appButton_Next.KeyUp += new System.Windows.Forms.KeyEventHandler(this.appButton_Next_KeyUp);
			
			// Add Host Controls
			this.panel_Host.Controls.Add(this.appButton_Next);
			this.panel_Host.Controls.Add(this.appButton_Delete);
			this.panel_Host.Controls.Add(this.appButton_Add);
			this.panel_Host.Controls.Add(this.arrowButton_Left);
			this.panel_Host.Controls.Add(this.arrowButton_Right);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendDlg));
			this.panel_Host = new System.Windows.Forms.Panel();
			this.panel_LocRightArrow = new System.Windows.Forms.Panel();
			this.panel_LocLeftArrow = new System.Windows.Forms.Panel();
			this.panel_LocBtnNext = new System.Windows.Forms.Panel();
			this.panel_LocBtnDelete = new System.Windows.Forms.Panel();
			this.panel_LocBtnAdd = new System.Windows.Forms.Panel();
			this.label_Scan = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label_Pages = new System.Windows.Forms.Label();
			this.panel_Host.Controls.Add(this.panel_LocRightArrow);
			this.panel_Host.Controls.Add(this.panel_LocLeftArrow);
			this.panel_Host.Controls.Add(this.panel_LocBtnNext);
			this.panel_Host.Controls.Add(this.panel_LocBtnDelete);
			this.panel_Host.Controls.Add(this.panel_LocBtnAdd);
			this.panel_Host.Controls.Add(this.label_Scan);
			this.panel_Host.Controls.Add(this.pictureBox1);
			this.panel_Host.Controls.Add(this.label_Pages);
			this.panel_Host.Location = new System.Drawing.Point(0, 0);
			this.panel_Host.Size = new System.Drawing.Size(240, 178);
			this.panel_LocRightArrow.Enabled = false;
			this.panel_LocRightArrow.Location = new System.Drawing.Point(125, 13);
			this.panel_LocRightArrow.Size = new System.Drawing.Size(20, 20);
			this.panel_LocRightArrow.Visible = false;
			this.panel_LocLeftArrow.Enabled = false;
			this.panel_LocLeftArrow.Location = new System.Drawing.Point(25, 13);
			this.panel_LocLeftArrow.Size = new System.Drawing.Size(20, 20);
			this.panel_LocLeftArrow.Visible = false;
			this.panel_LocBtnNext.Enabled = false;
			this.panel_LocBtnNext.Location = new System.Drawing.Point(170, 135);
			this.panel_LocBtnNext.Size = new System.Drawing.Size(64, 26);
			this.panel_LocBtnNext.Visible = false;
			this.panel_LocBtnDelete.Enabled = false;
			this.panel_LocBtnDelete.Location = new System.Drawing.Point(170, 58);
			this.panel_LocBtnDelete.Size = new System.Drawing.Size(64, 26);
			this.panel_LocBtnDelete.Visible = false;
			this.panel_LocBtnAdd.Enabled = false;
			this.panel_LocBtnAdd.Location = new System.Drawing.Point(170, 34);
			this.panel_LocBtnAdd.Size = new System.Drawing.Size(64, 26);
			this.panel_LocBtnAdd.Visible = false;
			this.label_Scan.Font = new Font("Tahoma", 9F, FontStyle.Bold);
			this.label_Scan.ForeColor = Color.FromArgb(123,190,71);
			this.label_Scan.Location = new System.Drawing.Point(166, 13);
			this.label_Scan.Size = new System.Drawing.Size(64, 20);
			this.label_Scan.Text = "UIStrings.SendDlg_OptionsHeader";
			this.pictureBox1.Location = new System.Drawing.Point(10, 42);
			this.pictureBox1.Size = new System.Drawing.Size(150, 120);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.label_Pages.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			this.label_Pages.ForeColor = Color.FromArgb(19,72,124);
			this.label_Pages.Location = new System.Drawing.Point(46, 14);
			this.label_Pages.Size = new System.Drawing.Size(78, 18);
			this.label_Pages.Text = "UIStrings.SendDlg_Pages";
			this.label_Pages.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.ClientSize = new System.Drawing.Size(240, 214);
			this.Controls.Add(this.panel_Host);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		}
		#endregion

	}
}

/*
 * Shows the scans waiting in the upload queue and lets the user upload them all, delete the
 * selected ones, or close the dialog. The constructor builds the buttons and list over hidden
 * placeholder panels, fills the list from the queue, and puts the controls in a named group that
 * Dispose clears. UploadNow shows the sending panel and disables the menus. It runs the upload
 * through SendManager with RefreshWhileSending as the progress callback, then rebuilds the list
 * from the queue. After each activation a half-second timer runs, and until it first fires,
 * _bLoadBlock makes upload clicks and Enter keys do nothing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using zendeNex.Controls;
using zendeNex.Forms;
using zendeNex.Properties;

namespace zendeNex.Forms
{
	public class UploadQueueDlg : Form, IDisposable
	{
		#region UI Elements

		private Label label_InfoText;
		private Label label_Indicator;

		private Panel panel_SendingBorder;
		private Panel panel_SendingBody;
		private Label label_Sending;

		private Panel panel_Host;
		private ColumnHeader columnHeader_Scans;

		private Label label_ScansToSend;
		private Label label_PendingUploads;

		private Panel panel_LocDelete;
		private Panel panel_LocClose;
		private Panel panel_LocUpload;
		private Panel panel_ListViewLoc;
		private AppButton button_Upload;
		private AppButton button_Delete;
		private AppButton button_Close;
		private AppListView listView_Uploads;

		#endregion

		/// <summary>
		/// Starts true and is set false by the first defaultSelectTimer tick; while true, both
		/// upload handlers return without uploading.
		/// </summary>
		private bool _bLoadBlock = true;
		private ThumbPadNavManager _thumbPadNav = null;
		/// <summary>
		/// Position in AppGlobal.SendingSequence of the frame now shown in label_Indicator;
		/// RefreshWhileSending advances it and wraps it to 0.
		/// </summary>
		private int _currentSendingIndex = 0;

		/// <summary>
		/// Each list item's Tag holds an AppMessage taken from this queue, so a delete can remove
		/// the queued message by its MessageID.
		/// </summary>
		private AppMessageQueue _uploadQueue = new AppMessageQueue(AppGlobal.UploadQueue);

		private LayoutManager _layoutManager = null;

		/// <summary>
		/// Passed by ref to Win32WindowManager when the dialog is activated and again when it
		/// closes.
		/// </summary>
		private IntPtr _hWnd = IntPtr.Zero;

		public UploadQueueDlg()
		{
			InitializeComponent();
			// Must follow InitializeComponent, because it copies positions and sizes from
			// placeholder panels created there and adds the new controls to panel_Host.
			CustomControlInit();

			listView_Uploads.SelectedIndexChanged += new AppListView.EventDelegate(listView_Uploads_SelectedIndexChanged);

			this.Text = BuildConfig.UI_WindowTitle;

			label_PendingUploads.Text = UIStrings.UploadQueueDlg_Header01;
			label_ScansToSend.Text = UIStrings.UploadQueueDlg_Header02;

			label_Sending.Text = UIStrings.General_Sending;
			label_InfoText.Text = UIStrings.General_Notes;

			this.Menu = new AppMainMenu(MainMenuSuppressTypes.DisableUpload_DeleteScans);

			// panel_Host.Controls already holds the buttons and list added by CustomControlInit,
			// so the nav manager can move between them.
			_thumbPadNav = new ThumbPadNavManager(this, panel_Host.Controls);
			_thumbPadNav.KeyUpPre += new KeyEventHandler(_thumbPadNav_KeyUpPre);
			_thumbPadNav.KeyUp += new KeyEventHandler(_thumbPadNav_KeyUpPost);

			// Dispose clears the group by this same string, so the names must stay identical.
			button_Upload.Group = "UploadQueueDlg";
			button_Delete.Group = "UploadQueueDlg";
			button_Close.Group = "UploadQueueDlg";
			listView_Uploads.Group = "UploadQueueDlg";
	
			PopulatePendingUploadsList();


			_layoutManager = new LayoutManager(this);
			_layoutManager.AddCenteredControl(panel_Host, true, false);
			_layoutManager.AddCenteredControl(panel_SendingBorder, true, true);

			// Replaces the fonts set in InitializeComponent; label_Indicator drops from 12 to 9
			// points.
			label_Indicator.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_ScansToSend.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			label_InfoText.Font = new Font("Tahoma", 9F, FontStyle.Regular);

		}

		#region IDisposable Members

		/// <summary>
		/// As an explicit interface member, this runs through an IDisposable reference, such as a
		/// using block. It empties the control group and disposes the nav manager before the base
		/// disposal.
		/// </summary>
		void IDisposable.Dispose()
		{
			GroupingManager.ClearGroup("UploadQueueDlg");

			if (_thumbPadNav != null)
			{
				_thumbPadNav.Dispose();
				_thumbPadNav = null;
			}
			
			base.Dispose();
		}

		#endregion

		/// <summary>
		/// Rebuilds the list from scratch: each item shows the message's MessageLabel and carries
		/// the AppMessage in Tag. BeginUpdate and EndUpdate wrap the refill.
		/// </summary>
		private void PopulatePendingUploadsList()
		{
			AppGlobal.LogDebug("PopulatePendingUploadsList()");
			listView_Uploads.BeginUpdate();
			listView_Uploads.Items.Clear();
			
			// Called before GetMessages every time the list is built, including right after an
			// upload.
			_uploadQueue.ForceQueueRefresh();

			//We cannot use the built-in .GetMessageLabels() method here because
			//listView_Uploads.Tag must contain AppMessage objects, so we can delete a message by the messageID.
			ArrayList messageQueue = _uploadQueue.GetMessages();
			AppListViewItem listViewItem;

			foreach (AppMessage message in messageQueue)
			{
				listViewItem = new AppListViewItem(message.MessageLabel);
				listViewItem.Tag = message;

				listView_Uploads.Items.Add(listViewItem); 
			}

			listView_Uploads.EndUpdate();
			listView_Uploads.Refresh();
		}

		private void UploadNow()
		{
			AppGlobal.LogDebug("UploadNow()");
			// With an empty list the sending panel is never shown and the menus are not touched.
			if (listView_Uploads.Items.Count < 1) 
				return; //should never happen
			
			// The sending panel overlaps panel_Host on the form, so it is raised above it before
			// it is shown.
			this.panel_SendingBorder.BringToFront();
			this.panel_SendingBorder.Visible = true;

			try
			{
				((AppMainMenu)this.Menu).MenusEnabled = false;
				// Repaints now, so the visible panel and the disabled menus are drawn before the
				// upload call starts.
				this.Refresh();
				
								
				String errorMessageCode;
				// On failure the error code is shown, but the list is still rebuilt so that scans
				// already sent disappear from it. A failure on the worker shows the upload error.
				try
				{
					// A false result means the upload failed; errorMessageCode then holds the code
					// that is shown to the user.
					if (!(new SendManager()).UploadScansInThread(out errorMessageCode, new SendManager.RefreshCallback(RefreshWhileSending)))
						AppGlobal.ShowMessageFromCode(errorMessageCode);
				}
				catch (Exception ex)
				{
					MessageBox.Show(UIErrorMessages.UploadGeneral);
					Win32WindowManager.ActivateMainWindow();
					AppGlobal.LogException(ex, null, false);
				}

				listView_Uploads.Items.Clear();
				PopulatePendingUploadsList();
			}
			finally
			{
				((AppMainMenu)this.Menu).MenusEnabled = true;
				// Runs even if the upload or the list rebuild throws, so the menus never stay
				// disabled and the panel never stays visible.
				this.panel_SendingBorder.Visible = false;
				this.Refresh();
			}
		}

		private void RefreshWhileSending()
		{
			// Steps to the next frame and wraps at the end; with four frames and the index at 3, 3
			// + 1 >= 4 gives 0.
			_currentSendingIndex = (_currentSendingIndex + 1 >= AppGlobal.SendingSequence.Length) ? 0 : _currentSendingIndex + 1;
			label_Indicator.Text = AppGlobal.SendingSequence[_currentSendingIndex];
			// Repaints at once so each callback shows its new frame while the upload is running.
			this.Refresh();
		}

		private void CloseNow()
		{
			this.Close();
		}

		private void DeleteSelected()
		{
			AppGlobal.LogDebug("DeleteSelected()");
			ListView.SelectedIndexCollection selectedItems = listView_Uploads.SelectedIndices;

			if (selectedItems.Count > 0)
			{
				// The items are collected before any removal, because each Remove shifts the
				// indices and would change SelectedIndices while it is being read.
				ArrayList itemsToDelete = new ArrayList(selectedItems.Count);
				
				foreach(int selectedListIndex in selectedItems) 
					itemsToDelete.Add(listView_Uploads.Items[selectedListIndex]);

				listView_Uploads.BeginUpdate();

				AppMessage message;
				Scan scan;
				foreach (AppListViewItem listViewItemToDelete in itemsToDelete) 
				{
					//get the object from the tag of listView_Uploads
					message = (AppMessage)listViewItemToDelete.Tag;
					// The scan is read from the message first, because its files are cleaned only
					// after the message leaves the queue.
					scan = message.MessageBody;
					//delete the message from the queue so that it won't be sent
					_uploadQueue.DeleteMessage(message.MessageID);
					//delete the files associated with the scan
					AppGlobal.CleanScanResources(scan);
					//remove the item visually from the list
					listView_Uploads.Items.Remove(listViewItemToDelete); 
				}

				listView_Uploads.EndUpdate();
				listView_Uploads.Refresh();
			}
		}


		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
			// Takes this window out of the window chain that it joined on activation; OnClosed
			// then brings the main window forward.
			Win32WindowManager.RemoveWindow(ref _hWnd);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed (e);
			Win32WindowManager.ActivateMainWindow();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated (e);
			Win32WindowManager.EnterWindowChain(ref _hWnd);

			//focus on the default button after 1/2 second so that the busy cursor
			//from Win32WindowManager.EnterWindowChain will eliminate such focus
			//_bLoadBlock will be used to eliminate premature 'Tap' events.
			button_Upload.Select();
			// A new timer is made on every activation and is not stored; its own Tick handler
			// unhooks, stops and disposes it.
			Timer defaultSelectTimer = new Timer();
			defaultSelectTimer.Interval = 500;
			defaultSelectTimer.Tick += new EventHandler(defaultSelectTimer_Tick);
			defaultSelectTimer.Enabled = true;
		}

		private void defaultSelectTimer_Tick(object sender, System.EventArgs e)
		{
			//get out of a loading transition state
			_bLoadBlock = false;
		
			//dispose the Timer control
			((Timer)sender).Tick -= new EventHandler(defaultSelectTimer_Tick);
			((Timer)sender).Enabled = false;
			((Timer)sender).Dispose();

			// Selected a second time, because the busy cursor from EnterWindowChain can take focus
			// away from the first Select.
			button_Upload.Select();
		}
		
		#region Control Events


		private void button_Upload_Click(object sender, System.EventArgs e)
		{
			// Only Upload is guarded by _bLoadBlock; Delete and Close act at once.
			if (_bLoadBlock)
				return;
			else
				UploadNow();
		}

		private void button_Upload_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (_bLoadBlock)
				return;
			else
				if (e.KeyCode == Keys.Enter)
				UploadNow();
		}

		private void button_Delete_Click(object sender, System.EventArgs e)
		{
			DeleteSelected();
		}

		private void button_Delete_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				DeleteSelected();
		}

		private void button_Close_Click(object sender, System.EventArgs e)
		{
			CloseNow();
		}

		private void button_Close_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				CloseNow();
		}

		private void listView_Uploads_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Delete is enabled only while at least one row is selected, matching its disabled
			// start in CustomControlInit.
			button_Delete.Enabled = listView_Uploads.SelectedIndices.Count > 0;
			button_Delete.Refresh();
		}

		#region thumbPadNav_events
		/// <summary>
		/// Left and Right move focus to the next tab stop down or up. In a non-empty, selected
		/// list, Up and Down move the selection one row and mark the key handled, but only when the
		/// row is not at that end. Enter in the list moves focus to Delete.
		/// </summary>
		private void _thumbPadNav_KeyUpPre(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Left)
			{
				_thumbPadNav.SelectTabStopControlDown();
			}
			else if (e.KeyCode == Keys.Right)
			{
				_thumbPadNav.SelectTabStopControlUp();
			}
			else if (listView_Uploads.Selected && (listView_Uploads.Items.Count > 0))
			{
				if (e.KeyCode == Keys.Up)
				{
					if (listView_Uploads.SelectedIndex > 0)
					{
						listView_Uploads.SelectPrevious();
						e.Handled = true;
					}
				}
				else if (e.KeyCode == Keys.Down)
				{
					if (listView_Uploads.SelectedIndex < (listView_Uploads.Items.Count-1))
					{
						listView_Uploads.SelectNext();
						e.Handled = true;
					}					
				}
				else if(e.KeyCode == Keys.Enter)
				{
					button_Delete.Select();
				}
			}
		}
		/// <summary>
		/// Wraps the list selection at its ends: Up at row 0 jumps to the last row, and with 5
		/// items, Down at row 4 jumps to row 0.
		/// </summary>
		private void _thumbPadNav_KeyUpPost(object sender, KeyEventArgs e)
		{
			if (listView_Uploads.Selected && (listView_Uploads.Items.Count > 0))
			{
				if (e.KeyCode == Keys.Up)
				{
					if (listView_Uploads.SelectedIndex <= 0)
					{
						listView_Uploads.SelectedIndex = listView_Uploads.Items.Count - 1;
					}
				}
				else if (e.KeyCode == Keys.Down)
				{
					if (listView_Uploads.SelectedIndex >= (listView_Uploads.Items.Count-1))
					{
						listView_Uploads.SelectedIndex = 0;
					}
				}
			}
		}
		#endregion


		#endregion

		#region Init

		/// <summary>
		/// Creates the custom buttons and list at the positions and sizes of the placeholder
		/// panels, which InitializeComponent hides and disables. The tab order runs Upload 0,
		/// Delete 1, Close 2, list 3.
		/// </summary>
		private void CustomControlInit()
		{
			this.button_Upload = new AppButton();
			this.button_Delete = new AppButton();
			this.button_Close = new AppButton();

			this.listView_Uploads = new AppListView();

			this.button_Upload.Location = this.panel_LocUpload.Location;
			this.button_Upload.Size = this.panel_LocUpload.Size;
			this.button_Upload.Text = "   Upload Now";
			this.button_Upload.ButtonText = "   Upload Now";
			this.button_Upload.TabIndex = 0;
			this.button_Upload.Click += new System.EventHandler(this.button_Upload_Click);
			this.button_Upload.KeyUp += new System.Windows.Forms.KeyEventHandler(this.button_Upload_KeyUp);
			

			this.button_Delete.Location = this.panel_LocDelete.Location;
			this.button_Delete.Size = this.panel_LocDelete.Size;
			this.button_Delete.Text = "Delete";
			this.button_Delete.ButtonText = "Delete";
			this.button_Delete.TabIndex = 1;
			this.button_Delete.Click += new System.EventHandler(this.button_Delete_Click);
			this.button_Delete.KeyUp += new System.Windows.Forms.KeyEventHandler(this.button_Delete_KeyUp);
            // Stays disabled until listView_Uploads_SelectedIndexChanged sees a selection.
            this.button_Delete.Enabled = false;


				this.button_Close.Location = this.panel_LocClose.Location;
			this.button_Close.Size = this.panel_LocClose.Size;
			this.button_Close.Text = "Close";
			this.button_Close.ButtonText = "Close";
			this.button_Close.TabIndex = 2;
			this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
			this.button_Close.KeyUp += new System.Windows.Forms.KeyEventHandler(this.button_Close_KeyUp);

			this.listView_Uploads.Location = this.panel_ListViewLoc.Location;
			this.listView_Uploads.Size = this.panel_ListViewLoc.Size;
			this.listView_Uploads.TabIndex = 3;
		
		
			// Added to panel_Host, whose control collection is handed to ThumbPadNavManager in the
			// constructor.
			this.panel_Host.Controls.Add(this.button_Upload);
			this.panel_Host.Controls.Add(this.button_Delete);
			this.panel_Host.Controls.Add(this.button_Close);
			this.panel_Host.Controls.Add(this.listView_Uploads);

		}
		#endregion Init

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UploadQueueDlg));
			this.label_InfoText = new System.Windows.Forms.Label();
			this.label_Indicator = new System.Windows.Forms.Label();
			this.panel_SendingBorder = new System.Windows.Forms.Panel();
			this.panel_SendingBody = new System.Windows.Forms.Panel();
			this.label_Sending = new System.Windows.Forms.Label();
			this.panel_Host = new System.Windows.Forms.Panel();
			this.panel_ListViewLoc = new System.Windows.Forms.Panel();
			this.label_ScansToSend = new System.Windows.Forms.Label();
			this.label_PendingUploads = new System.Windows.Forms.Label();
			this.panel_LocDelete = new System.Windows.Forms.Panel();
			this.panel_LocClose = new System.Windows.Forms.Panel();
			this.panel_LocUpload = new System.Windows.Forms.Panel();
			this.columnHeader_Scans = new System.Windows.Forms.ColumnHeader();
			this.label_InfoText.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(19)), ((System.Byte)(72)), ((System.Byte)(124)));
			this.label_InfoText.Location = new System.Drawing.Point(4, 92);
			this.label_InfoText.Size = new System.Drawing.Size(168, 49);
			this.label_InfoText.Text = "UIStrings.General_Notes";
			this.label_InfoText.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.label_Indicator.Font = new System.Drawing.Font("Tahoma", ((float)(12)), System.Drawing.FontStyle.Regular);
			this.label_Indicator.Location = new System.Drawing.Point(2, 48);
			this.label_Indicator.Size = new System.Drawing.Size(170, 23);
			this.label_Indicator.Text = ">-------";
			this.label_Indicator.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.panel_SendingBorder.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(30)), ((System.Byte)(163)));
			this.panel_SendingBorder.Controls.Add(this.panel_SendingBody);
			this.panel_SendingBorder.Location = new System.Drawing.Point(30, 17);
			this.panel_SendingBorder.Size = new System.Drawing.Size(180, 176);
			this.panel_SendingBorder.Visible = false;
			this.panel_SendingBody.Controls.Add(this.label_InfoText);
			this.panel_SendingBody.Controls.Add(this.label_Indicator);
			this.panel_SendingBody.Controls.Add(this.label_Sending);
			this.panel_SendingBody.BackColor = System.Drawing.Color.White;
			this.panel_SendingBody.Location = new System.Drawing.Point(2, 2);
			this.panel_SendingBody.Size = new System.Drawing.Size(176, 172);
			this.label_Sending.Font = new System.Drawing.Font("Tahoma", ((float)(9)), System.Drawing.FontStyle.Bold);
			this.label_Sending.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(19)), ((System.Byte)(72)), ((System.Byte)(124)));
			this.label_Sending.Location = new System.Drawing.Point(3, 25);
			this.label_Sending.Size = new System.Drawing.Size(170, 20);
			this.label_Sending.Text = "UIStrings.General_Sending";
			this.label_Sending.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.panel_Host.Controls.Add(this.panel_ListViewLoc);
			this.panel_Host.Controls.Add(this.label_ScansToSend);
			this.panel_Host.Controls.Add(this.label_PendingUploads);
			this.panel_Host.Controls.Add(this.panel_LocDelete);
			this.panel_Host.Controls.Add(this.panel_LocClose);
			this.panel_Host.Controls.Add(this.panel_LocUpload);
			this.panel_Host.Location = new System.Drawing.Point(0, 0);
			this.panel_Host.Size = new System.Drawing.Size(240, 188);
			this.panel_ListViewLoc.Enabled = false;
			this.panel_ListViewLoc.Location = new System.Drawing.Point(3, 49);
			this.panel_ListViewLoc.Size = new System.Drawing.Size(233, 108);
			this.panel_ListViewLoc.Visible = false;
			this.label_ScansToSend.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(81)), ((System.Byte)(125)));
			this.label_ScansToSend.Location = new System.Drawing.Point(1, 28);
			this.label_ScansToSend.Size = new System.Drawing.Size(239, 20);
			this.label_ScansToSend.Text = "UIStrings.UploadQueueDlg_Header2";
			this.label_PendingUploads.Font = new System.Drawing.Font("Tahoma", ((float)(12)), System.Drawing.FontStyle.Bold);
			this.label_PendingUploads.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(123)), ((System.Byte)(190)), ((System.Byte)(71)));
			this.label_PendingUploads.Location = new System.Drawing.Point(0, 2);
			this.label_PendingUploads.Size = new System.Drawing.Size(153, 26);
			this.label_PendingUploads.Text = "UIStrings.UploadQueueDlg_Header";
			this.panel_LocDelete.Enabled = false;
			this.panel_LocDelete.Location = new System.Drawing.Point(82, 163);
			this.panel_LocDelete.Size = new System.Drawing.Size(75, 24);
			this.panel_LocDelete.Visible = false;
			this.panel_LocClose.Enabled = false;
			this.panel_LocClose.Location = new System.Drawing.Point(3, 163);
			this.panel_LocClose.Size = new System.Drawing.Size(75, 24);
			this.panel_LocClose.Visible = false;
			this.panel_LocUpload.Enabled = false;
			this.panel_LocUpload.Location = new System.Drawing.Point(161, 163);
			this.panel_LocUpload.Size = new System.Drawing.Size(75, 24);
			this.panel_LocUpload.Visible = false;
			this.columnHeader_Scans.Text = "Scans";
			this.columnHeader_Scans.Width = 232;
			this.ClientSize = new System.Drawing.Size(240, 214);
			this.Controls.Add(this.panel_Host);
			this.Controls.Add(this.panel_SendingBorder);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		}
		#endregion
	}
}

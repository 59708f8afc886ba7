/*
 * Builds the application's menu bar: an Exit item, plus a Menu submenu that opens the About,
 * Account, Preferences and Pending Uploads dialogs modally. ExitApp, reached from the Exit item or
 * called directly, sets the global exit flag, raises AppExitEvent and then calls Application.Exit,
 * so subscribers run before the exit request. Passing any suppression value other than None
 * disables all four submenu items, while MenusEnabled switches the two top-level items.
 */
using System;
using System.Windows.Forms;

namespace zendeNex.Controls
{
	public class AppMainMenu : MainMenu
	{
		/// <summary>
		/// AppMainMenu exit delegate
		/// </summary>
		public delegate void AppExitDelegate();
		/// <summary>
		/// Raised by ExitApp before Application.Exit. It stays null until something subscribes,
		/// which OnAppExitEvent checks for.
		/// </summary>
		public event AppExitDelegate AppExitEvent;

		public void ExitApp()
		{
			AppGlobal.ExitApp = true;
			OnAppExitEvent();
			Application.Exit();
		}

		/// <summary>
		/// The default suppresses nothing, so About, Account, Preferences and Pending Uploads
		/// start enabled.
		/// </summary>
		public AppMainMenu() : this(MainMenuSuppressTypes.None)
		{
		}

		private MenuItem _miExit = null;
		private MenuItem _miMenu = null;
		private MenuItem _miAbout = null;
		private MenuItem _miAccount = null;
		private MenuItem _miPreferences = null;
		private MenuItem _miUploadQueue = null;
		/// <summary>
		/// Each of the four submenu items is disabled for any suppression value other than None;
		/// which of those values is passed makes no further difference here.
		/// </summary>
		public AppMainMenu(MainMenuSuppressTypes menuToSuppress)
		{
			_miExit = new MenuItem();
			_miExit.Text = "Exit";
			_miExit.Click += new EventHandler(_miExit_Click);
			MenuItems.Add(_miExit);

			_miMenu = new MenuItem();
			_miMenu.Text = "Menu";
			MenuItems.Add(_miMenu);

			_miAbout = new MenuItem();
			_miAbout.Text = "About";
			_miAbout.Click += new System.EventHandler(_miAbout_Click);
			if (menuToSuppress != MainMenuSuppressTypes.None)
				_miAbout.Enabled = false;
			_miMenu.MenuItems.Add(_miAbout);

			_miAccount = new MenuItem();
			_miAccount.Text = "Account";
			_miAccount.Click += new System.EventHandler(_miAccount_Click);
			if (menuToSuppress != MainMenuSuppressTypes.None)
				_miAccount.Enabled = false;
			_miMenu.MenuItems.Add(_miAccount);

			_miPreferences = new MenuItem();
			_miPreferences.Text = "Preferences";
			_miPreferences.Click += new System.EventHandler(_miPreferences_Click);
			if (menuToSuppress != MainMenuSuppressTypes.None)
				_miPreferences.Enabled = false;
			_miMenu.MenuItems.Add(_miPreferences);

            _miUploadQueue = new MenuItem();
            _miUploadQueue.Text = "Pending Uploads";
            _miUploadQueue.Click += new System.EventHandler(_miUploadQueue_Click);
            if (menuToSuppress != MainMenuSuppressTypes.None)
                _miUploadQueue.Enabled = false;
            _miMenu.MenuItems.Add(_miUploadQueue);

        }

		/// <summary>
		/// Write-only. It touches only Exit and Menu, and a disabled Menu keeps its four items out
		/// of reach without changing their own Enabled values.
		/// </summary>
		public bool MenusEnabled
		{
			set
			{
				_miExit.Enabled = value;
				_miMenu.Enabled = value;
			}
		}

		private void _miExit_Click(object sender, System.EventArgs e)
		{
			ExitApp();
		}

		/// <summary>
		/// The null check lets ExitApp run when nothing has subscribed.
		/// </summary>
		protected void OnAppExitEvent()
		{
			if (AppExitEvent != null)
				AppExitEvent();
		}
		
		/// <summary>
		/// Each dialog is shown modally and disposed by the using block once it closes.
		/// </summary>
		private void _miAbout_Click(object sender, System.EventArgs e)
		{
			AppGlobal.LogDebug("AppMainMenu: opening about dialog");
			using (zendeNex.Forms.AboutDlg dlg = new zendeNex.Forms.AboutDlg())
			{
				dlg.ShowDialog();
			}
		}

		private void _miAccount_Click(object sender, System.EventArgs e)
		{
			AppGlobal.LogDebug("AppMainMenu: opening account dialog");
			using (zendeNex.Forms.AccountDlg dlg = new zendeNex.Forms.AccountDlg())
			{
				dlg.ShowDialog();
			}
		}

		private void _miPreferences_Click(object sender, System.EventArgs e)
		{
			AppGlobal.LogDebug("AppMainMenu: opening preferences dialog");
			using (zendeNex.Forms.PreferencesDlg dlg = new zendeNex.Forms.PreferencesDlg())
			{
				dlg.ShowDialog();
			}
		}

        private void _miUploadQueue_Click(object sender, System.EventArgs e)
        {
            AppGlobal.LogDebug("AppMainMenu: opening pending uploads dialog");
            using (zendeNex.Forms.UploadQueueDlg dlg = new zendeNex.Forms.UploadQueueDlg())
            {
                dlg.ShowDialog();
            }
        }
    }
}

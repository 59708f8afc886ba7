/*
 * Main window that runs the whole capture-and-send cycle from its first OnActivated call. AppLoop
 * shows a start dialog and repeats sign-up until credentials are stored, then loops: TakePhoto
 * drives the native camera DLL, ScanImage checks the result, SendDlg previews the pages and, on
 * Next, SendScan uploads them through SendManager. _scanList is the shared state: pages are added
 * after capture, removed by SendDlg's delete callback and cleared when a fresh pass starts.
 * AppGlobal.ExitApp is checked after each dialog so any screen can end the cycle. Main allows one
 * instance through a named mutex.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

namespace zendeNex
{
    public class zendeNexForm : System.Windows.Forms.Form
    {

		#region Windows Form Designer generated code
        
        public zendeNexForm()
		{
            //
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            this.Menu = new zendeNex.Controls.AppMainMenu();

            ConfigManager.HasValue("dummy line just to make sure config values are loaded");
            _layoutManager = new LayoutManager(this);
            _layoutManager.AddCenteredControl(this.panel_SendingBorder, true, true);
            this.Text = zendeNex.Properties.BuildConfig.UI_WindowTitle;
            label_Sending.Text = zendeNex.Properties.UIStrings.General_Sending;
            label_InfoText.Text = zendeNex.Properties.UIStrings.General_Notes;
            label_InfoText.Font = new Font("Tahoma", 9, FontStyle.Regular);
		}
        
		#endregion

        #region Certificate policy
        
        /// <summary>
        /// Runs once before the first form is built, so the certificate policy is in place for the
        /// whole process before SendManager makes any request.
        /// </summary>
        static zendeNexForm()
        {
             System.Net.ServicePointManager.CertificatePolicy = new AppCertificatePolicy();
        }

        #endregion

        #region Win32 API
        private const uint S_OK = 0;
        private const uint S_FALSE = 1;
        private const uint E_OUTOFMEMORY = 0x8007000E;
        private const uint E_INVALIDARG = 0x80070057;
        private const uint ERROR_INVALID_HANDLE = 6;


        /// <summary>
        /// The mutex is created by name, so a second launch sees alreadyExists set and Main returns
        /// at once.
        /// </summary>
        [DllImport("scanRDLL.dll", SetLastError=true)]
		private static extern System.IntPtr fnCreateMutex( 
			string mutexName,            // name of the mutex
			out bool alreadyExists      // set if the mutex already existed
			);

        [DllImport("scanRDLL.dll", SetLastError = true)]
        private static extern bool fnReleaseMutex(
            System.IntPtr hMutex      // handle of the mutex
            );


        [DllImport("scanRDLL.dll", SetLastError = true)]
        private static extern void fnGetLargestCaptureSize(ref int iWidth, ref int iHeight);

        /// <summary>
        /// Returns a native string holding the saved photo's path, or zero when nothing was
        /// captured. As TakePhoto uses it, the path is copied with PtrToStringUni and released with
        /// fnFreeMemory, while a non-zero errorMessage is released with LocalFree.
        /// </summary>
        [DllImport("scanRDLL.dll", SetLastError = true)]
        private static extern System.IntPtr fnCameraCapture(
            string initialDir, 
            string defaultFileName, 
            string windowTitle, 
            int imageWidth, 
            int imageHeight, 
            ref long resultCode, 
            ref ulong errorCode, 
            ref IntPtr errorMessage);




        [DllImport("scanRDLL.dll", SetLastError = true)]
        private static extern void fnFreeMemory(IntPtr p);

        public class ProcessInfo
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int ProcessId;
            public int ThreadId;
        }


        #endregion Win32 API

        #region Private run-time data
        
        /// <summary>
        /// Pages of the scan being built, as ScanImage objects. SendDlg and SendManager are handed
        /// this same list.
        /// </summary>
        ArrayList               _scanList                       = new ArrayList();
        /// <summary>
        /// Set on the first activation so that later activations don't start a second AppLoop while
        /// the first one is still running further down the call stack.
        /// </summary>
        bool                    _mainAppLoopRunning             = false;
        /// <summary>
        /// Capture type stamped on every new page. Nothing in this class changes it from
        /// Whiteboard.
        /// </summary>
        CaptureTypes            _currentType                    = CaptureTypes.Whiteboard;
        /// <summary>
        /// Position in AppGlobal.SendingSequence of the frame that RefreshWhileSending showed last.
        /// </summary>
        int                     _currentSendingIndex            = 0;
        LayoutManager           _layoutManager = null;
        
        #endregion Private run-time data

		#region OnActivated

		/// <summary>
		/// The first activation runs the whole application loop and returns only when it ends.
		/// ShowDialog calls inside it keep processing messages, so this handler is entered again on
		/// later activations, which then just bring the top window forward. Any exception that
		/// escapes the loop is reported and ends the app through the menu.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
            base.OnActivated(e);

			try
			{
				if (!_mainAppLoopRunning)
				{
                    Win32WindowManager.CacheMainWindow();

					_mainAppLoopRunning = true;
					AppLoop();
					// On this runtime Application.Exit called inside a dialog ends only the dialog's
					// loop, and the main loop would wait on for a quit that never comes.
					if (AppGlobal.ExitApp)
						Environment.Exit(0);
				}
				else if (!AppGlobal.ExitApp)
					Win32WindowManager.ActivateTopWindow();
			}
			catch (OutOfMemoryException errOutOfMemory)
			{
				MessageBox.Show(zendeNex.Properties.UIErrorMessages.OOM_Message, zendeNex.Properties.UIErrorMessages.OOM_Title, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
				AppGlobal.LogException(errOutOfMemory, null, false);
                ((Controls.AppMainMenu)Menu).ExitApp();
			}
			catch (Exception err)
			{
				MessageBox.Show(zendeNex.Properties.UIErrorMessages.General_Message, zendeNex.Properties.UIErrorMessages.General_Title, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
				AppGlobal.LogException(err, null, false);
                ((Controls.AppMainMenu)Menu).ExitApp();
			}
		}

		#endregion

        #region Control event handlers

        /// <summary>
        /// Called by SendDlg when a page is deleted in the preview, so that the page leaves
        /// _scanList and is neither sent nor shown again.
        /// </summary>
        void sendDlg_DeleteCallback(ScanImage deletedImage)
        { _scanList.Remove(deletedImage); }

        #endregion

        #region AppLoop

        /// <summary>
        /// returningFromSend decides whether a pass starts fresh. It is true after a completed send
        /// or when no page exists, and then the list is cleared and the start dialog shown again.
        /// It is false after a rejected image, a cancelled send or a preview action other than
        /// Next, and then the pages are kept so the next photo is added to them.
        /// </summary>
        private void AppLoop()
        {
            try
            {
                AppGlobal.LogDebug("AppLoop(): Show start dialog 01");

                using (zendeNex.Forms.StartDlg logoDlg = new zendeNex.Forms.StartDlg())
                {
                    logoDlg.ShowDialog();
                    this.Refresh();
                }

                if (AppGlobal.ExitApp)
                    return;


                // Repeats sign-up until both credentials are stored. Closing the dialog without
                // saving them shows it again unless ExitApp was set.
                while (!ConfigManager.HasValue("zendeNexUsername")  || 
                       !ConfigManager.HasValue("zendeNexPassword"))
                {
                    AppGlobal.LogDebug("AppLoop(): Show sign up dialog");

                    using (zendeNex.Forms.SignupDlg signupDlg = new zendeNex.Forms.SignupDlg())
                    {
                        signupDlg.ShowDialog();
                        this.Refresh();
                    }
                    if (AppGlobal.ExitApp)
                        return;
                }


                bool returningFromSend = false;
                while (!AppGlobal.ExitApp)
				{
					if (returningFromSend)
					{
                        AppGlobal.LogDebug("AppLoop(): Show start dialog 02");
                        
                        // The list is emptied only here, at the start of a fresh pass.
                        _scanList.Clear();
                        using (zendeNex.Forms.StartDlg logoDlg = new zendeNex.Forms.StartDlg())
                        {
                            logoDlg.ShowDialog();
                            this.Refresh();
                        }

                        if (AppGlobal.ExitApp)
                            return;

                    }

                    AppGlobal.LogDebug("AppLoop(): Take photo");

                    string takenPhotoPath = TakePhoto();

                    AppGlobal.LogDebug("AppLoop(): Add image to list");

                    // A null or empty path means no photo was taken. The loop then goes straight
                    // to the preview with whatever pages already exist.
                    if (!AppGlobal.IsNullOrEmpty(takenPhotoPath))
                    {
                        string imageAnalyzeErr = null;

                        try
                        {
                            ScanImage newImage = new ScanImage(takenPhotoPath, _currentType);
                            // Both sides must reach the minimum: 1600x1200 passes, while 1280x960
                            // is rejected because its height is below 1024.
                            if (newImage.ImageWidth < 1280 || newImage.ImageHeight < 1024)
                            {
                                imageAnalyzeErr = zendeNex.Properties.UIErrorMessages.ImageTooSmall;
                                newImage.Dispose();
                            }
                            else
                                _scanList.Add(newImage);
                        }//try
                        catch (ArgumentException ex)
                        {
                            // Only the JPEG check in ScanImage's constructor becomes a user
                            // message. Any other ArgumentException propagates to OnActivated.
                            if (ex.Message == "Only JPEG images are supported")
                                imageAnalyzeErr = zendeNex.Properties.UIErrorMessages.ImageNotAJPEG;
                            else
                                throw;
                        }//catch

                        if (!AppGlobal.IsNullOrEmpty(imageAnalyzeErr))
                        {
                            MessageBox.Show(imageAnalyzeErr);
                            Win32WindowManager.ActivateMainWindow();

                            AppGlobal.LogDebug("AppLoop(): " + imageAnalyzeErr);
                            // A rejected image keeps the earlier pages and goes straight to
                            // another capture without the start dialog.
                            returningFromSend = false;
                            continue;
                        }//if

                    }//if

                    // With no pages at all, the pass counts as a finished send, so the next pass
                    // begins at the start dialog.
                    if (_scanList.Count > 0)
                    {
                        AppGlobal.LogDebug("AppLoop(): Show preview dialog");


                        zendeNex.Forms.SendDlg.Actions action;
                        using (zendeNex.Forms.SendDlg sendDlg = new zendeNex.Forms.SendDlg(_scanList))
                        {
                            sendDlg.DeleteCallback += new zendeNex.Forms.SendDlg.DeleteCallbackDelegate(this.sendDlg_DeleteCallback);


                            sendDlg.ShowDialog();
                            action = sendDlg.ButtonPressed;
                        }

                        if (AppGlobal.ExitApp)
                        {
                            break;
                        }

                        // Only Next leads to sending. Any other button returns to capture and
                        // keeps the pages.
                        if (action == zendeNex.Forms.SendDlg.Actions.Next)
                        {

                            AppGlobal.LogDebug("AppLoop(): Send scan");

                            // A cancelled send keeps the pages for the next pass.
                            returningFromSend = (SendScan() == DialogResult.OK);
                        }
                        else
                            returningFromSend = false;
                    }
                    else
                        returningFromSend = true;

                    if (AppGlobal.ExitApp)
                    {
                        break;
                    }


                }//while (!AppGlobal.ExitApp)
            }
            finally
            {
                // Runs however the loop ends, including by exception, so temporary images are
                // cleaned up whenever the upload queue is empty.
                DeleteTempFiles();
            }
            

        }//fn AppLoop

        #endregion

        #region SendScan and IndicateSending

        /// <summary>
        /// Asks for extra recipients and a message, then uploads every page in _scanList to them
        /// and to the signed-in user. It returns the info dialog's result; anything but OK returns
        /// before sending, so the caller keeps the pages. A failure inside SendViaUpload
        /// propagates, but only after the sending panel is hidden and the menus are enabled again.
        /// </summary>
        DialogResult SendScan()
        {
            DialogResult dr;
            string UID = ConfigManager.GetValue("zendeNexUsername");

            string optionalMessage = "";
            ArrayList recipients = new ArrayList();

            AppGlobal.LogDebug("SendScan(): Show send info dialog");

            using (zendeNex.Forms.SendInfoDlg sendInfoDlg = new zendeNex.Forms.SendInfoDlg())
            {

                dr = sendInfoDlg.ShowDialog();
                if (dr != DialogResult.OK)
                    return dr;

                if (!AppGlobal.IsNullOrEmpty(sendInfoDlg.EmailAddress))
                {
                    //User entered a co-recipient(s)
                    AppGlobal.LogDebug("SendScan(): Parsing email addresses");

                    // Each entry is trimmed and blank ones are dropped, so doubled or trailing
                    // separators add no empty recipient.
                    string[] arrEmailAdd = sendInfoDlg.EmailAddress.Split(AppGlobal.EmailParseTokens);

                    foreach (string emailAddress in arrEmailAdd)
                        if (!AppGlobal.IsNullOrEmpty(emailAddress.Trim()))
                            recipients.Add(emailAddress.Trim());

                }

                if (!AppGlobal.IsNullOrEmpty(sendInfoDlg.EmailMessage))
                    optionalMessage = sendInfoDlg.EmailMessage;

            }//using(sendInfoDlg)


            // The user's own username is always appended last, so the array has at least one entry
            // even with no co-recipients.
            recipients.Add(UID);
            AppGlobal.LogDebug("SendScan(): Sending...");

            panel_SendingBorder.BringToFront();
            panel_SendingBorder.Visible = true;

            ((Controls.AppMainMenu)Menu).MenusEnabled = false;
            
            string [] finalRecipientArray;
            try
            {
                // Repainting here draws the sending panel before the upload starts.
                this.Refresh();

                finalRecipientArray = new string[recipients.Count];
                recipients.CopyTo(finalRecipientArray);

                SendManager sender = new SendManager();
                // SendManager calls RefreshWhileSending back during the upload to advance the
                // progress text.
                sender.SendViaUpload(_scanList, finalRecipientArray, optionalMessage, new SendManager.RefreshCallback(RefreshWhileSending));

            }//try
            finally
            {
                ((Controls.AppMainMenu)Menu).MenusEnabled = true;
                this.panel_SendingBorder.Visible = false;
                this.Refresh();
            }//finally

            return dr;

        }//fn SendScan

        void RefreshWhileSending()
        {
            // Steps to the next frame and wraps to 0 after the last one: with a sequence of 8
            // frames, index 7 goes to 0.
            _currentSendingIndex = (_currentSendingIndex + 1 >= AppGlobal.SendingSequence.Length) ? 0 : _currentSendingIndex + 1;

            label_Indicator.Text = AppGlobal.SendingSequence[_currentSendingIndex];
            this.Refresh();
        }

        #endregion

        #region TakePhoto, GetLargestCaptureSize and DeleteTempFiles

        /// <summary>
        /// The size is probed from the DLL only when the registry key is newly created, and is then
        /// stored, so later calls read the stored values. If probing, storing or reading fails, the
        /// key is deleted so the next call probes again. The 1280x1024 default is then returned,
        /// except for any side already read.
        /// </summary>
        Size GetLargestCaptureSize()
        {
            Size largestSize = new Size(1280, 1024); //default size if DLL can't determine the largest
            AppGlobal.LogDebug("GetLargestCaptureSize()");

            string regTestKey   = @"\Software\Cysatia\XY";
            string regTestValX  = @"X";
            string regTestValY  = @"Y";
            bool isNewKey;

            uint hKey = RegistryManager.CreateKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, regTestKey, out isNewKey);
            try
            {
                try
                {
                    if (isNewKey)
                    {
                        int w = 0, h = 0;
                        fnGetLargestCaptureSize(ref w, ref h);

                        AppGlobal.LogDebug("GetLargestCaptureSize(): fnGetLargestCaptureSize returned " + w.ToString() + "x" + h.ToString());

                        // A width under 1280 counts as a failed probe. The exception sends control
                        // to the catch, which deletes the key and keeps the default.
                        if (w < 1280)
                            throw new ApplicationException("fnGetLargestCaptureSize returned too small a size");

                        RegistryManager.SetValue(hKey, regTestValX, w);
                        RegistryManager.SetValue(hKey, regTestValY, h);
                    }

                    // Read back from the registry on every call, including the call that has just
                    // written the values.
                    largestSize.Width  = RegistryManager.GetInt(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, regTestKey, regTestValX);
                    largestSize.Height = RegistryManager.GetInt(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, regTestKey, regTestValY);

                    AppGlobal.LogDebug("GetLargestCaptureSize(): Capture size in registry is " + largestSize.Width.ToString() + "x" + largestSize.Height.ToString());

                }
                catch (Exception err)
                {
                    AppGlobal.LogException(err, "GetLargestCaptureSize()", false);

                    try
                    {
                        RegistryManager.CloseKey(hKey);
                        hKey = 0; // closed here, so the finally below leaves it
                        RegistryManager.DeleteKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, regTestKey);
                    }
                    catch
                    {}
                }
            }
            finally
            {
                // Closes the key on the normal path. After the catch has closed it, hKey is 0
                // here.
                RegistryManager.CloseKey(hKey);
            }

            return largestSize;
        }

        /// <summary>
        /// Returns the saved photo's path, or null when nothing was captured, when the camera check
        /// fails or when a dialog set ExitApp. Optional dialogs appear before the capture and, when
        /// no photo and no pages exist, after it. The config flags HidePrePhotoDlg and
        /// HidePostPhotoDlg hide them, and a missing or non-boolean value leaves them shown.
        /// </summary>
        string TakePhoto()
        {		
            
            // The camera check is repeated on every pass. A failure ends the app through the menu
            // and returns null.
            if (!CheckCameraSupportWithUI())
                {
				    ((Controls.AppMainMenu)Menu).ExitApp();
				    return null;
            }
             

            bool suppressPrePhotoDialog = false;
            try
            {
                suppressPrePhotoDialog = bool.Parse(ConfigManager.GetValue("HidePrePhotoDlg"));
            }
            catch
            { }

            if (!suppressPrePhotoDialog)
            {
                AppGlobal.LogDebug("TakePhoto(): showing PrePhotoDlg");
                using (zendeNex.Forms.PrePhotoDlg preCaptureDlg = new zendeNex.Forms.PrePhotoDlg())
                {
                    preCaptureDlg.ShowDialog();
                }
            }

            if (AppGlobal.ExitApp)
                return null;

            string takenPhotoPath = null;
            // Screen settings are saved before the native capture UI opens and restored in the
            // finally, even if the capture throws.
            Win32ScreenManager.CacheScreenSettings();
            try
            {
                //  If camera capture screen is left up for some time SHCameraCapture fails on Windows Mobile with error code 6 
                //  (ERROR_INVALID_HANDLE). To work around we retry once if this particular error is returned.

                long resultCode = 0;

                ulong errorCode = 0;
                IntPtr errorMsg = IntPtr.Zero;
                IntPtr resultPath = IntPtr.Zero;

                // Built once, so a retry suggests the same file name as the first attempt.
                string defaultFile = "cysatia" + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".jpg";

                // iRepeat runs 1 and then 0, giving at most two capture attempts. The loop breaks
                // after the first attempt unless errorCode is ERROR_INVALID_HANDLE.
                for(int iRepeat = 1; iRepeat >= 0; iRepeat--)
                {
                    // Frees the path from a failed first attempt before it is overwritten.
                    if (resultPath != IntPtr.Zero)
                        fnFreeMemory(resultPath);
                    
                    // Queried on each attempt, so a retry uses the size as the previous call
                    // stored or reset it.
                    Size scanResolution = GetLargestCaptureSize();

                    errorCode = 0;
                    errorMsg = IntPtr.Zero;
                    resultPath = fnCameraCapture(
                        AppGlobal.ImagesFolder,     // < initially selected folder
                        defaultFile,                // < default file name
                        zendeNex.Properties.BuildConfig.UI_WindowTitle, // < window title
                        scanResolution.Width,       // < Size in pixels
                        scanResolution.Height,      // < Size in pixels
                        ref resultCode,             // < result code
                        ref errorCode,              // < error code
                        ref errorMsg);              // < error message
                    AppGlobal.LogDebug("TakePhoto(): SHCameraCapture() returned " + resultCode.ToString());

                    if (errorMsg != IntPtr.Zero)
                    {
                        string strErrMsg = System.Runtime.InteropServices.Marshal.PtrToStringUni(errorMsg);
                        AppGlobal.LogDebug("TakePhoto(): SHCameraCapture() returned an error message [" + errorCode.ToString() + "]: '" + strErrMsg + "'");
                        Win32Manager.LocalFree(errorMsg);
                    }

                    if (errorCode != ERROR_INVALID_HANDLE)
                    {
                        break;
                    }
                }

                // Only the last attempt's path is kept, and its native memory is freed once it has
                // been copied.
                if (resultPath == IntPtr.Zero)
                    takenPhotoPath = null;
                else
                {
                    takenPhotoPath = System.Runtime.InteropServices.Marshal.PtrToStringUni(resultPath);
                    fnFreeMemory(resultPath);
                }

            }//try
            finally
            {
                Win32ScreenManager.RestoreScreenSettings();
            }//finally

            // The post-capture dialog appears only when nothing was captured and no pages exist
            // yet, so an empty capture added to an existing scan goes silently to the preview.
            if (AppGlobal.IsNullOrEmpty(takenPhotoPath) && _scanList.Count <= 0)
            {
                bool suppressPostPhotoDialog = false;
                try
                {
                    suppressPostPhotoDialog = bool.Parse(ConfigManager.GetValue("HidePostPhotoDlg"));
                }
                catch
                { }

                if (!suppressPostPhotoDialog)
                {
                    AppGlobal.LogDebug("TakePhoto(): showing PostPhotoDlg");
                    using (zendeNex.Forms.PostPhotoDlg postCaptureDlg = new zendeNex.Forms.PostPhotoDlg())
                    {
                        postCaptureDlg.ShowDialog();
                    }
                }


                if (AppGlobal.ExitApp)
                    return null;
            }

            return takenPhotoPath;

        }//fn TakePhoto

        /// <summary>
        /// Deletes nothing while the upload queue holds any message. When the queue is empty, every
        /// file in ImagesFolder whose path matches FileNamePattern is deleted.
        /// </summary>
        void DeleteTempFiles()
        {
            AppMessageQueue zendeNexQueue = new AppMessageQueue(AppGlobal.UploadQueue);
            if (zendeNexQueue.GetMessageCount() < 1)
            {
                foreach (string file in Directory.GetFiles(AppGlobal.ImagesFolder))
                    if (AppGlobal.FileNamePattern.IsMatch(file))
                    {

                        File.Delete(file);
                        AppGlobal.LogDebug("DeleteTempFiles(): deleted: '" + file + "'");
                    }//if
            }
        }//fn DeleteTempFiles

        #endregion

        #region Controls

        private System.Windows.Forms.Label label_Indicator;
        private System.Windows.Forms.Label label_Sending;
        private System.Windows.Forms.Label label_InfoText;
        private System.Windows.Forms.Panel panel_SendingBorder;
        private System.Windows.Forms.Panel panel_SendingBody;

        #endregion

        #region InitializeComponent

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(zendeNexForm));
            this.label_Indicator = new System.Windows.Forms.Label();
            this.label_Sending = new System.Windows.Forms.Label();
            this.label_InfoText = new System.Windows.Forms.Label();
            this.panel_SendingBorder = new System.Windows.Forms.Panel();
            this.panel_SendingBody = new System.Windows.Forms.Panel();
            // 
            // label_Indicator
            // 
            this.label_Indicator.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.label_Indicator.Location = new System.Drawing.Point(2, 53);
            this.label_Indicator.Size = new System.Drawing.Size(170, 23);
            this.label_Indicator.Text = ">-------";
            this.label_Indicator.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label_Sending
            // 
            this.label_Sending.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label_Sending.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(19)))), ((int)(((byte)(72)))), ((int)(((byte)(124)))));
            this.label_Sending.Location = new System.Drawing.Point(3, 30);
            this.label_Sending.Size = new System.Drawing.Size(170, 20);
            this.label_Sending.Text = "UIStrings.General_Sending";
            this.label_Sending.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label_InfoText
            // 
            this.label_InfoText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(19)))), ((int)(((byte)(72)))), ((int)(((byte)(124)))));
            this.label_InfoText.Location = new System.Drawing.Point(4, 97);
            this.label_InfoText.Size = new System.Drawing.Size(168, 49);
            this.label_InfoText.Text = "UIStrings.General_Notes";
            this.label_InfoText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel_SendingBorder
            // 
            this.panel_SendingBorder.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(30)))), ((int)(((byte)(163)))));
            this.panel_SendingBorder.Controls.Add(this.panel_SendingBody);
            this.panel_SendingBorder.Location = new System.Drawing.Point(30, 12);
            this.panel_SendingBorder.Size = new System.Drawing.Size(180, 176);
            this.panel_SendingBorder.Visible = false;
            // 
            // panel_SendingBody
            // 
            this.panel_SendingBody.Controls.Add(this.label_InfoText);
            this.panel_SendingBody.Controls.Add(this.label_Indicator);
            this.panel_SendingBody.Controls.Add(this.label_Sending);
            this.panel_SendingBody.BackColor = System.Drawing.Color.White;
            this.panel_SendingBody.Location = new System.Drawing.Point(2, 2);
            this.panel_SendingBody.Size = new System.Drawing.Size(176, 172);
            // 
            // zendeNexForm
            // 
            this.ClientSize = new System.Drawing.Size(240, 214);
            this.Controls.Add(this.panel_SendingBorder);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));

        }

        #endregion

        #region Camera capability validation

        /// <summary>
        /// Refreshes the camera capability values in config, then reads CameraOk. A value other
        /// than True or False makes bool.Parse throw, unlike the guarded parses in TakePhoto.
        /// </summary>
        private static bool CheckCameraSupportWithUI()
        {
            DeviceCapsManager.SetCameraCaps();
            if (!bool.Parse(ConfigManager.GetValue("CameraOk")))
            {
                MessageBox.Show(zendeNex.Properties.UIStrings.Main_CameraNotOkExiting, zendeNex.Properties.UIStrings.Main_CameraNotOkExitingHeader, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

                AppGlobal.LogDebug("Main(): CameraOk is false. Exiting...");
                return false;
            }

            return true;
        }

        #endregion

        #region Main application entry point

        /// <summary>
        /// Startup runs in this order: single-instance mutex, diagnostic logging whose failures are
        /// ignored, trial check, camera check, then the form. Once the first instance has created
        /// the mutex, the finally releases it on every path, including the early returns for an
        /// expired trial or an unusable camera.
        /// </summary>
        static void Main()
        {
            bool alreadyExists = false;
            System.IntPtr hMutex = fnCreateMutex(zendeNex.Properties.Resources.AppMutexName, out alreadyExists);
            if (alreadyExists) // Only one instance of application at a time!
            {
                return;
            }

            try
            {
                AppGlobal.LogDebug("**********************************************************************");
                try
                {
                    string strOEMName = "RUNNING ON A " + AppGlobal.OEMString;
                    strOEMName += " " + Win32Manager.GetDeviceType().ToString();
                    AppGlobal.LogDebug(strOEMName);


                    OperatingSystem os = System.Environment.OSVersion;
                    //   Get version information about the os.
                    //   Get the operating system platform.
                    string osDescription = os.Platform + " v" +
                        //   Get the version number.
                                          os.Version.Major + "." + os.Version.Minor + "." +
                                          os.Version.Build + "." + os.Version.Revision;

                    AppGlobal.LogDebug("OS Version:\t" + osDescription);

                    Version v = Environment.Version;
                    string CLRDesc = (v.Major + "." + v.Minor + "." +
                                      v.Build + "." + v.Revision);
                    AppGlobal.LogDebug("CLR Version:\t" + CLRDesc);


                }//try
                catch
                {
                }

                if (ConfigManager.TrialExpired())
                {
                    MessageBox.Show(zendeNex.Properties.UIStrings.TrialExpired_Info, zendeNex.Properties.UIStrings.TrialExpired_Header, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

                    AppGlobal.LogDebug("Main(): TrialExpired");
                    return;
                }

                if (!CheckCameraSupportWithUI())
                    return;

                // Blocks until the form's message loop ends. AppLoop itself starts from
                // OnActivated, not from here.
                Application.Run(new zendeNexForm());
            }//try
            finally
            {
                if (hMutex != IntPtr.Zero)
                    fnReleaseMutex(hMutex);
            }
        }//fn Main

        #endregion

    }//cls zendeNexForm
}//ns zendeNex

using System;
using System.Collections;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using zendeNex.Forms;
using Xunit;

namespace zendeNex.Tests
{
    /// <summary>
    /// Shares one ProgramFixture with the other "program" classes, so these tests run one at a time
    /// against the same registry, config.xml and images folder.
    /// </summary>
    [Collection("program")]
    public class DeviceTests
    {
        /// <summary>
        /// All three keys live under HKEY_LOCAL_MACHINE in the fixture's own registry. This one
        /// holds the first-run time as the value "BCol".
        /// </summary>
        const string TrialKey = @"\Software\Clapton\Simp";
        /// <summary>
        /// Holds the "checked" and "downloaded" flags of the device list check.
        /// </summary>
        const string XmlKey = @"\Software\Cysatia\xml";
        /// <summary>
        /// Holds the largest capture size once one has been kept.
        /// </summary>
        const string CaptureKey = @"\Software\Cysatia\XY";

        /// <summary>
        /// Read by SetCameraCaps; the camera test overwrites it and restores it in its finally
        /// block.
        /// </summary>
        static readonly string Devices = Path.Combine(ProgramFixture.Folder, "devices.xml");

        /// <summary>
        /// Writes the first run as DateTime.Ticks in decimal text, so a test can age the trial
        /// without waiting.
        /// </summary>
        static void SetFirstRun(DateTime when)
        {
            bool created;
            uint key = RegistryManager.CreateKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, TrialKey, out created);
            RegistryManager.SetValue(key, "BCol", when.Ticks.ToString());
            RegistryManager.CloseKey(key);
        }

        static void ForgetKey(string key)
        {
            // Deletes only when present, so this can be called whether or not an earlier test left
            // the key.
            if (RegistryManager.CheckForKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, key))
                RegistryManager.DeleteKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, key);
        }

        [Fact]
        public void TrialStartsOnTheFirstRunAndEndsAfterThirtyDays()
        {
            ForgetKey(TrialKey);
            Assert.Null(ConfigManager.GetFirstRunTicksStr());
            Assert.False(RegistryManager.CheckForKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, TrialKey));

            // With no first-run record, the first check starts the trial: it reports not expired
            // and writes the record.
            Assert.False(ConfigManager.TrialExpired());
            Assert.NotNull(ConfigManager.GetFirstRunTicksStr());

            // 29 days back is inside the 30-day trial and 31 is past it; the 30th day itself is
            // not checked here.
            SetFirstRun(DateTime.Now.AddDays(-29));
            Assert.False(ConfigManager.TrialExpired());
            SetFirstRun(DateTime.Now.AddDays(-31));
            Assert.True(ConfigManager.TrialExpired());
            // Puts the first run back to now so later tests see a fresh trial.
            SetFirstRun(DateTime.Now);
        }

        [Fact]
        public void AboutShowsTheVersionAndTheTrialDaysLeft()
        {
            // Just over ten days back, so the dialog shows 30 - 10 = 20 days left.
            SetFirstRun(DateTime.Now.AddDays(-10).AddMinutes(-1));
            string version = null, days = null;
            // The texts are copied out and asserted after the dialog is closed, so a failed
            // assertion never leaves the modal dialog open.
            ProgramFixture.WhileShown<AboutDlg>(() => ProgramFixture.ChooseFromMenu("About"), dlg =>
            {
                version = ((Label)ProgramFixture.Get(dlg, "label_Version")).Text;
                days = ((Label)ProgramFixture.Get(dlg, "label_TrialDaysLeft")).Text;
                dlg.Close();
            });
            Assert.Equal("Version 2.0.0.0", version);
            Assert.Equal("Trial days left: 20", days);
            SetFirstRun(DateTime.Now);
        }

        [Fact]
        public void CameraCheckTakesTheListedSettingAndStartsTheUpdaterForAnUnknownDevice()
        {
            string saved = File.ReadAllText(Devices);
            try
            {
                ForgetKey(XmlKey);
                // This name differs from the later one only in letter case, and both match the
                // device, so the match ignores case.
                File.WriteAllText(Devices, "<devices><device><oemstr>stand-in PHONE</oemstr><info name=\"cameraok\" value=\"false\"/></device></devices>");
                DeviceCapsManager.SetCameraCaps();
                Assert.Equal("false", ConfigManager.GetValue("CameraOk"));
                // Once the device is found in the list, "checked" is stored as the text "True".
                Assert.Equal("True", ProgramFixture.RegistryValue(XmlKey, "checked"));

                // Once checked, the list is not read again.
                File.WriteAllText(Devices, "<devices><device><oemstr>Stand-in Phone</oemstr><info name=\"cameraok\" value=\"true\"/></device></devices>");
                // The list now says true, but the stored flag keeps the earlier false.
                DeviceCapsManager.SetCameraCaps();
                Assert.Equal("false", ConfigManager.GetValue("CameraOk"));

                ForgetKey(XmlKey);
                // Removing the flags is what makes the next check read the list again.
                DeviceCapsManager.SetCameraCaps();
                Assert.Equal("true", ConfigManager.GetValue("CameraOk"));

                // Unknown: the updater downloads the list, and the next check finds the device in it.
                ForgetKey(XmlKey);
                File.WriteAllText(Devices, "<devices><device><oemstr>Other Phone</oemstr><info name=\"cameraok\" value=\"true\"/></device></devices>");
                // Set to false first, so the final true can only come from the downloaded list.
                ConfigManager.SetValue("CameraOk", "false");
                DeviceCapsManager.SetCameraCaps();
                // An unknown device leaves "checked" at "false" and the update runs in the
                // background. WaitFor gives it up to 60 seconds.
                Assert.Equal("false", ProgramFixture.RegistryValue(XmlKey, "checked"));
                ProgramFixture.WaitFor(() => ProgramFixture.RegistryValue(XmlKey, "downloaded") == "True", 60);
                // The download replaces devices.xml with the list the fixture's service provides.
                Assert.Contains("Stand-in Phone Without Camera", File.ReadAllText(Devices));
                DeviceCapsManager.SetCameraCaps();
                Assert.Equal("true", ConfigManager.GetValue("CameraOk"));
                Assert.Equal("True", ProgramFixture.RegistryValue(XmlKey, "checked"));
            }
            finally
            {
                // Puts back the list and a saved CameraOk of true, so later tests start with the
                // camera allowed.
                File.WriteAllText(Devices, saved);
                ConfigManager.SetValue("CameraOk", "true");
                ConfigManager.SaveConfigValues();
            }
        }

        [Fact]
        public void ScanImageReadsTheSizeWritesTheThumbnailAndRefusesWhatIsNotAJpeg()
        {
            // The name follows the program's photo naming, which the thumbnail and cleanup code
            // rely on.
            string big = ProgramFixture.MakeJpeg(Path.Combine(AppGlobal.ImagesFolder, "cysatia0000000000000001.jpg"), 1600, 1200);
            ScanImage page = new ScanImage(big, CaptureTypes.Whiteboard);
            Assert.Equal(1600, page.ImageWidth);
            Assert.Equal(1200, page.ImageHeight);
            using (Image thumb = page.ThumbnailImage)
                Assert.Equal(150, thumb.Width);
            // The thumbnail is also written beside the photo as <name>_T.bmp.
            Assert.True(File.Exists(big.Replace(".jpg", "_T.bmp")));

            ScanImage small = new ScanImage(ProgramFixture.MakeJpeg(Path.Combine(AppGlobal.ImagesFolder, "small.jpg"), 640, 480), CaptureTypes.Document);
            Assert.Equal(640, small.ImageWidth);

            // A camera's Exif JPEG (APP1 "Exif" in place of the JFIF header), named in capitals.
            byte[] jfif = File.ReadAllBytes(ProgramFixture.MakeJpeg(Path.Combine(AppGlobal.ImagesFolder, "jfif.jpg"), 1280, 1024));
            byte[] exif = { 0xFF, 0xD8, 0xFF, 0xE1, 0, 22, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8, 0, 0, 0, 0, 0, 0 };
            string camera = Path.Combine(AppGlobal.ImagesFolder, "IMG_0001.JPG");
            // Bytes 4-5 are the big-endian length of the segment after the 2-byte start marker,
            // and that length counts its own two bytes. So 4 + length skips the marker, the
            // segment's marker and the whole JFIF segment. For example, a length of 16 skips 20
            // bytes, and the Exif header takes their place.
            File.WriteAllBytes(camera, exif.Concat(jfif.Skip(4 + (jfif[4] << 8 | jfif[5]))).ToArray());
            // Kept to show that reading the size leaves the camera's file byte for byte unchanged.
            byte[] taken = File.ReadAllBytes(camera);
            ScanImage exifPage = new ScanImage(camera, CaptureTypes.Document);
            Assert.Equal(1280, exifPage.ImageWidth);
            // The upper-case ".JPG" extension is still replaced by "_T.bmp".
            Assert.Equal(Path.Combine(AppGlobal.ImagesFolder, "IMG_0001_T.bmp"), exifPage.ThumbPath);
            Assert.Equal(taken, File.ReadAllBytes(camera));

            // PNG data under a .jpg name: the format is judged from the content, not the
            // extension.
            string png = Path.Combine(AppGlobal.ImagesFolder, "picture.jpg");
            using (Bitmap bmp = new Bitmap(1600, 1200))
                bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            ArgumentException ex = Assert.Throws<ArgumentException>(() => new ScanImage(png, CaptureTypes.Whiteboard));
            Assert.Equal("Only JPEG images are supported", ex.Message);
        }

        [Fact]
        public void CaptureSizeIsKeptInTheRegistryAndFallsBackWhenTheCameraReportsLess()
        {
            // Builds the form without running its constructor, so no window opens. Only members
            // that need no constructor-set fields can be used on it.
            object form = FormatterServices.GetUninitializedObject(typeof(zendeNexForm));
            try
            {
                ForgetKey(CaptureKey);
                // The variable stands for the size the camera reports. A report below 1280x1024
                // falls back to 1280x1024 and stores nothing.
                Environment.SetEnvironmentVariable("ZENDENEX_CAPTURE_SIZE", "1000x800");
                Assert.Equal(new Size(1280, 1024), ProgramFixture.Call(form, "GetLargestCaptureSize"));
                Assert.False(RegistryManager.CheckForKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, CaptureKey));

                // A larger report is kept under the capture key.
                Environment.SetEnvironmentVariable("ZENDENEX_CAPTURE_SIZE", "2592x1944");
                Assert.Equal(new Size(2592, 1944), ProgramFixture.Call(form, "GetLargestCaptureSize"));
                // A later smaller report still returns the kept size.
                Environment.SetEnvironmentVariable("ZENDENEX_CAPTURE_SIZE", "1000x800");
                Assert.Equal(new Size(2592, 1944), ProgramFixture.Call(form, "GetLargestCaptureSize"));
            }
            finally
            {
                // Cleared so the reported size does not reach later tests.
                Environment.SetEnvironmentVariable("ZENDENEX_CAPTURE_SIZE", null);
            }
        }

        [Fact]
        public void CaptureCopiesTheCameraPhotoIntoTheImagesFolderAndNoPhotoIsNoPath()
        {
            // The source lies outside the images folder, so the result must be a copy made by the
            // program.
            string source = ProgramFixture.MakeJpeg(Path.Combine(Path.GetTempPath(), "zendenex-camera.jpg"), 1280, 1024);
            zendeNexForm form = new zendeNexForm();
            // Both tips are hidden so TakePhoto does not stop on a modal dialog.
            ConfigManager.SetValue("HidePrePhotoDlg", "True");
            ConfigManager.SetValue("HidePostPhotoDlg", "True");
            try
            {
                Environment.SetEnvironmentVariable("ZENDENEX_CAMERA_IMAGE", source);
                string taken = (string)ProgramFixture.Call(form, "TakePhoto");
                Assert.Equal(AppGlobal.ImagesFolder, Path.GetDirectoryName(taken));
                // The copy is renamed to the program's photo pattern, not left under the camera's
                // file name.
                Assert.Matches(AppGlobal.FileNamePattern, taken);
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(taken));

                Environment.SetEnvironmentVariable("ZENDENEX_CAMERA_IMAGE", null);
                // With no camera image there is no photo, and TakePhoto returns null.
                Assert.Null(ProgramFixture.Call(form, "TakePhoto"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZENDENEX_CAMERA_IMAGE", null);
                ConfigManager.SetValue("HidePrePhotoDlg", "false");
                ConfigManager.SetValue("HidePostPhotoDlg", "false");
                form.Dispose();
            }
        }

        [Fact]
        public void PageBrowserPagesDeletesAndReportsNext()
        {
            ArrayList pages = new ArrayList();
            for (int i = 2; i <= 3; i++)
                pages.Add(new ScanImage(ProgramFixture.MakeJpeg(Path.Combine(AppGlobal.ImagesFolder, "cysatia000000000000000" + i + ".jpg"), 1280, 1024), CaptureTypes.Whiteboard));
            ArrayList deleted = new ArrayList();
            SendDlg dlg = new SendDlg(pages);
            dlg.DeleteCallback += delegate(ScanImage page) { deleted.Add(page); };
            Label label = (Label)ProgramFixture.Get(dlg, "label_Pages");
            // The browser opens on the last page.
            Assert.Equal("Image 2 of 2", label.Text);
            ProgramFixture.Call(dlg, "ShowPreviousImage");
            Assert.Equal("Image 1 of 2", label.Text);
            // On the first page, Previous stays where it is.
            ProgramFixture.Call(dlg, "ShowPreviousImage");
            Assert.Equal("Image 1 of 2", label.Text);

            // Delete removes the shown page and passes that page to DeleteCallback.
            ProgramFixture.Call(dlg, "Delete");
            Assert.Equal("Image 1 of 1", label.Text);
            Assert.Same(pages[0], deleted[0]);
            ProgramFixture.Call(dlg, "Delete");
            // After the last page goes, the picture is hidden and the add-page panel is shown
            // instead.
            Assert.Equal("Image 0 of 0", label.Text);
            Assert.False(((PictureBox)ProgramFixture.Get(dlg, "pictureBox1")).Visible);
            Assert.Contains(dlg.Controls.Cast<Control>(), c => c is zendeNex.Controls.AppAddPagePanel);

            ProgramFixture.Set(dlg, "_sendBlocked", false);
            ProgramFixture.Call(dlg, "Send");
            // With no pages left, Send reports Next.
            Assert.Equal(SendDlg.Actions.Next, dlg.ButtonPressed);
        }

        [Fact]
        public void CancellingTheSendKeepsThePagesForTheNextPass()
        {
            ConfigManager.SetValue("zendeNexUsername", "ann@example.com");
            ConfigManager.SetValue("zendeNexPassword", "annpass11");
            ConfigManager.SetValue("HidePrePhotoDlg", "True");
            Environment.SetEnvironmentVariable("ZENDENEX_CAMERA_IMAGE", ProgramFixture.MakeJpeg(Path.Combine(Path.GetTempPath(), "zendenex-camera.jpg"), 1280, 1024));
            int starts = 0;
            ArrayList browsed = new ArrayList();
            // Through the main loop: splash, photo, page browser (Next), send dialog closed (Cancel).
            System.Windows.Forms.Timer user = new System.Windows.Forms.Timer();
            user.Interval = 100;
            user.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Visible && f is StartDlg)
                    {
                        // A second start screen would end the loop; the test expects the start
                        // screen only once per run.
                        AppGlobal.ExitApp = ++starts > 1;
                        f.Close();
                        return;
                    }
                    else if (f.Visible && f is SendDlg)
                    {
                        browsed.Add(((Label)ProgramFixture.Get(f, "label_Pages")).Text);
                        // The camera image is cleared after the first pass, so the second pass
                        // takes no new photo. Its one page can only be the page kept from the
                        // cancelled send.
                        Environment.SetEnvironmentVariable("ZENDENEX_CAMERA_IMAGE", null);
                        // The second visit to the browser ends AppLoop after this send.
                        AppGlobal.ExitApp = browsed.Count > 1;
                        ProgramFixture.Set(f, "_sendBlocked", false);
                        ProgramFixture.Call(f, "Send");
                        return;
                    }
                    else if (f.Visible && f is SendInfoDlg)
                    {
                        // Closing the send dialog is the cancel.
                        f.Close();
                        return;
                    }
            };
            zendeNexForm form = new zendeNexForm();
            try
            {
                user.Start();
                ProgramFixture.Call(form, "AppLoop");
            }
            finally
            {
                user.Stop();
                // ExitApp is static and would stop any later loop if it were left set.
                AppGlobal.ExitApp = false;
                Environment.SetEnvironmentVariable("ZENDENEX_CAMERA_IMAGE", null);
                ConfigManager.SetValue("HidePrePhotoDlg", "false");
                form.Dispose();
            }
            Assert.Equal(1, starts);
            Assert.Equal(new[] { "Image 1 of 1", "Image 1 of 1" }, browsed.Cast<string>());
        }

        [Fact]
        public void LeavingDeletesThePhotoFilesOnlyWhenTheQueueIsEmpty()
        {
            // Photo-pattern names and their thumbnails are removed; "notes.jpg" does not match and
            // stays.
            string photo = Path.Combine(AppGlobal.ImagesFolder, "cysatia2026121412000000.jpg");
            string thumb = Path.Combine(AppGlobal.ImagesFolder, "cysatia2026121412000000_T.bmp");
            string other = Path.Combine(AppGlobal.ImagesFolder, "notes.jpg");
            foreach (string f in new[] { photo, thumb, other })
                File.WriteAllText(f, "x");
            object form = FormatterServices.GetUninitializedObject(typeof(zendeNexForm));

            AppMessageQueue queue = new AppMessageQueue(AppGlobal.UploadQueue);
            // Any queued message, even one with no pages, keeps every photo on disk.
            queue.SendMessage(new AppMessage("waiting", new Scan(new ArrayList(), new string[0], "")));
            ProgramFixture.Call(form, "DeleteTempFiles");
            Assert.True(File.Exists(photo));

            // Once the queue is empty, the same call removes them.
            queue.DeleteMessage(((AppMessage)queue.GetMessages()[0]).MessageID);
            ProgramFixture.Call(form, "DeleteTempFiles");
            Assert.False(File.Exists(photo));
            Assert.False(File.Exists(thumb));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void PreferencesSaveBothTipSettingsAndCancelSavesNothing()
        {
            string config = Path.Combine(ProgramFixture.Folder, "config.xml");
            ProgramFixture.WhileShown<PreferencesDlg>(() => ProgramFixture.ChooseFromMenu("Preferences"), dlg =>
            {
                ((CheckBox)ProgramFixture.Get(dlg, "checkBox_PrePhoto")).Checked = true;
                ((CheckBox)ProgramFixture.Get(dlg, "checkBox_PostPhoto")).Checked = true;
                ProgramFixture.Set(dlg, "_bLoadBlock", false);
                ProgramFixture.Call(dlg, "button_Save_Click", null, EventArgs.Empty);
            });
            // Saving writes both tip settings to config.xml.
            string text = File.ReadAllText(config);
            Assert.Contains("key=\"HidePrePhotoDlg\" value=\"True\"", text);
            Assert.Contains("key=\"HidePostPhotoDlg\" value=\"True\"", text);

            ProgramFixture.WhileShown<PreferencesDlg>(() => ProgramFixture.ChooseFromMenu("Preferences"), dlg =>
            {
                Assert.True(((CheckBox)ProgramFixture.Get(dlg, "checkBox_PrePhoto")).Checked);
                ((CheckBox)ProgramFixture.Get(dlg, "checkBox_PrePhoto")).Checked = false;
                ProgramFixture.Set(dlg, "_bLoadBlock", false);
                ProgramFixture.Call(dlg, "button_Cancel_Click", null, EventArgs.Empty);
            });
            Assert.Equal(text, File.ReadAllText(config));
            // Puts both tips back and saves, so later tests see them shown.
            ConfigManager.SetValue("HidePrePhotoDlg", "false");
            ConfigManager.SetValue("HidePostPhotoDlg", "false");
            ConfigManager.SaveConfigValues();
        }
    }
}

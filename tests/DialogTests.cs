using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using zendeNex.Controls;
using zendeNex.Forms;
using Xunit;

namespace zendeNex.Tests
{
    [Collection("program")]
    public class DialogTests
    {
        readonly ProgramFixture _program;

        /// <summary>
        /// xUnit passes in the one fixture shared by the "program" collection.
        /// </summary>
        public DialogTests(ProgramFixture program)
        {
            _program = program;
        }

        [Fact]
        public void PendingUploadsListsDeletesAndUploadsTheQueuedScans()
        {
            // The account is registered with the service first; the stored login is then what
            // uploads authenticate with.
            ProgramFixture.SignUp("kim@example.com", "kimpass11");
            ConfigManager.SetValue("zendeNexUsername", "kim@example.com");
            ConfigManager.SetValue("zendeNexPassword", "kimpass11");
            AppMessageQueue queue = new AppMessageQueue(AppGlobal.UploadQueue);
            string[] photos = new string[2];
            for (int i = 0; i < 2; i++)
            {
                photos[i] = ProgramFixture.MakeJpeg(Path.Combine(AppGlobal.ImagesFolder, "cysatia000000000000001" + i + ".jpg"), 1280, 1024);
                ScanImage page = new ScanImage(photos[i], CaptureTypes.Document);
                // Each scan's message text marks which one reaches the service's outbox.
                queue.SendMessage(new AppMessage("pending " + i, new Scan(new ArrayList(new[] { page }), new[] { "kim@example.com" }, "queued " + i)));
            }

            int listed = 0, failed = 0, kept = 0, left = -1;
            string subscribers = ConfigManager.GetValue("appServerSubscribersURL");
            ProgramFixture.WhileShown<UploadQueueDlg>(() => ProgramFixture.ChooseFromMenu("Pending Uploads"), dlg =>
            {
                AppListView list = (AppListView)ProgramFixture.Get(dlg, "listView_Uploads");
                listed = list.Items.Count;
                // Deletes scan 0. Its photo and thumbnail are removed and it is never uploaded.
                list.SelectedIndex = 0;
                ProgramFixture.Call(dlg, "button_Delete_Click", null, EventArgs.Empty);
                ProgramFixture.Set(dlg, "_bLoadBlock", false);
                // A transfer that cannot connect: the upload error is shown and the scan stays listed.
                ConfigManager.SetValue("appServerSubscribersURL", "http://127.0.0.1:1/mobile/subscriber");
                // A failed transfer shows exactly one message box and leaves the scan in the list.
                failed = ProgramFixture.AnsweringMessageBoxes(() => ProgramFixture.Call(dlg, "button_Upload_Click", null, EventArgs.Empty));
                kept = list.Items.Count;
                // Restored before the retry, which must succeed and empty the list.
                ConfigManager.SetValue("appServerSubscribersURL", subscribers);
                ProgramFixture.Call(dlg, "button_Upload_Click", null, EventArgs.Empty);
                left = list.Items.Count;
                dlg.Close();
            });

            Assert.Equal(2, listed);
            Assert.Equal(1, failed);
            Assert.Equal(1, kept);
            Assert.Equal(0, left);
            // The queue on disk is empty too, not only the list in the dialog.
            Assert.Equal(0, new AppMessageQueue(AppGlobal.UploadQueue).GetMessageCount());
            Assert.False(File.Exists(photos[0]));
            Assert.False(File.Exists(photos[0].Replace(".jpg", "_T.bmp")));
            // The service keeps one outbox folder per delivered scan, each with its message.txt.
            Assert.Single(Directory.GetDirectories(_program.Service.OutboxPath), d => File.ReadAllText(Path.Combine(d, "message.txt")) == "queued 1");
            Assert.DoesNotContain(Directory.GetDirectories(_program.Service.OutboxPath), d => File.ReadAllText(Path.Combine(d, "message.txt")) == "queued 0");
        }

        [Fact]
        public void AccountChecksNewCredentialsWithTheServiceBeforeSavingThem()
        {
            ConfigManager.SetValue("zendeNexUsername", "lee@example.com");
            ConfigManager.SetValue("zendeNexPassword", "leepass11");
            int enabledInside = -1;
            int boxes = ProgramFixture.AnsweringMessageBoxes(() =>
                ProgramFixture.WhileShown<AccountDlg>(() => ProgramFixture.ChooseFromMenu("Account"), dlg =>
                {
                    // MenuItems[1] is the Menu submenu; this counts how many of its items are
                    // enabled.
                    enabledInside = dlg.Menu.MenuItems[1].MenuItems.Cast<MenuItem>().Count(m => m.Enabled);
                    ProgramFixture.Set(dlg, "_bLoadBlock", false);
                    ProgramFixture.Call(dlg, "button_Save_Click", null, EventArgs.Empty);
                }));
            // The same credentials are taken without asking the service.
            Assert.Equal(0, boxes);
            // No dialog opens another: the dialog's own Menu keeps all four items disabled.
            Assert.Equal(0, enabledInside);

            boxes = ProgramFixture.AnsweringMessageBoxes(() =>
                ProgramFixture.WhileShown<AccountDlg>(() => ProgramFixture.ChooseFromMenu("Account"), dlg =>
                {
                    ((AppTextBox)ProgramFixture.Get(dlg, "textBox_ZendeNexUsername")).Text = "max@example.com";
                    ((AppTextBox)ProgramFixture.Get(dlg, "textBox_ZendeNexPassword")).Text = "maxpass11";
                    ProgramFixture.Set(dlg, "_bLoadBlock", false);
                    ProgramFixture.Call(dlg, "button_Save_Click", null, EventArgs.Empty);
                }));
            // New credentials are checked with the service, which shows one message box.
            Assert.Equal(1, boxes);
            Assert.Contains("value=\"max@example.com\"", File.ReadAllText(Path.Combine(ProgramFixture.Folder, "config.xml")));
            // The check created the account, so signing up again reports that it already exists.
            Assert.True(new SendManager().SignUpViaHTTP("max@example.com", "maxpass11", null));
            Assert.Equal(SendManager.SignUpDispositions.AccountAlreadyExists, SendManager.SignUpDisposition);
        }
    }
}

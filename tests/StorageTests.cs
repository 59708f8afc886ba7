using System;
using System.Collections;
using System.IO;
using Xunit;

namespace zendeNex.Tests
{
    [Collection("program")]
    public class StorageTests
    {
        [Fact]
        public void QueuedScanIsStoredEncryptedReadBackAndDeleted()
        {
            // The relative name places the queue under the program folder's "queue" folder.
            AppMessageQueue queue = new AppMessageQueue(".\\storage-test\\");
            ScanImage page = new ScanImage();
            page.ImagePath = "page.jpg";
            Scan scan = new Scan(new ArrayList(new[] { page }), new[] { "bob@example.com" }, "Hello");
            queue.SendMessage(new AppMessage("Scan 1", scan));

            string[] files = Directory.GetFiles(Path.Combine(ProgramFixture.Folder, "queue", "storage-test"));
            Assert.Single(files);
            // The stored file does not contain the recipient as plain text.
            Assert.DoesNotContain("bob@example.com", File.ReadAllText(files[0]));

            // A fresh queue object, so the message is read back from disk and not from memory.
            AppMessageQueue reread = new AppMessageQueue(".\\storage-test\\");
            AppMessage msg = (AppMessage)reread.GetMessages()[0];
            Assert.Equal("Scan 1", msg.MessageLabel);
            Assert.Equal("bob@example.com", msg.MessageBody.RecipientArray[0]);
            Assert.Equal("page.jpg", msg.MessageBody.ImageList[0].ImagePath);

            reread.DeleteMessage(msg.MessageID);
            Assert.Equal(0, reread.GetMessageCount());
            Assert.Empty(Directory.GetFiles(Path.Combine(ProgramFixture.Folder, "queue", "storage-test")));

            // A member that holds a derived type is written when that type is passed as an extra type.
            string xml = SerializeHelper.Serialize(new object[] { page }, new[] { typeof(ScanImage) });
            object[] back = (object[])SerializeHelper.Deserialize(xml, typeof(object[]), new[] { typeof(ScanImage) });
            Assert.Equal("page.jpg", ((ScanImage)back[0]).ImagePath);
        }

        [Fact]
        public void ConfigKeepsSavedValuesAndRecoversTheLoginFromADamagedFile()
        {
            string config = Path.Combine(ProgramFixture.Folder, "config.xml");
            string saved = File.ReadAllText(config);
            try
            {
                // Precondition: the saved file still holds the default for this tip.
                Assert.Contains("key=\"HidePrePhotoDlg\" value=\"false\"", saved);
                ConfigManager.SetValue("zendeNexUsername", "carol@example.com");
                ConfigManager.SetValue("zendeNexPassword", "carolpass1");
                ConfigManager.SetValue("HidePostPhotoDlg", "True");
                ConfigManager.SaveConfigValues();
                // Reloading from the file shows that the save wrote the value.
                ConfigManager.LoadConfigData();
                Assert.Equal("True", ConfigManager.GetValue("HidePostPhotoDlg"));

                // A broken file: the login survives, every other setting returns to its default.
                File.WriteAllText(config, File.ReadAllText(config).Replace("</configuration>", "<broken"));
                ConfigManager.LoadConfigData();
                Assert.Equal("carol@example.com", ConfigManager.GetValue("zendeNexUsername"));
                Assert.Equal("carolpass1", ConfigManager.GetValue("zendeNexPassword"));
                Assert.Equal("false", ConfigManager.GetValue("HidePostPhotoDlg"));
            }
            finally
            {
                // Puts the file back and reloads it, so memory matches the file for later tests.
                File.WriteAllText(config, saved);
                ConfigManager.LoadConfigData();
            }
        }
    }
}

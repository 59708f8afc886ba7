using System;
using System.Collections;
using System.IO;
using System.Linq;
using Xunit;

namespace zendeNex.Tests
{
    /// <summary>
    /// Shares the "program" collection, so it never runs alongside the updater tests.
    /// </summary>
    [Collection("program")]
    public class UploadTests
    {
        const string PhoneKey = @"\Software\Clapton\Sixteen";
        readonly ProgramFixture _program;

        public UploadTests(ProgramFixture program)
        {
            _program = program;
        }

        static void UseAccount(string username, string password)
        {
            ConfigManager.SetValue("zendeNexUsername", username);
            ConfigManager.SetValue("zendeNexPassword", password);
        }

        [Fact]
        public void SignUpCreatesANewAccountAndSignsInToAnExistingOne()
        {
            ProgramFixture.SignUp("dave@example.com", "davepass1");
            Assert.Equal(SendManager.SignUpDispositions.SignUpSucceeded, SendManager.SignUpDisposition);
            // SignUpDisposition is static and reflects only the last call. Signing up again with
            // the same credentials still returns true.
            Assert.True(new SendManager().SignUpViaHTTP("dave@example.com", "davepass1", null));
            Assert.Equal(SendManager.SignUpDispositions.AccountAlreadyExists, SendManager.SignUpDisposition);
        }

        [Fact]
        public void APhoneNumberInUseGetsANewGeneratedNumberAndSignUpIsTriedAgain()
        {
            SendManager sender = new SendManager();
            // The reset generates a random number, "99" plus 14 digits, and stores it under
            // PhoneKey as "BCol".
            SendManager.ResetPhoneNumber();
            string number = SendManager._DevicePhoneNumberCommStr;
            Assert.True(SendManager.PhoneNumIsRandom);
            Assert.Matches("^99[0-9]{14}$", number);
            Assert.Equal(number, ProgramFixture.RegistryValue(PhoneKey, "BCol"));
            Assert.True(sender.SignUpViaHTTP("erin@example.com", "erinpass1", null));

            // The number is held by erin's account now, so frank's sign-up is answered 503 once.
            Assert.True(sender.SignUpViaHTTP("frank@example.com", "frankpass1", null));
            Assert.Equal(SendManager.SignUpDispositions.SignUpSucceeded, SendManager.SignUpDisposition);
            // The retry after the 503 used a newly generated number.
            Assert.NotEqual(number, SendManager._DevicePhoneNumberCommStr);
        }

        [Fact]
        public void SendDeliversEveryPageWithItsRecipientsAndEmptiesTheQueue()
        {
            ProgramFixture.SignUp("gina@example.com", "ginapass1");
            UseAccount("gina@example.com", "ginapass1");
            ArrayList pages = new ArrayList();
            // Pages 4 and 5 are 1680 and 1780 pixels wide, so their files differ.
            for (int i = 4; i <= 5; i++)
                pages.Add(new ScanImage(ProgramFixture.MakeJpeg(Path.Combine(AppGlobal.ImagesFolder, "cysatia000000000000000" + i + ".jpg"), 1280 + i * 100, 1024), CaptureTypes.Whiteboard));
            // The bytes are read before sending, because a successful send deletes the image
            // files.
            byte[][] sent = pages.Cast<ScanImage>().Select(p => File.ReadAllBytes(p.ImagePath)).ToArray();

            new SendManager().SendViaUpload(pages, new[] { "hal@example.com", "gina@example.com" }, "Two pages", null);

            // SendViaUpload empties the list it is given.
            Assert.Empty(pages);
            // The delivery is found by its message text. Single throws on zero or several matches,
            // so this text must be unique among the tests.
            string delivery = Directory.GetDirectories(_program.Service.OutboxPath)
                .Single(d => File.ReadAllText(Path.Combine(d, "message.txt")) == "Two pages");
            // The recipients arrive in the order they were given.
            Assert.Equal(new[] { "hal@example.com", "gina@example.com" }, File.ReadAllLines(Path.Combine(delivery, "recipients.txt")));
            Assert.Equal(sent[0], File.ReadAllBytes(Path.Combine(delivery, "cysatia0000000000000004.jpg")));
            Assert.Equal(sent[1], File.ReadAllBytes(Path.Combine(delivery, "cysatia0000000000000005.jpg")));
            Assert.Equal(0, new AppMessageQueue(AppGlobal.UploadQueue).GetMessageCount());
            Assert.False(File.Exists(Path.Combine(AppGlobal.ImagesFolder, "cysatia0000000000000004.jpg")));
        }

        [Fact]
        public void ARefusedSignInOrAFailedTransferKeepsTheScanQueued()
        {
            ProgramFixture.SignUp("ivy@example.com", "ivypass11");
            UseAccount("ivy@example.com", "wrongpass1");
            AppMessageQueue queue = new AppMessageQueue(AppGlobal.UploadQueue);
            // A scan with no pages, queued directly, so that only the sign-in and the transfer
            // decide the outcome.
            queue.SendMessage(new AppMessage("refused", new Scan(new ArrayList(), new[] { "ivy@example.com" }, "")));
            try
            {
                string code;
                Assert.False(new SendManager().UploadScansInThread(out code, null));
                // A refused sign-in reports "520" and leaves the message queued.
                Assert.Equal("520", code);
                Assert.Equal(1, new AppMessageQueue(AppGlobal.UploadQueue).GetMessageCount());

                // A transfer that cannot connect fails on the worker: the sender shows its message.
                UseAccount("ivy@example.com", "ivypass11");
                string subscribers = ConfigManager.GetValue("appServerSubscribersURL");
                // The subscribers URL points to a loopback port, so the transfer cannot connect.
                ConfigManager.SetValue("appServerSubscribersURL", "http://127.0.0.1:1/mobile/subscriber");
                try
                {
                    // Exactly one message box is shown, and the queued scan survives the failure.
                    Assert.Equal(1, ProgramFixture.AnsweringMessageBoxes(() => new SendManager().SendViaUpload(new ArrayList(), new string[0], "", null)));
                }
                finally
                {
                    // The URL is restored in finally, so a failed assert cannot leave it for later
                    // tests.
                    ConfigManager.SetValue("appServerSubscribersURL", subscribers);
                }
                Assert.Equal(1, new AppMessageQueue(AppGlobal.UploadQueue).GetMessageCount());

                // With the right password and URL, the same queued scan uploads and the queue
                // empties.
                Assert.True(new SendManager().UploadScansInThread(out code, null));
                Assert.Equal(0, new AppMessageQueue(AppGlobal.UploadQueue).GetMessageCount());
            }
            finally
            {
                // Deletes every message still queued, whether or not it was added by this test.
                foreach (AppMessage msg in new AppMessageQueue(AppGlobal.UploadQueue).GetMessages())
                    queue.DeleteMessage(msg.MessageID);
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace zendeNex.Tests
{
    /// <summary>
    /// Tests in the "program" collection run one at a time, because they share the fixture, the
    /// registry and devices.xml.
    /// </summary>
    [Collection("program")]
    public class UpdaterTests
    {
        const string XmlKey = @"\Software\Cysatia\xml";
        static readonly string Devices = Path.Combine(ProgramFixture.Folder, "devices.xml");
        readonly ProgramFixture _program;

        public UpdaterTests(ProgramFixture program)
        {
            _program = program;
        }

        static void RunUpdater(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "pelvaRel.exe " + arguments);
            info.WorkingDirectory = ProgramFixture.Folder;
            info.UseShellExecute = false;
            // A hung updater fails the test after 60 seconds instead of blocking the run.
            using (Process p = Process.Start(info))
                Assert.True(p.WaitForExit(60000));
        }

        string LastConfigRequest()
        {
            string[] lines = File.ReadAllLines(_program.Service.ConfigLogPath);
            // The updater's request is the last line of the config log, so an empty log throws
            // IndexOutOfRangeException.
            return lines[lines.Length - 1];
        }

        [Fact]
        public void DownloadReplacesTheDeviceListAndSetsTheFlag()
        {
            string saved = File.ReadAllText(Devices);
            try
            {
                // The key is deleted first, so the "downloaded" value checked below can only come
                // from this run.
                if (RegistryManager.CheckForKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, XmlKey))
                    RegistryManager.DeleteKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, XmlKey);
                RunUpdater("-oemstr \"Stand-in Phone\" -appversion \"2.0.0.0\"");
                Assert.Equal("/Mobile/config/wm5devices.xml?oemstr=Stand-in%20Phone&appversion=2.0.0.0", LastConfigRequest());
                Assert.Contains("Stand-in Phone Without Camera", File.ReadAllText(Devices));
                Assert.Equal("True", ProgramFixture.RegistryValue(XmlKey, "downloaded"));
            }
            finally
            {
                // The device list is put back so the other tests read the same file.
                File.WriteAllText(Devices, saved);
            }
        }

        [Fact]
        public void StatSendsThePingAndChangesNoFile()
        {
            string before = File.ReadAllText(Devices);
            RunUpdater("-oemstr \"Other Phone\" -appversion 2.0.0.0 -stat");
            Assert.Equal("/Mobile/config/null.txt?oemstr=Other%20Phone&appversion=2.0.0.0", LastConfigRequest());
            Assert.Equal(before, File.ReadAllText(Devices));
        }

        [Fact]
        public void UrlEncodeKeepsLettersDigitsDashDotAndUnderscoreAndEncodesTheRest()
        {
            Assert.Equal("Stand-in_Phone.2", pelvaRel.Program.UrlEncode("Stand-in_Phone.2"));
            // Reserved characters get lowercase hex; for example, a space becomes %20 and "&"
            // becomes %26.
            Assert.Equal("a%20b%26c%3d%2fd", pelvaRel.Program.UrlEncode("a b&c=/d"));
            // Non-ASCII characters are encoded as their UTF-8 bytes: "é" as two escapes and "日" as
            // three.
            Assert.Equal("Caf%c3%a9%20%e6%97%a5", pelvaRel.Program.UrlEncode("Café 日"));
        }
    }
}

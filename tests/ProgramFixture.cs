using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace zendeNex.Tests
{
    /// <summary>
    /// One program folder (this test folder), its own registry and the upload service stand-in,
    /// shared by every test; the tests run one at a time.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public readonly UploadService.Service Service;
        public readonly string DataDir;
        public readonly int Port;

        public ProgramFixture()
        {
            // A new registry folder for each run, so keys from earlier runs never carry over.
            string registry = Path.Combine(Path.GetTempPath(), "zendenex-test-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ZENDENEX_REGISTRY", registry);
            // Cleared so values already in the environment do not reach the program.
            Environment.SetEnvironmentVariable("ZENDENEX_PHONE_NUMBER", null);
            Environment.SetEnvironmentVariable("ZENDENEX_OEM", null);
            // Files and folders from an earlier run are removed, so the first test starts from the
            // defaults.
            foreach (string stale in new[] { "config.xml", "history", "devices_updated.xml" })
                File.Delete(Path.Combine(Folder, stale));
            foreach (string dir in new[] { "queue", "images" })
                if (Directory.Exists(Path.Combine(Folder, dir)))
                    Directory.Delete(Path.Combine(Folder, dir), true);
            foreach (string log in Directory.GetFiles(Folder, "log_*.txt"))
                File.Delete(log);

            // Port 0 lets the system pick a free port. The listener is stopped so the service can
            // bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            DataDir = Path.Combine(Path.GetTempPath(), "zendenex-test-service-" + Guid.NewGuid().ToString("N"));
            Service = new UploadService.Service(Port, DataDir);
            Service.Start();
            // The configuration host's fixed name reaches the stand-in through the proxy setting.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port + "/");

            // Both server URLs point at the local service and are saved, so config.xml exists
            // before any test reads it.
            ConfigManager.SetValue("appServerURL", "http://127.0.0.1:" + Port + "/mobile/app");
            ConfigManager.SetValue("appServerSubscribersURL", "http://127.0.0.1:" + Port + "/mobile/subscriber");
            ConfigManager.SaveConfigValues();
            AppGlobal.SendingRefreshInterval = 20;
            Win32WindowManager.CacheMainWindow();
        }

        public void Dispose()
        {
            Service.Stop();
        }

        static int _Accounts;

        /// <summary>
        /// Signs up an account with a phone number of its own, as another phone would.
        /// </summary>
        public static void SignUp(string username, string password)
        {
            // The counter gives each account a phone number different from every earlier one.
            ConfigManager.SetValue("zendeNexPhoneNumber", "5550100" + (++_Accounts));
            try { Assert.True(new SendManager().SignUpViaHTTP(username, password, null)); }
            finally
            {
                // Cleared even when sign-up fails, so later sends do not use this number.
                ConfigManager.SetValue("zendeNexPhoneNumber", "");
                SendManager.ResetPhoneNumber();
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            // A Type means a static call, with null as the target.
            Type type = target as Type ?? target.GetType();
            // GetMethod throws AmbiguousMatchException when the name is overloaded.
            MethodInfo m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            return m.Invoke(target is Type ? null : target, args);
        }

        public static object Get(object target, string field)
        {
            // Finds private fields declared on the runtime type only, not private fields of its
            // base classes.
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Runs open, which shows a dialog modally, and drives the dialog once it is shown.
        /// </summary>
        public static void WhileShown<T>(Action open, Action<T> drive) where T : Form
        {
            // A Forms timer ticks on the UI thread, inside the modal loop that open() runs.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f is T && f.Visible)
                    {
                        // Stopped before drive, so the timer cannot enter drive again while drive
                        // runs.
                        timer.Stop();
                        drive((T)f);
                        return;
                    }
            };
            timer.Start();
            open();
            // Also stopped when the dialog never appeared.
            timer.Stop();
        }

        /// <summary>
        /// Chooses an item under Menu on a main screen (the tip before a photo), as a user would.
        /// </summary>
        public static void ChooseFromMenu(string item)
        {
            // The screen is built only for its menu. The click blocks while the chosen dialog
            // runs, and the screen is disposed after it.
            using (zendeNex.Forms.PrePhotoDlg screen = new zendeNex.Forms.PrePhotoDlg())
            {
                // Single throws when no item, or more than one, has this text.
                MenuItem choice = screen.Menu.MenuItems[1].MenuItems.Cast<MenuItem>().Single(m => m.Text == item);
                Assert.True(choice.Enabled, item + " is disabled");
                choice.PerformClick();
            }
        }

        /// <summary>
        /// Runs action, answering every message box it shows with OK; returns their number.
        /// </summary>
        public static int AnsweringMessageBoxes(Action action)
        {
            int answered = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.GetType().Name.Contains("MessageBox") && f.Visible)
                    {
                        answered++;
                        f.Close();
                        return;
                    }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); }
            return answered;
        }

        /// <summary>
        /// A photo as the phone's camera would save it (JPEG with a JFIF header).
        /// </summary>
        public static string MakeJpeg(string path, int width, int height)
        {
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.FillRectangle(Brushes.SteelBlue, 0, 0, width / 2, height / 2);
                bmp.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        public static string RegistryValue(string key, string name)
        {
            return RegistryManager.GetString(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, key, name);
        }

        public static void WaitFor(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Sleeps on the calling thread without pumping messages, so the condition must be met
            // by work running on other threads.
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException();
                System.Threading.Thread.Sleep(200);
            }
        }
    }

    /// <summary>
    /// xUnit creates one ProgramFixture for the collection and disposes it after its last test.
    /// </summary>
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}

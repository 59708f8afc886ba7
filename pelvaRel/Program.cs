using Microsoft.Win32;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace pelvaRel
{
    /// <summary>
    /// Static wrappers over the registry functions of coredll.dll. Keys are passed as raw uint
    /// handles, and a handle returned by CreateKey stays open until the caller passes it to
    /// CloseKey.
    /// </summary>
    public class RegistryManager
    {
        #region REG_ENUMS

        /// <summary>
        /// These values are the predefined root handles themselves and are cast straight to the
        /// hKey argument of the API calls.
        /// </summary>
        public enum RootKey : uint
        {
            HKEY_CLASSES_ROOT = (0x80000000),
            HKEY_CURRENT_USER = (0x80000001),
            HKEY_LOCAL_MACHINE = (0x80000002),
            HKEY_USERS = (0x80000003)
        }

        private const uint REG_OPTION_NON_VOLATILE = 0;
        private const uint REG_OPTION_VOLATILE = 0x00000001;

        private const uint REG_CREATED_NEW_KEY = 0x00000001;
        private const uint REG_OPENED_EXISTING_KEY = 0x00000002;

        private const int REG_NONE = 0;
        private const int REG_SZ = 1;
        private const int REG_EXPAND_SZ = 2;
        private const int REG_BINARY = 3;
        private const int REG_DWORD = 4;
        private const int REG_DWORD_LITTLE_ENDIAN = 4;
        private const int REG_DWORD_BIG_ENDIAN = 5;
        private const int REG_LINK = 6;
        private const int REG_MULTI_SZ = 7;
        private const int REG_RESOURCE_LIST = 8;
        private const int REG_FULL_RESOURCE_DESCRIPTOR = 9;
        private const int REG_RESOURCE_REQUIREMENTS_LIST = 10;
        private const int REG_QWORD = 11;
        private const int REG_QWORD_LITTLE_ENDIAN = 11;
        private const int REG_MUI_SZ = 21;

        #endregion

        #region REGISTRY_API

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegOpenKeyEx(
            uint hKey,
            string lpSubKey,
            int ulOptions,
            int samDesired,
            ref uint phkResult);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegCloseKey(
            uint hKey);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(
          uint hKey,
          string lpValueName,
          int lpReserved,
          out int lpType,
          byte[] lpData,
          ref int lpcbData);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegCreateKeyEx(
            uint hKey,
            string lpSubKey,
            uint lReserved,
            string lpClass,
            uint lOptions,
            uint lRegsam,
            uint lpSecAtt,
            out uint phKey,
            out uint pdwDisp);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegSetValueEx(
            uint hKey,
            string lpValueName,
            int lpReserved,
            int lpType,
            byte[] lpData,
            int lpcbData);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegDeleteKey(
            uint hKey,
            string lpSubKey);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegDeleteValue(
            uint hKey,
            string lpValueName);


        #endregion

        private RegistryManager() { }

        /// <summary>
        /// True only when RegOpenKeyEx returns 0. The finally block closes the key on every path,
        /// but only when the handle is nonzero.
        /// </summary>
        public static bool CheckForKey(RootKey rootKey, string keyName)
        {
            uint hkRegKey = 0;

            try
            {
                int retVal = RegOpenKeyEx((uint)rootKey, keyName, 0, 0, ref hkRegKey);
                if (retVal == 0)
                    return true;
                else
                    return false;
            }
            finally
            {
                if (hkRegKey != 0) RegCloseKey(hkRegKey);
            }
        }

        /// <summary>
        /// Opens the key, or creates it if it is missing. Any nonzero result throws, and then no
        /// handle is handed out. isNewKey is true only for REG_CREATED_NEW_KEY, so opening an
        /// existing key gives false.
        /// </summary>
        public static uint CreateKey(RootKey rootKey, string keyName, out bool isNewKey)
        {
            uint hkRegKey = 0;
            uint disposition = 0;

            // The class argument is the text "REG_SZ", not a type code. Options 0 is
            // REG_OPTION_NON_VOLATILE, so the key persists.
            int retVal = RegCreateKeyEx(
                (uint)rootKey,
                keyName,
                0,
                "REG_SZ",
                0,
                0,
                0,
                out hkRegKey,
                out disposition);

            if (retVal != 0)
                throw new ApplicationException("Failed to create or open reg key '" + keyName + "'");

            if (disposition == REG_CREATED_NEW_KEY)
                isNewKey = true;
            else
                isNewKey = false;

            return hkRegKey;
        }

        public static void CloseKey(uint hKey)
        {
            if (hKey != 0) RegCloseKey(hKey);
        }

        /// <summary>
        /// Any nonzero result from RegDeleteKey throws.
        /// </summary>
        public static void DeleteKey(RootKey rootKey, string keyName)
        {
            int retVal = RegDeleteKey((uint)rootKey, keyName);
            if (retVal != 0)
                throw new ApplicationException("Failed to delete key '" + keyName + "'");
        }

        public static void SetValue(uint hKey, string valueName, string newValue)
        {
            // Wide characters, as the registry API takes them, with the terminator.
            byte[] data = System.Text.Encoding.Unicode.GetBytes((newValue + '\0').ToCharArray());
            // The byte count includes the terminator. For "ab" it is 6 bytes: two UTF-16
            // characters plus two bytes of NUL.
            int retVal = RegSetValueEx(hKey, valueName, 0, REG_SZ, data, data.Length);
            if (retVal != 0)
                throw new ApplicationException("Failed to set value for '" + valueName + "'");
        }

        public static void SetValue(uint hKey, string valueName, int newValue)
        {
            // Four bytes in machine order, written as REG_DWORD.
            byte[] data = BitConverter.GetBytes(newValue);
            int retVal = RegSetValueEx(hKey, valueName, 0, REG_DWORD, data, data.Length);
            if (retVal != 0)
                throw new ApplicationException("Failed to set value for '" + valueName + "'");
        }

        /// <summary>
        /// A missing key, a missing value or zero bytes all give "", never null. Trailing NULs are
        /// trimmed, so the terminator written by SetValue does not appear. The stored type is not
        /// checked.
        /// </summary>
        public static string GetString(RootKey rootKey, string keyName, string valueName)
        {
            string retVal = "";
            byte[] valBytes = GetValue(rootKey, keyName, valueName);
            if (valBytes != null)
                retVal = System.Text.Encoding.Unicode.GetString(valBytes, 0, valBytes.Length).TrimEnd('\0');

            return retVal;
        }

        /// <summary>
        /// A missing key or value gives 0, which looks the same as a stored 0. Fewer than four
        /// bytes makes BitConverter.ToInt32 throw.
        /// </summary>
        public static int GetInt(RootKey rootKey, string keyName, string valueName)
        {
            int retVal = 0;
            byte[] valBytes = GetValue(rootKey, keyName, valueName);
            if (valBytes != null)
                retVal = BitConverter.ToInt32(valBytes, 0);

            return retVal;
        }

        /// <summary>
        /// Uses two calls: the first, with a null buffer, only reports the size, and the second
        /// fills a buffer of that size. Returns null when the key does not open or the reported
        /// size is 0.
        /// </summary>
        private static byte[] GetValue(RootKey rootKey, string keyName, string valueName)
        {
            byte[] retVal = null;

            uint hkRegKey = 0;
            try
            {
                int retCode = RegOpenKeyEx((uint)rootKey, keyName, 0, 0, ref hkRegKey);
                if (retCode == 0)
                {
                    int lpType;
                    int lpcbDataCount = 0;

                    //Get the count of bytes in the data
                    RegQueryValueEx(hkRegKey, valueName, 0, out lpType, null, ref lpcbDataCount);
                    if (lpcbDataCount != 0)
                    {
                        retVal = new byte[lpcbDataCount];
                        RegQueryValueEx(hkRegKey, valueName, 0, out lpType, retVal, ref lpcbDataCount);
                    }
                }
            }
            finally
            {
                if (hkRegKey != 0) RegCloseKey(hkRegKey);
            }

            return retVal;
        }

    }

    /// <summary>
    /// A single-instance updater. It downloads the device list, replaces devices.xml and sets a
    /// registry flag. With -stat it only sends a ping.
    /// </summary>
    class Program
    {
        //Application start path
        static string AppBasePath = System.IO.Path.GetDirectoryName(
            new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
        //Path to updated XML file
        static string XMLFilePath = AppBasePath + @"\devices.xml";


        [DllImport("scanRDLL.dll", EntryPoint = "fnCreateMutex", SetLastError = true)]
        static extern IntPtr fnCreateMutex(string mutexName, out bool alreadyExists);

        [DllImport("scanRDLL.dll", EntryPoint = "fnReleaseMutex", SetLastError = true)]
        static extern bool fnReleaseMutex(IntPtr hMutex);

        static void Main(string[] args)
        {

            try
            {
                bool alreadyExists = false;
                // A second instance sees alreadyExists and returns at once. The name must be
                // identical in every instance.
                IntPtr hMutex = fnCreateMutex("pelvaRel App Running", out alreadyExists);

                if (alreadyExists == true)
                {
                    //The XML updater is already running, so exit
                    return;
                }

                try
                {
                    bool statPing = false;
                    NameValueCollection urlArgs = new NameValueCollection();

                    string arg;
                    // Names are lower-cased, but values keep their case and are URL-encoded. Every
                    // "-name" takes the next argument as its value, even one starting with "-". So
                    // "-a -stat" gives a=-stat and no ping mode. A trailing "-name" gets "", and
                    // arguments without "-" are skipped.
                    for (int i = 0; i < args.Length; i++)
                    {
                        arg = args[i].ToLower();
                        if (arg == "-stat")
                            statPing = true;
                        else if (arg.StartsWith("-"))
                            urlArgs.Add(arg.Substring(1), i + 1 < args.Length ? Program.UrlEncode(args[++i]) : "");
                    }

                    string urlArgsStr = "";
                    // NameValueCollection joins repeated names with commas: "-x 1 -x 2" sends
                    // x=1,2.
                    foreach (string key in urlArgs.Keys)
                    {
                        if (urlArgsStr.Length > 0)
                            urlArgsStr += "&";
                        urlArgsStr += key + "=" + urlArgs[key];
                    }

                    // Ping mode returns before the download, so the registry flag is left
                    // untouched.
                    if (statPing)
                    {
                        //Performing stat pings only, so execution ends here
                        DoStatisticsPing(urlArgsStr);
                        return;
                    }

                    //Download the XML file
                    int nDownloadErrors = 0;
                    bool retryDownload = false;
                    string downloadedXMLFilePath;
                    // Each failure waits 20 seconds and tries again. The 11th consecutive failure
                    // rethrows to the outer catch, which logs it. That is at most 11 attempts and
                    // 200 seconds of waiting.
                    do
                    {
                        try
                        {
                            retryDownload = false;
                            downloadedXMLFilePath = DownloadXMLFromServer(urlArgsStr);
                            // File.Move throws when the target exists, so the old file goes first.
                            // File.Delete does not throw for a missing file. A failed move repeats
                            // the whole download.
                            System.IO.File.Delete(XMLFilePath);
                            System.IO.File.Move(downloadedXMLFilePath, XMLFilePath);
                        }
                        catch
                        {
                            nDownloadErrors += 1;
                            //Keep track of the number of consecutive failures
                            if (nDownloadErrors > 10)
                                throw;

                            //Wait 20 seconds and then try again
                            System.Threading.Thread.Sleep(20000);
                            retryDownload = true;
                        }
                    }
                    while (retryDownload == true);

                    //Update the registry - to halt the automatic downloader

                    SetDownloadedStatusInRegistry(true);

                }
                finally
                {
                    // Reached on every path after the instance check, including the rethrown
                    // download failure.
                    if (hMutex != IntPtr.Zero)
                        fnReleaseMutex(hMutex);
                }
            }
            catch (Exception e)
            {
                // Every failure ends in the log, so Main itself never throws.
                Program.LogException(e, null);
            }
        }

        /// <summary>
        /// Percent-encodes the UTF-8 bytes with lowercase hex. Letters, digits, '-', '.' and '_'
        /// pass through unchanged. For example, "a b/é" becomes "a%20b%2f%c3%a9".
        /// </summary>
        public static string UrlEncode(string strSrc)
        {
            char[] hexit_table = "0123456789abcdef".ToCharArray();

            System.Text.UTF8Encoding utf8Encoding = new System.Text.UTF8Encoding();
            byte[] dstUtf8 = utf8Encoding.GetBytes(strSrc);
            System.IO.MemoryStream m = new System.IO.MemoryStream();

            int total_bytes = dstUtf8.Length;
            for (int byte_loop = 0; byte_loop < total_bytes; byte_loop++)
            {
                // A byte cast to char stays within 0–255, so both nibbles index the 16-entry
                // table.
                char c = (char)dstUtf8[byte_loop];
                if ((c == ' ' || (c < '0' && c != '-' && c != '.' || c < 'A' && c > '9' || c > 'Z' && c < 'a' &&
                            c != '_' || c > 'z')))
                {
                    m.WriteByte((byte)'%');
                    int i = (c >> 4);
                    m.WriteByte((byte)hexit_table[i]);
                    i = (c & 0xf);
                    m.WriteByte((byte)hexit_table[i]);
                }
                else
                    m.WriteByte((byte)c);
            }

            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();

            // Every byte written is ASCII, so this decoding loses nothing.
            return asciiEncoding.GetString(m.ToArray(), 0, m.ToArray().Length);          
        }

        /// <summary>
        /// GetResponse throws a WebException for error statuses. This check turns any other status
        /// that is not 200 into an ApplicationException. The response body is ignored.
        /// </summary>
        static void DoStatisticsPing(string urlArgsStr)
        {
            HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(
                "http://www.config-host.example/Mobile/config/null.txt?" + urlArgsStr);
            HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();
            try
            {
                if (httpResp.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new ApplicationException(
                        "HTTP ping to http://www.config-host.example/Mobile/config/null.txt failed [" +
                        httpResp.StatusCode.ToString() + " - " + httpResp.StatusDescription + "]");
            }
            finally
            {
                httpResp.Close();
            }
        }

        /// <summary>
        /// Saves to devices_updated.xml, and FileMode.Create overwrites a leftover from an earlier
        /// failed attempt. The caller moves the file into place, so a download that throws part way
        /// never reaches devices.xml.
        /// </summary>
        static string DownloadXMLFromServer(string urlArgsStr)
        {
            string savePath = AppBasePath + "\\devices_updated.xml";
            HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(
                "http://www.config-host.example/Mobile/config/wm5devices.xml?" + urlArgsStr);
            HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();
            try
            {
                //Stream the data to disk
                using (FileStream fs = System.IO.File.Open(savePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (System.IO.Stream xmlStream = httpResp.GetResponseStream())
                    {
                        int value = 0;
                        // ReadByte returns -1 only at the end of the stream, and copies one byte
                        // at a time.
                        while ((value = xmlStream.ReadByte()) > -1)
                            fs.WriteByte((byte)value);

                        fs.Close();
                        xmlStream.Close();
                    }
                }
            }
            finally
            {
                httpResp.Close();
            }

            return savePath;
        }

        /// <summary>
        /// Stores the flag as the REG_SZ text "True" or "False", not as a DWORD. The key under HKLM
        /// is created if it is missing, and the finally block closes it even when the write throws.
        /// </summary>
        static void SetDownloadedStatusInRegistry(bool bDownloaded)
        {
            string regPath = "\\Software\\Cysatia\\xml";
            string regKeyValue_downloaded = "downloaded";

            //Create the registry key (if it does not already exist)
            bool newKey = false;
            uint hKey = RegistryManager.CreateKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, regPath, out newKey);
            try
            {
                //Write it's value
                RegistryManager.SetValue(
                    hKey,
                    regKeyValue_downloaded,
                    bDownloaded.ToString());
            }
            finally
            {
                //Close the key
                RegistryManager.CloseKey(hKey);
            }
        }

        /// <summary>
        /// Writes one entry: a timestamp, the optional message, then the type and message of each
        /// exception down the InnerException chain. Stack traces are not written. Any failure here
        /// is swallowed, so logging cannot throw out of Main's catch.
        /// </summary>
        public static void LogException(Exception exc, string msg)
        {
            string msgStr = "\r\n## " + DateTime.Now.ToString("yyyy/MM/dd - HH:mm:ss");
            if (msg != null && msg.Length > 0)
                msgStr += "\r\n" + msg;
            Exception innerExc = exc;
            while (innerExc != null)
            {
                msgStr += "\r\n" + innerExc.GetType().ToString() + "\r\n";
                msgStr += innerExc.Message + "\r\n";
                innerExc = innerExc.InnerException;
            }

            try
            {
                string tmpLogPath = AppBasePath + @"\log_exc.txt";
                // log_exc.txt is only a working name, and the entry is then moved to a file named
                // log_ plus yyyyMMddHHmmssff. Two calls within the same hundredth of a second make
                // the Move fail silently, and the next call appends to the leftover log_exc.txt.
                using (StreamWriter sw = File.AppendText(tmpLogPath))
                {
                    sw.WriteLine(msgStr);
                    sw.Flush();
                    sw.Close();
                }

                //Rename the file with a unique name
                File.Move(tmpLogPath,
                    AppBasePath + @"\log_" + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".txt"
                    );
            }
            catch
            {
            }
        }


    }
}

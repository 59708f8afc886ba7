/*
 * Holds process-wide static state and helpers. Before any member is used, the static constructor
 * builds the validation regexes, creates the images folder beside the assembly, and fills the app
 * token with the assembly version. Server URLs come from ConfigManager and fall back to build-time
 * defaults when the setting is empty. Logging has two paths, each behind its own lock.
 * LogException writes the whole exception chain to a file, renames that file, and can show it in a
 * dialog. LogDebug appends to a two-file rotating log and is compiled only into DEBUG builds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

using zendeNex.Properties;

using System.Diagnostics;

namespace zendeNex
{
	/// <summary>
	/// Summary description for AppGlobal.
	/// </summary>
	internal class AppGlobal
	{
		#region Private members
		/// <summary>
		/// GetManifestResourceStream returns null when the resource is absent, and the Bitmap
		/// constructor then throws. That makes the type initializer fail, so no AppGlobal member
		/// can be used.
		/// </summary>
		static private System.Drawing.Image _LogoImage = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("zendeNex.Logo.gif"));

		/// <summary>
		/// Stays Invalid only until the static constructor replaces it with a populated token.
		/// </summary>
		static private appTokenType _AppToken = appTokenType.Invalid;
		#endregion
		#region Data members

		static private string _VersionString;
		static private string _OEMString;

		static public int UploadChunkSizeInBytes	= 4096;

		static public bool ExitApp					= false;

		static public string NewLine;

		static public string UploadQueue		= zendeNex.Properties.BuildConfig.UploadQueue;

		static public string CryptoKey		    = zendeNex.Properties.BuildConfig.CryptoKey;

		// Used to parse clipboard contents to add emails to distribution list
		static public char[] EmailParseTokens = new char[] { '\r', '\n', ' ', '\t', ',' , ';'};

		static public Regex EmailPattern;
		static public Regex FileNamePattern;
		static public Regex PhonePattern;
		static public Regex PasswordPattern;

		static public string AppBasePath;
		static public string ImagesFolder;

		private static int _MainMenuHeight;

		static public string[] SendingSequence	= new string[] {"20-10-35", "35-15-50", "50-25-65", "65-35-80", "80-45-90"};
		static public int SendingRefreshInterval= 5000;
		#endregion


		#region Public accessors
		static public string OEMString
		{
			get
			{
				// The OEM string is cached on first read. A null result is not cached, so the next
				// read queries the system again.
				if(_OEMString == null)
				{
					_OEMString = Win32Manager.GetSystemParameter(Win32Manager.SystemParameters.SPI_GETOEMINFO);
				}
				return _OEMString;
			}
		}

		static public PictureBox Logo
		{
			get
			{
				AppGlobal.LogDebug("AppGlobal: Logo");
				PictureBox pb = new PictureBox();

				// Each call builds a new PictureBox that holds its own copy of the shared logo.
				// Disposing that box's image leaves _LogoImage intact, and the caller owns the
				// returned control.
				pb.Image = new Bitmap(_LogoImage);
				pb.Location = new System.Drawing.Point(1, 5);
				pb.Size = new System.Drawing.Size(238, 34);
				pb.SizeMode = PictureBoxSizeMode.CenterImage;

				return pb;
			}
		}

		static public appTokenType AppToken
		{
			get{return _AppToken;}
		}

		static public string ApplicationServerSubscribersURL
		{
			get
			{
				// Configured URL overrides the built-in default
				if(!IsNullOrEmpty(ConfigManager.GetValue("appServerSubscribersURL")))
					return ConfigManager.GetValue("appServerSubscribersURL");
				else
					return zendeNex.Properties.BuildConfig.AppServerSubscribersURL;
			}
		}

		static public string ApplicationServerURL
		{
			get
			{
				// Configured URL overrides the built-in default
				if(!IsNullOrEmpty(ConfigManager.GetValue("appServerURL")))
					return ConfigManager.GetValue("appServerURL");
				else
					return zendeNex.Properties.BuildConfig.AppServerURL;
			}
		}

		static public bool IsTrial
		{
			// Boolean.Parse accepts only "True" or "False", ignoring case, so any other decrypted
			// text throws FormatException.
			get{return System.Boolean.Parse(CryptoManager.DecryptString(zendeNex.Properties.BuildConfig.itInd));}
		}

		#endregion

		private AppGlobal()
		{
		}

		/// <summary>
		/// Every static field initializer above runs before this body, so _LogoImage, UploadQueue
		/// and CryptoKey are already set when it starts.
		/// </summary>
		static AppGlobal()
		{
			NewLine = "\r\n";
			EmailPattern = new Regex(@"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$");
			// Only ASCII letters and digits, at least eight of them. "abcd1234" matches; "abc123"
			// and "abcd-1234" do not.
			PasswordPattern = new Regex(@"^[A-Za-z0-9]{8,}$");
			// The photos and thumbnails that zendeNexForm names: cysatia<yyyyMMddHHmmssff>.jpg and _T.bmp.
			FileNamePattern = new Regex(@"cysatia\d{16}(\.jpg|_T\.bmp)$", RegexOptions.IgnoreCase);

			AppBasePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			ImagesFolder = Path.Combine(AppBasePath, "images");
			// CreateDirectory does nothing if the folder already exists. If it cannot be created,
			// the type initializer fails.
			Directory.CreateDirectory(ImagesFolder);

			_VersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			_AppToken = new appTokenType();
			_AppToken.key = zendeNex.Properties.BuildConfig.appTokenKey;
			_AppToken.version = new version();
			_AppToken.version.number = _VersionString;
			_AppToken.version.target = zendeNex.Properties.BuildConfig.target;

			WhiteboardLocation = new Point(10, 42);
			WhiteboardSize = new Size(150, 120);
			DocLocation = new Point(40, 42);
			DocSize = new Size(90, 120);
		}


		#region Static helper methods


		static public object ParseEnum(Type enumType, string enumString, bool ignoreCase)
		{
			if (!enumType.IsEnum)
				throw new ApplicationException("ParseEnum() can only be used with enumerations");

			// Returns the boxed value of the first field whose name matches, with case handling
			// set by ignoreCase. A name that matches no field throws ApplicationException.
			foreach (FieldInfo field in enumType.GetFields())
				if (String.Compare(field.Name, enumString, ignoreCase) == 0)
					return field.GetValue(null);

			throw new ApplicationException("ParseEnum() failed to find value '" + enumString + "' in enum '" + enumType.ToString() + "'");
		}

		static public bool IsNullOrEmpty(string theString)
		{
			if(theString == null || theString.Length < 1)
				return true;
			else
				return false;
		}

		static public void ShowMessageFromCode(string theCode)
		{
			// Each known code shows its own message, brings the main window back to the front and
			// logs. Any other string, null included, takes the unknown-code branch.
			if(theCode == "521")
			{
				MessageBox.Show(UIErrorMessages.ResultCode521);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogDebug("ShowMessageFromCode(): ResultCode521 - account unverified");
			}
			else if(theCode == "520")
			{
				MessageBox.Show(UIErrorMessages.ResultCode520);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogDebug("ShowMessageFromCode(): ResultCode520 - bad username or password");
			}
			else if(theCode == "532")
			{
				MessageBox.Show(UIErrorMessages.ResultCode532);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogDebug("ShowMessageFromCode(): ResultCode532 - resolution too low");
			}
			else if(theCode == "701")
			{
				MessageBox.Show(UIErrorMessages.ResultCode701);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogDebug("ShowMessageFromCode(): ResultCode701 - patch required");
			}
			else
			{
				MessageBox.Show(UIErrorMessages.ResultCodeUnknown);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogDebug("ShowMessageFromCode(): ResultCodeUnknown");
			}
		}

		static public string GetVersionString()
		{
			return _VersionString;
		}

		static public void CleanScanResources(Scan theScan)
		{
			// Each delete has its own try, so a failure on one file does not stop the remaining
			// deletions.
			foreach(ScanImage img in theScan.ImageList)
			{
				AppGlobal.LogDebug("CleanScanResources(): Deleting '" + img.ImagePath + "' and '" + img.ThumbPath + "'");
				try
				{
					File.Delete(img.ImagePath);
				}
				catch(Exception){}

				try
				{
					File.Delete(img.ThumbPath);
				}
				catch(Exception){}
			}
		}

		// Synchronize file logging
		static private object _LogExceptionLock = new object();
		static public void LogException(Exception exc, string msg)
		{
			LogException(exc, msg, true);
		}
		static public void LogException(Exception exc, string msg, bool showDialog)
		{
			lock(_LogExceptionLock)
			{
				// Each record starts with a blank line and a "## date - time" header, followed by
				// the optional message.
				string log = "\r\n## " + DateTime.Now.ToString("yyyy/MM/dd - HH:mm:ss");

				if(!IsNullOrEmpty(msg))
					log += ("\r\n" + msg);

				// The chain is walked from the outermost exception inward, writing each type name
				// and message.
				Exception currentExc = exc;
				// Barf InnerExceptions into single string
				while(currentExc != null)
				{
					log += ("\r\n" + currentExc.GetType().ToString() + "\r\n");
					log += (currentExc.Message + "\r\n");
					currentExc = currentExc.InnerException;
				}

				// try to log this to the file
				// if it fails, then don't bother
				try
				{
					String afname = AppGlobal.AppBasePath + @"\log_exc.txt";
					using (StreamWriter w = File.AppendText(afname))
					{
						w.WriteLine(log);
						w.Flush();
						w.Close();
					}

					// Each call renames log_exc.txt to a name carrying a timestamp to the
					// hundredth of a second. If that name already exists, the move throws and the
					// error is swallowed, so log_exc.txt keeps its text and the next call appends
					// to it.
					File.Move(afname, AppGlobal.AppBasePath + @"\log_" + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".txt");
				}
				catch{}

				AppGlobal.LogDebug(log);

				// The dialog is shown while the lock is still held, so other threads calling
				// LogException wait until it is dismissed.
				if(showDialog)
				{
					// Presentation
					System.Windows.Forms.MessageBox.Show(log, UIErrorMessages.General_Title);
					Win32WindowManager.ActivateMainWindow();
				}
			}
		}

		/// <summary>
		/// The check below compares against half of this value, so log.txt rotates once it grows
		/// past 512000 bytes.
		/// </summary>
		static private int _MaxLogFileSizeInBytes = 1000*1024;
		static private string _LogFile1 = "log.txt";
		static private string _LogFile2 = "log_2.txt";
		static private object _LogDebugLock = new object();


		/// <summary>
		/// In non-DEBUG builds the compiler removes every call to this method, including the
		/// evaluation of its argument.
		/// </summary>
		[Conditional("DEBUG")]
		static public void LogDebug(string msg)
		{
			lock(_LogDebugLock)
			{
			string log = "[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "] " + msg;

			// try to log this to the file
			// if it fails, then don't bother
			try
			{
				// The log file names are relative, so they resolve against the current directory
				// rather than AppBasePath.
				using (StreamWriter w = File.AppendText(_LogFile1))
				{
					w.WriteLine(log);
					w.Flush();
					w.Close();
				}
					FileInfo fi = new FileInfo(_LogFile1);
					// The size is checked after each append. The old second file is deleted before
					// the move, so at most two debug log files exist.
					if(fi.Length > (_MaxLogFileSizeInBytes)/2)
				{
					File.Delete(_LogFile2);
					File.Move(_LogFile1, _LogFile2);
				}
			}
			catch{}

			System.Diagnostics.Debug.WriteLine(log);
			}
		}

		#region Image size and sequence

		/// <summary>
		/// Set by the static constructor, but these are public and mutable, so any caller can
		/// change them.
		/// </summary>
		static public System.Drawing.Point WhiteboardLocation;
		static public System.Drawing.Size WhiteboardSize;

		static public System.Drawing.Point DocLocation;
		static public System.Drawing.Size DocSize;

		#endregion
		#endregion
	}
}

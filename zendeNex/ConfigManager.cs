using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

namespace zendeNex
{
	/// <summary>
	/// Helper class for managing the application configuration data.
	/// </summary>
	public class ConfigManager
	{
		////------------------------------------------------------------------
		////	Private fields.
		////------------------------------------------------------------------
		private static NameValueCollection _ConfigData;
		private static object _ConfigDataLock;
		private static TimeSpan _thirtyDayTimeSpan;

		private static int _ConfigLoadRetryLimit;

		////------------------------------------------------------------------
		////	Private constructor.
		////------------------------------------------------------------------
		private ConfigManager()
		{
		}

		/// <summary>
		/// The first use of ConfigManager loads config.xml.
		/// </summary>
		static ConfigManager()
		{
			_ConfigData = new NameValueCollection();
			_ConfigDataLock = new object();
			_thirtyDayTimeSpan = TimeSpan.FromDays(30);
			_ConfigLoadRetryLimit = 2;
			LoadConfigData();
		}

		////------------------------------------------------------------------
		////	Public methods.
		////------------------------------------------------------------------
		/// <summary>
		/// Returns the named config data value.
		/// </summary>
		/// <param name="theName">Config data name.</param>
		/// <returns></returns>
		public static string GetValue(string theName)
		{
			// NameValueCollection returns null for a name that was never set.
			Monitor.Enter(_ConfigDataLock);

			try {
				return _ConfigData[theName];
			}
			finally {
				Monitor.Exit(_ConfigDataLock);
			}
		}

		/// <summary>
		/// Sets a config data value.
		/// </summary>
		/// <param name="theName"></param>
		/// <param name="theValue"></param>
		public static void SetValue(string theName, string theValue)
		{
			Monitor.Enter(_ConfigDataLock);

			try {
				// Changes memory only; SaveConfigValues writes the value to config.xml.
				_ConfigData[theName] = theValue;
			}
			finally {
				Monitor.Exit(_ConfigDataLock);
			}
		}

		/// <summary>
		/// Returns a value indicating whether the client has specific configuration
		/// data (non-null, non-empty).
		/// </summary>
		/// <param name="theName">The configuration data in question.</param>
		/// <returns></returns>
		public static bool HasValue(string theName)
		{
			Monitor.Enter(_ConfigDataLock);

			try {
				string theVal = _ConfigData[theName];

				if(AppGlobal.IsNullOrEmpty(theVal))
					return false;

				return true;
			}
			finally {
				Monitor.Exit(_ConfigDataLock);
			}
		}

		/// <summary>
		/// Loads the application configuration data from config.xml.
		/// </summary>
		public static void LoadConfigData()
		{
			AppGlobal.LogDebug("LoadConfigData()");
			try {
				// The lock is released by the inner finally before the catch runs, so recovery and
				// the retry acquire it afresh.
				Monitor.Enter(_ConfigDataLock);

				try {
					// Reset the structure.
					_ConfigData.Clear();
					// This writes a default config.xml when none exists, so the Load below
					// normally finds a file.
					EnsureConfigDefaults();

					// Start parsing the file.
					XmlDocument configXml = new XmlDocument();
					configXml.XmlResolver = null;
					configXml.Load(AppGlobal.AppBasePath + "\\config.xml");

					// Navigate to the data of interest.
					XmlNode docElem = configXml.DocumentElement;
					// Expects configuration/appSettings/add. Only the root's first child is read,
					// so any node placed before appSettings would be read instead.
					docElem = docElem.FirstChild;
					XmlNodeList keyValues = docElem.ChildNodes;

					// Load the configuration.
					foreach(XmlNode keyVal in keyValues)
					{
						// Attributes are taken by position, first as key and second as value, and
						// their names are not checked. An element with fewer than two attributes
						// throws and takes the recovery path.
						XmlNode n = keyVal.Attributes.Item(0);
						XmlNode v = keyVal.Attributes.Item(1);
						_ConfigData[n.Value] = v.Value;
					}
				}
				finally {
					Monitor.Exit(_ConfigDataLock);
				}
			}
			catch(Exception e) {
				AppGlobal.LogException(e, "Error parsing configuration XML", false);
				// Post-decrement, so the value before decrementing is tested. Example: starting at
				// 2, failures see 2, 1 and 0 and retry, and the fourth sees -1 and stops. The
				// counter is never reset, so it is shared by all calls.
				if(_ConfigLoadRetryLimit-- < 0)
					return;

				// Recover what we can and try anew.
				string un, pw;
				// The login details must be read before the file is deleted. The rebuilt file
				// keeps them, and every other setting reverts to its default.
				if(ConfigManager.RecoverLoginInfo(out un, out pw))
				{
					File.Delete(AppGlobal.AppBasePath + "\\config.xml");
					ConfigManager.EnsureConfigDefaults(un, pw);
				}
				else
					File.Delete(AppGlobal.AppBasePath + "\\config.xml");

				// In this retry, EnsureConfigDefaults recreates a default file if the recovery
				// branch did not write one.
				ConfigManager.LoadConfigData();
			}
		}

		public static void SaveConfigValues()
		{
			AppGlobal.LogDebug("SaveConfigValues()");
			Monitor.Enter(_ConfigDataLock);

			try {
				// Start parsing the file.
				XmlDocument configXml = new XmlDocument();
				configXml.XmlResolver = null;
				configXml.Load(AppGlobal.AppBasePath + "\\config.xml");
				XmlNode docElem = configXml.DocumentElement;
				XmlNode aNode = docElem.FirstChild;
				XmlNodeList children = aNode.ChildNodes;
				ArrayList tagList = new ArrayList(children.Count);

				// Navigate.
				foreach(XmlNode keyVal in children)
				{
					XmlNode nameNode = keyVal.Attributes.Item(0);
					XmlNode valNode = keyVal.Attributes.Item(1);
					// Every existing element is overwritten from memory. tagList records which
					// keys are already on disk.
					valNode.Value = _ConfigData[nameNode.Value];
					tagList.Add(nameNode.Value);
				}

				// Some values might have never been saved.  Check for that condition and
				// take care of it here.
				if(children.Count < _ConfigData.Count)
				{
					AppGlobal.LogDebug("SaveConfigValues(): In-memory values found. Updating disk.");
					foreach(string n in _ConfigData.AllKeys)
					{
						if(! tagList.Contains(n))
						{
							AppGlobal.LogDebug("SaveConfigValues(): Adding in-memory value '" + n +
								"' to disk.");
							// Written as add with key first and value second, matching the
							// positional reading in LoadConfigData.
							XmlNode keyVal = configXml.CreateNode(XmlNodeType.Element, 
								"add", null);
							XmlAttribute n1 = configXml.CreateAttribute("key");
							XmlAttribute v1 = configXml.CreateAttribute("value");
							n1.Value = n;
							v1.Value = _ConfigData[n];
							keyVal.Attributes.Append(n1);
							keyVal.Attributes.Append(v1);
							aNode.AppendChild(keyVal);
						}
					}
				}

				// save and release
				configXml.Save(AppGlobal.AppBasePath + "\\config.xml");
			}
			finally {
				Monitor.Exit(_ConfigDataLock);
			}
		}

		////------------------------------------------------------------------
		////	Private methods.
		////------------------------------------------------------------------
		private static void EnsureConfigDefaults()
		{
			ConfigManager.EnsureConfigDefaults(null, null);
		}

		private static void EnsureConfigDefaults(string username, string password)
		{
			AppGlobal.LogDebug("EnsureConfigDefaults()");
			// First and foremost ensure that the config file exists to which we'll
			// serialize.
			if(! File.Exists(AppGlobal.AppBasePath + "\\config.xml"))
			{
				// Construct the XML doc.
				StringBuilder xmlDocText = new StringBuilder();
				xmlDocText.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration><appSettings>");
				xmlDocText.Append("<add key=\"HidePrePhotoDlg\" value=\"false\"/>");
				xmlDocText.Append("<add key=\"HidePostPhotoDlg\" value=\"false\"/>");
				xmlDocText.Append("<add key=\"CameraOk\" value=\"true\"/>");
				xmlDocText.Append("<add key=\"zendeNexUsername\" value=\"");
				if(username != null)
					xmlDocText.Append(username);
				xmlDocText.Append("\"/>");
				xmlDocText.Append("<add key=\"zendeNexPassword\" value=\"");
				if(password != null)
					xmlDocText.Append(password);
				xmlDocText.Append("\"/>");
				xmlDocText.Append("</appSettings></configuration>");

				XmlDocument tempFile = new XmlDocument();
				tempFile.LoadXml(xmlDocText.ToString());
				tempFile.Save(AppGlobal.AppBasePath + "\\config.xml");
			}
		}

		private static bool RecoverLoginInfo(out string theUsername, out string thePassword)
		{
			AppGlobal.LogDebug("RecoverLoginInfo()");
			// Both outputs stay null on any failure path.
			theUsername = null;
			thePassword = null;

			try {
				string basePath = AppGlobal.AppBasePath;
				string xmlText;

				// Load the existing config file.
				Monitor.Enter(_ConfigDataLock);

				try {
					FileInfo fi = new FileInfo(AppGlobal.AppBasePath + "\\config.xml");
					using(StreamReader stream = fi.OpenText())
						xmlText = stream.ReadToEnd();
				}
				finally {
					Monitor.Exit(_ConfigDataLock);
				}

				// Parse what we can.
				string sToken = "zendeNexUsername\" value=\"";
				string eToken = "\" />";
				int startIdx = xmlText.IndexOf(sToken);
				int endIdx = xmlText.IndexOf(eToken, startIdx);
				theUsername = xmlText.Substring(startIdx + sToken.Length, endIdx - (startIdx + sToken.Length));

				// Returns false before reading the password, while theUsername still holds the
				// parsed text.
				if(AppGlobal.IsNullOrEmpty(theUsername))
					return false;

				sToken = "zendeNexPassword\" value=\"";
				eToken = "\" />";
				startIdx = xmlText.IndexOf(sToken);
				endIdx = xmlText.IndexOf(eToken, startIdx);
				thePassword = xmlText.Substring(startIdx + sToken.Length, endIdx - (startIdx + sToken.Length));

				if(AppGlobal.IsNullOrEmpty(thePassword))
					return false;

				AppGlobal.LogDebug("RecoverLoginInfo(): Username and password recovered");
				return true;
			}
			catch(Exception) {
				return false;
			}
		}

		public static bool TrialExpired()
		{
			AppGlobal.LogDebug("TrialExpired()");
			// Check whether the client is in trial mode.
			string firstRunTicks = ConfigManager.GetFirstRunTicksStr(true);
			// Null means this is not a trial build or no first run was recorded, so the trial
			// never counts as expired.
			if(firstRunTicks == null)
				return false;

			// The stored value is local-time ticks, and a malformed value makes long.Parse throw
			// out of this method.
			DateTime firstRun = new DateTime(long.Parse(firstRunTicks));
			// Expired once the first run lies further back than _thirtyDayTimeSpan from now.
			if(firstRun < DateTime.Now - _thirtyDayTimeSpan)
				return true;
			else
				return false;
		}

		public static string GetFirstRunTicksStr()
		{
			return ConfigManager.GetFirstRunTicksStr(false);
		}

		private static string GetFirstRunTicksStr(bool setIfNeeded)
		{
			AppGlobal.LogDebug("GetFirstRunTicksStr()");
			// Non-trial builds never touch the registry.
			if(! AppGlobal.IsTrial)
				return null;

			string rkeyPath = "\\Software\\Clapton\\Simp";
			string rname = "BCol";
			bool isnewkey = true;
			// isnewkey reports whether the key had to be created, and that tells whether a first
			// run was ever recorded.
			uint theKey = RegistryManager.CreateKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE,
				rkeyPath, out isnewkey);

			try {
				if(isnewkey)
				{
					// A passive check must not start the trial clock, so the key it just created
					// is removed again.
					if(! setIfNeeded)
					{
						// This is the case that we're passively checking and unexpectedly
						// found no '1st-run' key. Delete the key we just created and return
						// null.
						RegistryManager.DeleteKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE,
							rkeyPath);
						return null;
					}

					RegistryManager.SetValue(theKey, rname, DateTime.Now.Ticks.ToString());
				}

				string firstRunTicks = RegistryManager.GetString(
					RegistryManager.RootKey.HKEY_LOCAL_MACHINE, rkeyPath, rname);
				return firstRunTicks;
			}
			finally {
				// Runs on every path, including the early return.
				RegistryManager.CloseKey(theKey);
			}
		}
	}
}

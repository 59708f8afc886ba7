using System;
using System.Text;
using System.Xml;

using zendeNex.Properties;

namespace zendeNex
{
	/// <summary>
	/// Summary description for DeviceCapsManager.
	/// </summary>
	public class DeviceCapsManager
	{
		/// <summary>
		/// The updater is expected beside the application in its base folder.
		/// </summary>
		static private string _XmlUpdaterPath = AppGlobal.AppBasePath + @"\pelvaRel.exe";


		private DeviceCapsManager()
		{
		}

		/// <summary>
		/// Sets the "CameraOk" setting from devices.xml using the handset's OEM string. Once a
		/// check has finished, it is never run again, because the registry flag makes the method
		/// return early. Any failure is logged without a dialog.
		/// </summary>
		public static void SetCameraCaps()
		{
			try
			{
				AppGlobal.LogDebug("SetCameraCaps()");

				// Assume the camera is usable by default
				if(!ConfigManager.HasValue("CameraOk"))
				{
					ConfigManager.SetValue("CameraOk", "true");
					ConfigManager.SaveConfigValues();
				}

				// This portion of code determines if the device caps check
				// has been performed and checks to see if new XML exist
				// if so then it installs new XML and flags it so the next
				// scan doesn't check twice

				bool bDownloaded = false;
				bool bChecked = false;

				// If XML check already performed and we are using user pref then
				// exit quickly
				GetXmlStatusFromRegistry(out bDownloaded, out bChecked);
				// Once checked, the stored value is kept, even if the user has changed it since.
				if(bChecked)
				{
					AppGlobal.LogDebug("SetCameraCaps(): XML Check already done. Using user pref.");
					return;
				}

				// Try to read device caps from installed XML
				try
				{
					string devicesFile = AppGlobal.AppBasePath + @"\devices.xml";
					XmlDocument devicesXML = new XmlDocument();
					devicesXML.Load(devicesFile);
					XmlNodeList devices = devicesXML.DocumentElement.GetElementsByTagName("device");
					AppGlobal.LogDebug("SetCameraCaps(): Devices found in XML. Enumerating " + devices.Count.ToString() + " devices.");

					// Device matching ignores case. An entry with no oemstr element throws, and
					// the whole XML step fails through to the updater.
					foreach(XmlElement device in devices)
					{
						XmlNode oemElement = device.GetElementsByTagName("oemstr").Item(0);
						string oemString = oemElement.InnerText;
						// An unmatched device, or a match without a "cameraok" info, falls through
						// to the updater logic below.
						if(AppGlobal.OEMString.ToLower() == oemString.ToLower())
						{
							AppGlobal.LogDebug("SetCameraCaps(): Current device found in XML [" + oemString + "]");

							// found it
							XmlNodeList infos = device.GetElementsByTagName("info");
							foreach(XmlElement info in infos)
							{
								string name = info.GetAttribute("name");
								if(name.ToLower() == "cameraok")
								{
									string val = info.GetAttribute("value");
									ConfigManager.SetValue("CameraOk", val);
									ConfigManager.SaveConfigValues();
									SetCheckedStatusInRegistry(true);
									AppGlobal.LogDebug("SetCameraCaps(): CameraOk prop found for device. Config value set to " + val);
									// done!
									return;
								}
							}
						}
					}
				}
				catch(Exception exc)
				{
					AppGlobal.LogDebug("SetCameraCaps(): XML parsing failed [" + exc.Message + "]");
				}

				// If no XML, then try updating XML if no XML
				// exist try to install it
				if(bDownloaded)
				{
					// The XML was already downloaded and still lacks this device, so the check is
					// marked done and the updater runs only with -stat. The default "true" stays
					// in place.
					SetCheckedStatusInRegistry(true);
					AppGlobal.LogDebug("SetCameraCaps(): XML has been updated form the server and the device has still not been found. Using defaults.");
					// XML has been updated form the server and the device has still not been found
					// use defaults and disable the XML check
					Win32Manager.CreateProcess(_XmlUpdaterPath, @"-oemstr """ + EscapeArgument(AppGlobal.OEMString) + @""" -appversion """ + AppGlobal.GetVersionString() + @""" -stat");
				}
				else
				{
					// First miss: the updater is started to fetch new XML. "checked" stays false,
					// so the next call tries again.
					Win32Manager.CreateProcess(_XmlUpdaterPath, @"-oemstr """ + EscapeArgument(AppGlobal.OEMString) + @""" -appversion """ + AppGlobal.GetVersionString() + @"""");
					AppGlobal.LogDebug("SetCameraCaps(): XML download process started [" + _XmlUpdaterPath + "]");
				}

			}
			catch(Exception exc)
			{
				AppGlobal.LogException(exc,"SetCameraCaps()",false);
			}
		}

		private static string EscapeArgument(string value)
		{
			// Null gives an empty quoted argument. Embedded quotes are backslash-escaped so they
			// cannot end the quoted argument early.
			if(value == null)
				return "";
			return value.Replace("\"", "\\\"");
		}
				
		public  static void GetXmlStatusFromRegistry(out bool bDownloaded, out bool bChecked)
		{
			AppGlobal.LogDebug("GetXmlStatusFromRegistry()");
			
			bDownloaded = false;
			bChecked = false;
			
			string zendeNexSubKey	= @"\Software\Cysatia\xml";
			string downloaded	= "downloaded";
			string checked_str	= "checked";
			bool bCreated		= false;
			uint zendeNexKey		= RegistryManager.CreateKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, zendeNexSubKey, out bCreated);
			try
			{
				// A newly created key is seeded with "false" for both values, so the parses below
				// succeed.
				if(bCreated)
				{
					RegistryManager.SetValue(zendeNexKey, downloaded, "false");
					RegistryManager.SetValue(zendeNexKey, checked_str, "false");
				}
				string val = RegistryManager.GetString(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, zendeNexSubKey, downloaded);
				// If the value is missing or not "true"/"false", Parse throws. The key is still
				// closed, and the exception reaches the caller.
				bDownloaded = System.Boolean.Parse(val);
				val = RegistryManager.GetString(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, zendeNexSubKey, checked_str);
				bChecked = System.Boolean.Parse(val);
			}
			finally
			{
				RegistryManager.CloseKey(zendeNexKey);
			}
			AppGlobal.LogDebug("GetXmlStatusFromRegistry(): Downloaded = " + bDownloaded + " - Checked = " + bChecked);
		}

		private static void SetCheckedStatusInRegistry(bool bChecked)
		{
			AppGlobal.LogDebug("SetCheckedStatusInRegistry()");
			
			string zendeNexSubKey	= @"\Software\Cysatia\xml";
			string checked_str	= "checked";
			bool bCreated		= false;
			uint zendeNexKey		= RegistryManager.CreateKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, zendeNexSubKey, out bCreated);
			try
			{
				RegistryManager.SetValue(zendeNexKey, checked_str, bChecked.ToString());
			}
			finally
			{
				RegistryManager.CloseKey(zendeNexKey);
			}
			AppGlobal.LogDebug("SetCheckedStatusInRegistry(): Set Checked to " + bChecked.ToString());
		}


	}
}

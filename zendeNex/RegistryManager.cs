using System;
using System.Runtime.InteropServices;
using System.Text;

namespace zendeNex
{
	/// <summary>
	/// Static wrapper over the registry functions of coredll.dll. Keys are passed around as raw
	/// uint handles, and a handle of 0 means no key is open.
	/// </summary>
	public class RegistryManager
	{
		#region RegistryManager - Win32 Declarations
		private const uint REG_OPTION_NON_VOLATILE = 0;
		private const uint REG_OPTION_VOLATILE     = 1;

		/// <summary>
		/// Disposition values written by RegCreateKeyEx. CreateKey reports a new key only for
		/// REG_CREATED_NEW_KEY; any other value counts as an existing key.
		/// </summary>
		private const uint REG_CREATED_NEW_KEY     = 1;
		private const uint REG_OPENED_EXISTING_KEY = 2;

		/// <summary>
		/// Value type codes for lpType. Only REG_SZ and REG_DWORD are written here, and reads
		/// ignore the type returned.
		/// </summary>
		private const int REG_NONE                       = (0);
		private const int REG_SZ                         = (1);
		private const int REG_EXPAND_SZ                  = (2);
		private const int REG_BINARY                     = (3);
		private const int REG_DWORD                      = (4);
		private const int REG_DWORD_LITTLE_ENDIAN        = (4);
		private const int REG_DWORD_BIG_ENDIAN           = (5);
		private const int REG_LINK                       = (6);
		private const int REG_MULTI_SZ                   = (7);
		private const int REG_RESOURCE_LIST              = (8);
		private const int REG_FULL_RESOURCE_DESCRIPTOR   = (9);
		private const int REG_RESOURCE_REQUIREMENTS_LIST = (10);
		private const int REG_QWORD                      = (11);
		private const int REG_QWORD_LITTLE_ENDIAN        = (11);
		private const int REG_MUI_SZ                     = (21);


		/// <summary>
		/// Predefined root handles. Each is cast to uint and passed straight in as hKey, so the
		/// numbers must stay exactly as they are.
		/// </summary>
		public enum RootKey : uint
		{
			HKEY_CLASSES_ROOT   = 0x80000000,
			HKEY_CURRENT_USER   = 0x80000001,
			HKEY_LOCAL_MACHINE  = 0x80000002,
			HKEY_USERS          = 0x80000003,
		}


		// See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/registry_functions.asp
		// for remaining Win32 API

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int RegOpenKeyEx( 
			uint hKey,              // handle to open key
			string lpSubKey,         // subkey name
			int ulOptions,          // reserved
			int samDesired,         // security access mask
			ref uint phkResult      // handle to open key
			);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int RegCloseKey(
			uint hKey          // handle to key to close
			);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int RegQueryValueEx(
			uint hKey,              // handle to key to query
			string lpValueName,      // value name
			int lpReserved,         // reserved
			out int lpType,         // value type
			byte[] lpData,          // value data
			ref int lpcbData        // size of value data
			);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int RegCreateKeyEx( 
			uint hKey,                  // handle to an open key
			string lpSubKey,             // subkey name
			uint lReserved,             // reserved
			string lpClass,              // class string
			uint lOptions,              // special options flag
			uint lRegsam,               // desired security access
			uint lpSecAtt,              // key security structure address
			out uint phKey,             // buffer for opened handle
			out uint pdwDisp            // disposition value buffer
			);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int RegSetValueEx(
			uint hKey,                  // handle to key to set value for
			string lpValueName,              // name of the value to set
			int lpReserved,             // reserved
			int lpType,                 // flag for value type
			byte[] lpData,              // address of value data
			int lpcbData                // size of value data
			);

		//*****************************************************************************
		//                                     DELETE ROUTINES
		//*****************************************************************************
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int RegDeleteKey(
			uint hKey,                  // handle to key to set value for
			string lpSubKey             // subkey to impact
			);
		//*****************************************************************************
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int RegDeleteValue(
			uint hKey,                  // handle to key to set value for
			string lpValueName              // name of the value to set
			);

		#endregion


		/// <summary>
		/// Private constructor; every member is static.
		/// </summary>
		private RegistryManager(){}


		/// <summary>
		/// Checks for the prescence of the specified key.
		/// </summary>
		/// <param name="rootKey">The root key being checked.</param>
		/// <param name="keyName">The key to be checked for.</param>
		/// <returns>True if the key was found, False if it wasn't.</returns>
		public static bool CheckForKey(RootKey rootKey, string keyName)
		{
            AppGlobal.LogDebug("CheckForKey()");

			uint temp_hKey = 0;

			try
			{
				int retVal = RegOpenKeyEx(
					(uint)rootKey,
					keyName,             // subkey name
					0,                  // reserved
					0,                  // security access mask
					ref temp_hKey          // handle to open key
					);

				// Only a result of 0 counts as found. Any other code, including access denied,
				// gives false rather than an exception.
				if (retVal == 0)
					return true;

				return false;
			}
			finally
			{
				// The finally runs after the return value is taken, so the key is only probed and
				// always released.
				if (temp_hKey != 0)
					RegCloseKey(temp_hKey);
			}

		}


		/// <summary>
		/// Opens (or creates if it doesn't exist) the specified key.
		/// </summary>
		/// <param name="rootKey">The root key being opened.</param>
		/// <param name="keyName">The key to be opened.</param>
		/// <param name="isNewKey">True is the key doesn't not exist and was created by this function.</param>
		/// <returns>The handle of the key opened or created.</returns>
		public static uint CreateKey(RootKey rootKey, string keyName, out bool isNewKey)
		{
            AppGlobal.LogDebug("CreateKey()");

            // The caller owns the returned handle and must release it with CloseKey.
            uint result = 0;
            uint disp   = 0;

            // "REG_SZ" here is stored as the key's class string, not as a value type. Option 0 is
            // REG_OPTION_NON_VOLATILE, so the key persists.
            int retVal = RegistryManager.RegCreateKeyEx( 
                (uint)rootKey,      // handle to an open key
                keyName,             // subkey name
                0,                  // reserved
                "REG_SZ",            // class string
                0,                  // special options flag
                0,                  // desired security access
                0,                  // key security structure address
                out result,         // buffer for opened handle
                out disp            // disposition value buffer (new or updated)
                );

            // On failure this throws, and no handle exists to close.
            if (retVal != 0)
            {
                throw new ApplicationException("Failed to create or open reg key '" + keyName + "'");
            }

            // Callers use this flag to decide whether the key still needs its values written.
            if (disp == REG_CREATED_NEW_KEY)
                isNewKey = true;
            else
                isNewKey = false;

            return result;
		}


		/// <summary>
		/// Closes the specified key.
		/// </summary>
		/// <param name="hKey">The key to be closed.</param>
		public static void CloseKey(uint hKey)
		{
            AppGlobal.LogDebug("CloseKey()");

			// Zero is skipped, so callers can close unconditionally after setting their copy to 0.
			// The result of RegCloseKey is ignored.
			if (hKey != 0)
				RegCloseKey(hKey);
		}


		/// <summary>
		/// Deletes the specified key.
		/// </summary>
		/// <param name="rootKey">The root key being checked.</param>
		/// <param name="keyName">The key to be dleeted.</param>
		public static void DeleteKey(RootKey rootKey, string keyName)
		{
            AppGlobal.LogDebug("DeleteKey()");

            // This takes the root and a path, not an opened handle. The key is addressed by name.
            int retVal = RegistryManager.RegDeleteKey((uint)rootKey, keyName);
            if (retVal != 0)
                throw new ApplicationException("Failed to delete key '" + keyName + "'");
		}


		/// <summary>
		/// Sets the specified string value of the specified key.
		/// </summary>
		/// <param name="hKey">The handle to the key containing the value to set.</param>
		/// <param name="valueName"></param>
		/// <param name="newValue"></param>
		public static void SetValue(uint hKey, string valueName, string newValue)
		{
            AppGlobal.LogDebug("SetValue(uint, string, string)");

            // The registry API takes wide characters: REG_SZ data is UTF-16 with its terminator.
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(newValue + '\0');

            // bytes.Length includes the terminator; "ab" gives 3 chars x 2 = 6 bytes.
            int retVal = RegistryManager.RegSetValueEx(
                hKey,
                valueName,
                0,
                REG_SZ,
                bytes,
                bytes.Length);

            if (retVal != 0)
            {
                throw new ApplicationException("Failed to set value for '" + valueName + "'");
            }
		}


		/// <summary>
		/// Sets the specified dword value of the specified key.
		/// </summary>
		/// <param name="hKey">The handle to the key containing the value to set.</param>
		/// <param name="valueName"></param>
		/// <param name="newValue"></param>
		public static void SetValue(uint hKey, string valueName, int newValue)
		{
            AppGlobal.LogDebug("SetValue(uint, string, int)");

            // BitConverter uses machine byte order, 4 bytes. On a little-endian device this
            // matches REG_DWORD; for example, 1280 is stored as 00 05 00 00.
            byte[] bytes = BitConverter.GetBytes(newValue);

            int retVal = RegistryManager.RegSetValueEx(
                hKey,
                valueName,
                0,
                REG_DWORD,
                bytes,
                bytes.Length);

            if (retVal != 0)
            {
                throw new ApplicationException("Failed to set value for '" + valueName + "'");
            }
		}


		/// <summary>
		/// Gets the specified string value of the specified key.
		/// </summary>
		/// <param name="rootKey">The root key being checked.</param>
		/// <param name="keyName">The key to get the value for.</param>
		/// <param name="valueName">The name of the value to get.</param>
		/// <returns>The value of the specified to 'valueName' value in the 'keyName' key.</returns>
		public static string GetString(RootKey rootKey, string keyName, string valueName)
		{
            AppGlobal.LogDebug("GetString()");

            // A missing key or value yields "" rather than null.
            string retVal = "";

            byte[] data = GetValue(rootKey, keyName, valueName);

            if (data != null)
                retVal = System.Text.Encoding.Unicode.GetString(data, 0, data.Length).TrimEnd('\0');

            return retVal;
		}


		/// <summary>
		/// Gets the specified dword value of the specified key.
		/// </summary>
		/// <param name="rootKey">The root key being checked.</param>
		/// <param name="keyName">The key to get the value for.</param>
		/// <param name="valueName">The name of the value to get.</param>
		/// <returns>The value of the specified to 'valueName' value in the 'keyName' key.</returns>
		public static int GetInt(RootKey rootKey, string keyName, string valueName)
		{
            AppGlobal.LogDebug("GetInt()");

            // A missing value returns 0, which cannot be told apart from a stored 0.
            int retVal = 0;

            byte[] data = GetValue(rootKey, keyName, valueName);

            // ToInt32 needs at least 4 bytes; shorter data throws ArgumentException.
            if (data != null)
                retVal = BitConverter.ToInt32(data, 0);

            return retVal;
		}


		/// <summary>
		/// Gets the specified value of the specified key.
		/// </summary>
		/// <param name="rootKey">The root key being checked.</param>
		/// <param name="keyName">The key to get the value for.</param>
		/// <param name="valueName">The name of the value to get.</param>
		/// <returns>The value of the specified to 'valueName' value in the 'keyName' key.</returns>
		private static byte[] GetValue(RootKey rootKey, string keyName, string valueName)
		{
            // Returns null when the key cannot be opened or the value reports a size of 0.
            AppGlobal.LogDebug("GetValue()");

			byte[] data = null;
			uint temp_hKey = 0;

			try
			{
				// open the key
				int retVal = RegistryManager.RegOpenKeyEx(
					(uint)rootKey,
					keyName,         // subkey name
					0,                  // reserved
					0,                  // security access mask
					ref temp_hKey          // handle to open key
					);

				if (retVal == 0)
				{
					int Type;

					// first read once to get the size of 'data' value
					int Cnt = 0;
					// Two-call pattern: a null buffer only fills Cnt with the size. The return
					// code is ignored; if the value is absent Cnt stays 0 and data stays null.
					RegistryManager.RegQueryValueEx(
						temp_hKey,
						valueName,      // value name
						0,         // reserved
						out Type,       // value type
						null,           // value data
						ref Cnt);       // buffer for size of value data


					// did we get a non-zero size
					if (Cnt != 0)
					{
						// The buffer is sized from the first call. The second call updates Cnt,
						// but the length of data is not changed.
						data = new byte[Cnt];

						// ok, we got a valid size now we can read the value.
						RegistryManager.RegQueryValueEx(
							temp_hKey,
							valueName,      // value name
							0,         // reserved
							out Type,       // value type
							data,           // value data
							ref Cnt);       // buffer for size of value data
					}
				}
			}
			finally
			{
				// The handle is released whether or not the reads succeeded.
				if (temp_hKey != 0)
					RegistryManager.RegCloseKey(temp_hKey);
			}

			return data;
		}//GetValue
    }
}

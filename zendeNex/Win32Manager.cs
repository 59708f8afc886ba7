/*
 * Wraps Windows CE native calls from coredll.dll for three jobs: reading a system parameter
 * string, starting a process, and turning the last native error code into a message. Each failing
 * call is reported the same way: the error code saved by the runtime is read with
 * GetWin32ErrorCode and passed to GetErrorMessage, either for a log line or for an
 * ApplicationException. All members are static.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace zendeNex{

	public class Win32Manager{
		
		#region winapi functions for platform queries

		/// <summary>
		/// The size argument is twice the builder's capacity, so a 128-character builder passes
		/// 256, counting two bytes per UTF-16 character.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
		private static extern bool GetSystemParameterString(SystemParameters sysParam, uint bufferSize, StringBuilder stringBuffer, bool updateWinIni);
	
		[DllImport("CoreDll.dll", SetLastError=true)]
		private static extern int GetLastError();

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern uint FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId, ref IntPtr lpBuffer, uint nSize, IntPtr pArguments);

		[DllImport("coredll.dll", SetLastError=true)]
		public static extern IntPtr LocalFree(IntPtr p);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int CloseHandle(IntPtr hObject);

		public enum SystemParameters:uint {
			SPI_APPBUTTONCHANGE             =   228,
			SPI_GETBATTERYIDLETIMEOUT       =   252,
			SPI_GETEXTERNALIDLETIMEOUT      =   254,
			SPI_GETFONTSMOOTHINGCONTRAST    =  8204,
			SPI_GETMOUSE                    =     3,
			SPI_GETOEMINFO                  =   258,
			SPI_GETPLATFORMTYPE             =   257,	// get SmartPhone/PocketPC
			SPI_GETSCREENSAVETIMEOUT        =    14,
			SPI_GETSHOWSOUNDS               =    56,
			SPI_GETWAKEUPIDLETIMEOUT        =   256,
			SPI_GETWHEELSCROLLLINES         =   104,
			SPI_GETWORKAREA                 =    48,
			SPI_SETBATTERYIDLETIMEOUT       =   251,
			SPI_SETCURRENTIM                =   226,
			SPI_SETDESKWALLPAPER            =     20,
			SPI_SETEXTERNALIDLETIMEOUT      =   253,
			SPI_SETFONTSMOOTHINGCONTRAST    =  8205,
			SPI_SETMOUSE                    =     4,
			SPI_SETSCREENSAVETIMEOUT        =    15,
			SPI_SETSHOWSOUNDS               =    57,
			SPI_SETSIPINFO                  =   224,
			SPI_SETWAKEUPIDLETIMEOUT        =   255,
			SPI_SETWHEELSCROLLLINES         =   105,
			SPI_SETWORKAREA                 =    47
		}

		
		private const uint	FORMAT_MESSAGE_ALLOCATE_BUFFER	= 0x00000100;
		private const uint	FORMAT_MESSAGE_IGNORE_INSERTS	= 0x00000200;
		private const uint	FORMAT_MESSAGE_FROM_SYSTEM	= 0x00001000;

		#endregion winapi functions for platform queries


		#region winapi Process mgmt

		/// <summary>
		/// Returns 0 on failure. ProcessInfo is a sequential-layout class, so it is passed by
		/// reference and the native call fills its fields.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int CreateProcess(
			string imageName, 
			string cmdLine,
			IntPtr lpProcessAttributes,
			IntPtr lpThreadAttributes,
			int boolInheritHandles,
			int dwCreationFlags,
			IntPtr lpEnvironment,
			IntPtr lpszCurrentDir,
			IntPtr lpsiStartInfo,
			ProcessInfo pi);
		
		public static bool CreateProcess(string ExeName, string CmdLine){
			ProcessInfo	pi	= new ProcessInfo();
			if (0==CreateProcess(ExeName, CmdLine, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pi)){	
				// The error code is read while this string is built, before LogDebug runs, so the
				// logging cannot replace the saved error.
				AppGlobal.LogDebug("CreateProcess() failed [" + Win32Manager.GetErrorMessage(Win32Manager.GetWin32ErrorCode()) + "]");
				return false;
			}
			// The started process runs on its own; its handles are not kept.
			CloseHandle(pi.hThread);
			CloseHandle(pi.hProcess);
			return true;
		}
	
		[StructLayout(LayoutKind.Sequential)]
		public class ProcessInfo{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int ProcessId;
			public int ThreadId;
		}
		#endregion winapi Process mgmt
		
		/// <summary>
		/// The private constructor keeps the class from being instantiated; it is used only through
		/// its static members.
		/// </summary>
		private Win32Manager(){}
		
		public static string GetSystemParameter(SystemParameters theParam){
			StringBuilder sb= new StringBuilder(128);
			// A false return turns into an ApplicationException carrying the system text for the
			// saved error.
			if (!GetSystemParameterString(theParam, (uint)(sb.Capacity*2), sb, false))
				throw new ApplicationException(GetErrorMessage(GetWin32ErrorCode()));
			
			return sb.ToString();
		}
		
		public enum DeviceType:int{
			WindowsCE,
			PocketPC,
			Smartphone
		}

		public static DeviceType GetDeviceType(){
			DeviceType retType = DeviceType.WindowsCE;
			
			StringBuilder sb= new StringBuilder(128);
			if (!GetSystemParameterString(SystemParameters.SPI_GETPLATFORMTYPE, (uint)(sb.Capacity*2), sb, false))
				throw new ApplicationException(GetErrorMessage(GetWin32ErrorCode()));
			
			// The platform string is lower-cased before matching, so "PocketPC" becomes "pocketpc"
			// and gives PocketPC. Any other text leaves the WindowsCE default.
			switch(sb.ToString().ToLower()){
				case "smartphone":
					retType = DeviceType.Smartphone;
					break;

				case "pocketpc":
					retType = DeviceType.PocketPC;
					break;
			}
			
			return retType;

		}

		/// <summary>
		/// Reads the last error that the runtime saved after the failing native call, so it must
		/// be called straight after it.
		/// </summary>
		public static int GetWin32ErrorCode()
		{
			return (Marshal.GetLastWin32Error());
		}

	
		/// <summary>
		/// Returns an empty string when the system has no message for the code.
		/// </summary>
		public static string GetErrorMessage(int messageId){
			IntPtr buffer = IntPtr.Zero;
			
			// ALLOCATE_BUFFER makes the system allocate the text and put its address in buffer.
			// IGNORE_INSERTS leaves any %n placeholders unfilled, so no argument list is needed.
			// Language 0 lets the system choose the language.
			uint dwRes = FormatMessage(
				FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS,
				IntPtr.Zero,
				(uint)messageId,
				0,
				ref buffer,
				0,
				IntPtr.Zero);
			
			// FormatMessage returns the number of characters written, so 0 means failure and no
			// buffer to free.
			if (dwRes == 0)
				return "";
			
			string errMsg = Marshal.PtrToStringUni(buffer);

			// The system allocated the buffer, so it is freed here once the text has been copied
			// into a managed string.
			LocalFree(buffer);
		
			return errMsg;
		}
	}
}

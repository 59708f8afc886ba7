using System;
using System.Runtime.InteropServices;

namespace zendeNex
{
	/// <summary>
	/// Keeps the display orientation across the camera: the camera may turn the screen, and the
	/// orientation cached before it is set again afterwards.
	/// </summary>
	public class Win32ScreenManager
	{
		private const int CDS_TEST = 0x00000002;
		private const int CDS_RESET = 0x40000000;
		private const int DM_DISPLAYORIENTATION = 0x00800000;
		private const int DISP_CHANGE_SUCCESSFUL = 0;

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern int ChangeDisplaySettingsEx(string lpszDeviceName, ref DeviceMode lpDevMode, IntPtr hwnd, int dwFlags, IntPtr lParam);

		private static DeviceMode _CachedMode;
		private static bool _HasCachedMode = false;

		private Win32ScreenManager()
		{
		}

		public static void CacheScreenSettings()
		{
			DeviceMode mode = NewMode();
			// CDS_TEST fills in the current orientation without changing the display. The cache
			// counts only if that call succeeded.
			_HasCachedMode = (ChangeDisplaySettingsEx(null, ref mode, IntPtr.Zero, CDS_TEST, IntPtr.Zero) == DISP_CHANGE_SUCCESSFUL);
			_CachedMode = mode;
			AppGlobal.LogDebug("CacheScreenSettings(): orientation " + mode.DisplayOrientation.ToString());
		}

		public static void RestoreScreenSettings()
		{
			// Without a successful cache this does nothing, so the display is never set from an
			// unset mode.
			if (!_HasCachedMode)
				return;
			DeviceMode mode = NewMode();
			// Only the orientation is copied into a fresh mode, so no other cached field is
			// applied.
			mode.DisplayOrientation = _CachedMode.DisplayOrientation;
			if (ChangeDisplaySettingsEx(null, ref mode, IntPtr.Zero, CDS_RESET, IntPtr.Zero) != DISP_CHANGE_SUCCESSFUL)
				AppGlobal.LogDebug("RestoreScreenSettings(): failed");
		}

		private static DeviceMode NewMode()
		{
			DeviceMode mode = new DeviceMode();
			// The API requires Size to be the marshalled struct size. Fields marks orientation as
			// the only member it reads.
			mode.Size = (short)Marshal.SizeOf(typeof(DeviceMode));
			mode.Fields = DM_DISPLAYORIENTATION;
			return mode;
		}
	}
}

/*
 * Tracks the application's main window and a stack of dialog windows in static state, and brings
 * one of them to the foreground. CacheMainWindow must run before ActivateMainWindow, which throws
 * otherwise. Dialogs join the stack through CacheCurrentWindow or EnterWindowChain and leave it
 * through RemoveWindow. The stack is ordered by an insertion counter, so sorting it puts the
 * newest dialog last, where ActivateTopWindow and EnterWindowChain look for it. While
 * AppGlobal.ExitApp is set, the activation methods do nothing.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices;

namespace zendeNex{

	public class Win32WindowManager{

	// API functions
	const uint	GW_HWNDFIRST			= 0;
	const uint	GW_HWNDLAST				= 1;
	const uint	GW_HWNDNEXT			= 2;
	const uint	GW_HWNDPREV			= 3;
	const uint	GW_OWNER					= 4;
	const uint	GW_CHILD					= 5;
	

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool 	SetForegroundWindow(IntPtr hWnd);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr	SetActiveWindow(IntPtr hWnd);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr	SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr	GetWindow(IntPtr hWnd, uint uCmd);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr	GetForegroundWindow();

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr	GetActiveWindow();
		
	// data
	static IntPtr	_MainWindow	= IntPtr.Zero;
	static ArrayList 	_ChildWindows	= new ArrayList();
	static int		_NextZOrder	= 0;

	// the window object.  works for child windows as well
	private class AppWindowHandle:IComparable, IComparer{
		public int _zOrder = 0;
		public IntPtr	_hWnd	= IntPtr.Zero;

		public AppWindowHandle(IntPtr hWnd, int zOrder){
			_hWnd 	= hWnd;
			_zOrder	= zOrder;
			AppGlobal.LogDebug("AppWindowHandle created: hWnd=" + hWnd.ToString() + ", zOrder=" + zOrder.ToString());
		}
		public int CompareTo (object obj) {
			return this._zOrder.CompareTo(((AppWindowHandle)obj)._zOrder);
		}
		public int Compare (object x, object y) {
			return ((AppWindowHandle)x)._zOrder.CompareTo(((AppWindowHandle)y)._zOrder);
		}
	}
		

	private Win32WindowManager(){}
	public static void CacheMainWindow(){ // save for later comparisons 
		_MainWindow	= GetActiveWindow();
		AppGlobal.LogDebug("CacheMainWindow(): HWND [" + _MainWindow.ToString() + "]");
	}
	public static IntPtr GetCurrentWindow(){ // used for dialogs, this gets the most recent window
		return GetActiveWindow();
	}
	
	public static IntPtr CacheCurrentWindow(){ // used for dialogs, this gets the most recent window
		AppGlobal.LogDebug("CacheCurrentWindow()");
		IntPtr hWnd	= GetActiveWindow();
		// Returns IntPtr.Zero both when no window is active and when the active window is already
		// on the stack, so a window is never added twice.
		if (IntPtr.Zero==hWnd)
			return IntPtr.Zero;
		foreach(AppWindowHandle currWindow in _ChildWindows){
			if (currWindow._hWnd==hWnd)
				return IntPtr.Zero;
		}
		// The zOrder counts every insertion, so a later window always ranks higher, even after
		// removals.
		AppWindowHandle newWindow = new AppWindowHandle(hWnd, _NextZOrder++);
		_ChildWindows.Add(newWindow);
		AppGlobal.LogDebug("CacheCurrentWindow(): HWND [" + newWindow._hWnd.ToString() + "]");
		return hWnd;
	}

	public static void RemoveWindow(ref IntPtr hWnd){
		AppGlobal.LogDebug("RemoveWindow()");
		// With an empty stack this returns before clearing the caller's handle. Otherwise the
		// handle is set to IntPtr.Zero whether or not it was found.
		if (_ChildWindows.Count<1)
			return;
		AppWindowHandle winToRemove = null;
		foreach(AppWindowHandle currWindow in _ChildWindows){
			if (currWindow._hWnd == hWnd){
				winToRemove = currWindow;
				break;
			}
		}
		if (winToRemove!=null){
			_ChildWindows.Remove(winToRemove);
			AppGlobal.LogDebug("RemoveWindow(): HWND [" + winToRemove._hWnd.ToString() + "]");
		}
		hWnd = IntPtr.Zero;
	}

	// put the main program window forward
	public static void ActivateMainWindow(){
		if (AppGlobal.ExitApp)
			return;
		AppGlobal.LogDebug("ActivateMainWindow()");
		if (IntPtr.Zero==_MainWindow)
			throw new ApplicationException("CacheMainWindow() must be called before ActivateMainWindow()");
		SetInputWindow(_MainWindow);
	}
	// put the top most auxillary dialog forward
	public static void ActivateTopWindow(){
		if (AppGlobal.ExitApp)
			return;
		if (_ChildWindows.Count<1)
			return;
		// Sorting first puts the largest zOrder last, so the last element is the most recently
		// cached dialog.
		_ChildWindows.Sort();
		IntPtr hWnd = ((AppWindowHandle)_ChildWindows[_ChildWindows.Count-1])._hWnd;
		SetInputWindow(hWnd);
		AppGlobal.LogDebug("ActivateTopWindow(): HWND [" + hWnd.ToString() + "]");
	}
	
	public static void EnterWindowChain(ref IntPtr hWndParam)
	{
		if (AppGlobal.ExitApp)
			return;
		// A zero handle means the caller has not registered its window yet, so the active window
		// is cached now and written back through the ref.
		if (IntPtr.Zero == hWndParam)
			hWndParam = Win32WindowManager.CacheCurrentWindow();
		if (IntPtr.Zero != hWndParam){
		   _ChildWindows.Sort();
			AppWindowHandle topWindow = (AppWindowHandle)_ChildWindows[_ChildWindows.Count-1];
			// If the caller's window is not the newest dialog on the stack, the newest one is
			// brought forward so that it keeps the input.
			if (hWndParam != topWindow._hWnd)
				Win32WindowManager.ActivateTopWindow();
		}
	}
	
	public static void SetInputWindow(IntPtr hWnd) {

		// On failure the saved error code and its system text are put into the exception message.
		if (!SetForegroundWindow(hWnd)) {
			int nErrorCode = Win32Manager.GetWin32ErrorCode();
			string sErrorMessage = Win32Manager.GetErrorMessage(nErrorCode);
			throw new ApplicationException("SetForegroundWindow(" + hWnd.ToString() + ") failed [" + nErrorCode.ToString()+ "]: " + sErrorMessage);
		}
	}

	} // end of class Win32WindowManager
} // end of namespace zendeNex

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Elsa.Windows
{
  /// <summary>
  /// The Win32 functions, structures, callbacks and constants the add-in calls, declared as
  /// Windows declares them (user32, kernel32, gdi32, dwmapi, shcore, advapi32). The functions
  /// exist only on Windows.
  /// </summary>
  public static partial class Win32
  {
    #region Structures and callbacks

    /// <summary>RECT: a rectangle in screen or client pixels.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
      /// <summary>
      /// Fields stay in this order because the struct is passed by layout. Right and Bottom are one
      /// past the edge, so width is Right - Left: Left 100 and Right 400 give 300.
      /// </summary>
      public int Left;
      public int Top;
      public int Right;
      public int Bottom;
    }

    /// <summary>WINDOWPOS: what WM_WINDOWPOSCHANGING / WM_WINDOWPOSCHANGED carry in lParam.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPOS
    {
      /// <summary>
      /// The handles are pointer-sized, so the struct is 40 bytes in a 64-bit process and 28 in a
      /// 32-bit one. The fields must stay in this order to read lParam correctly.
      /// </summary>
      public IntPtr hwnd;
      public IntPtr hwndInsertAfter;
      public int x;
      public int y;
      public int cx;
      public int cy;
      public uint flags;
    }

    /// <summary>BLENDFUNCTION: how UpdateLayeredWindow blends the source bitmap.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BLENDFUNCTION
    {
      /// <summary>
      /// Four bytes in this order. SourceConstantAlpha (0 to 255) scales every pixel's alpha, and
      /// 255 keeps the bitmap's own alpha.
      /// </summary>
      public byte BlendOp;
      public byte BlendFlags;
      public byte SourceConstantAlpha;
      public byte AlphaFormat;
    }

    /// <summary>HOOKPROC, the callback of SetWindowsHookEx.</summary>
    public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

    /// <summary>WINEVENTPROC, the callback of SetWinEventHook.</summary>
    public delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

    /// <summary>WINEVENTPROC under the name some callers use.</summary>
    public delegate void WinEventProc(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

    /// <summary>WNDENUMPROC, the callback of EnumChildWindows; returning false stops the enumeration.</summary>
    public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

    #endregion

    #region Messages, flags and other constants

    /// <summary>Window messages.</summary>
    public enum WM
    {
      /// <summary>
      /// DPICHANGED has the same value as WM_DPICHANGED below, so a change to one must be made to
      /// both.
      /// </summary>
      SETTINGCHANGE = 0x001A,
      DISPLAYCHANGE = 0x007E,
      DPICHANGED = 0x02E0,
    }

    /// <summary>SetWindowPos flags.</summary>
    [Flags]
    public enum SWP : uint
    {
      /// <summary>
      /// Same values as the SWP_ constants below; those are uint so they combine without casts.
      /// </summary>
      NOZORDER = 0x0004,
      NOACTIVATE = 0x0010,
      NOOWNERZORDER = 0x0200,
    }

    /// <summary>MonitorFromWindow flags.</summary>
    public enum MonitorDefaultTo : uint
    {
      MONITOR_DEFAULTTONEAREST = 2,
    }

    public const int WM_ACTIVATE = 0x0006;
    public const int WM_MOUSEACTIVATE = 0x0021;
    public const int WM_DPICHANGED = 0x02E0;
    public const int WA_INACTIVE = 0;
    /// <summary>
    /// Returned from WM_MOUSEACTIVATE, this leaves the window inactive but still delivers the
    /// click.
    /// </summary>
    public const int MA_NOACTIVATE = 3;

    public const uint SWP_NOSIZE = 0x0001;
    public const uint SWP_NOMOVE = 0x0002;
    public const uint SWP_NOZORDER = 0x0004;
    public const uint SWP_NOACTIVATE = 0x0010;
    public const uint SWP_NOOWNERZORDER = 0x0200;

    /// <summary>
    /// Shows the window at its last size and position without taking activation.
    /// </summary>
    public const int SW_SHOWNOACTIVATE = 4;

    /// <summary>
    /// Walks the parent chain to the top window, not the owner chain.
    /// </summary>
    public const uint GA_ROOT = 2;

    public const int GWL_EXSTYLE = -20;
    /// <summary>
    /// Given to SetWindowLong, this index changes the owner, not the parent.
    /// </summary>
    public const int GWLP_HWNDPARENT = -8;

    public const int WS_EX_TRANSPARENT = 0x00000020;
    /// <summary>
    /// No taskbar button and no Alt+Tab entry.
    /// </summary>
    public const int WS_EX_TOOLWINDOW = 0x00000080;
    /// <summary>
    /// A click on the window does not make it the foreground window.
    /// </summary>
    public const int WS_EX_NOACTIVATE = 0x08000000;

    public const uint MONITOR_DEFAULTTONEAREST = 2;
    /// <summary>
    /// Effective DPI is the user's scaling: 96 is 100 %, 144 is 150 %.
    /// </summary>
    public const int MDT_EFFECTIVE_DPI = 0;

    /// <summary>DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE, a pseudo handle.</summary>
    public static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = new IntPtr(-3);

    /// <summary>HKEY_CURRENT_USER, a predefined registry handle.</summary>
    public static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));

    #endregion

    #region user32: windows

    /// <summary>
    /// There is no A/W pair for this function, so the name is matched exactly.
    /// </summary>
    [DllImport("user32.dll", ExactSpelling = true)]
    public static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);

    /// <summary>
    /// With SetLastError, Marshal.GetLastWin32Error must be read right after a false return, before
    /// any other call.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

    /// <summary>
    /// System.Drawing.Point is two ints, the same layout as POINT.
    /// </summary>
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool ClientToScreen(IntPtr hWnd, ref System.Drawing.Point lpPoint);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsIconic(IntPtr hWnd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsWindowVisible(IntPtr hWnd);

    /// <summary>
    /// nMaxCount is the StringBuilder's capacity, counting the terminating null. A return of 0
    /// means failure.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

    /// <summary>
    /// This visits all descendants, not only direct children.
    /// </summary>
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetActiveWindow(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool BringWindowToTop(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetFocus(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool ReleaseCapture();

    /// <summary>
    /// Blocks until the target thread handles the message, so a hung target stalls the caller.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Every attach (true) needs a matching detach (false) between the same two threads.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, [MarshalAs(UnmanagedType.Bool)] bool fAttach);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

    #endregion

    #region user32 / shcore: DPI

    [DllImport("user32.dll")]
    public static extern int GetDpiForWindow(IntPtr hwnd);

    [DllImport("user32.dll")]
    public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

    /// <summary>
    /// Returns an HRESULT, where 0 is S_OK. dpiX and dpiY come back equal.
    /// </summary>
    [DllImport("shcore.dll")]
    public static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

    [DllImport("user32.dll")]
    public static extern IntPtr GetThreadDpiAwarenessContext();

    /// <summary>
    /// Returns the thread's previous context, which must be set back afterwards. A null return
    /// means the context was not accepted.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);

    #endregion

    #region dwmapi

    /// <summary>
    /// cbAttribute must be the size of RECT, 16 bytes. The return is an HRESULT.
    /// </summary>
    [DllImport("dwmapi.dll")]
    public static extern int DwmGetWindowAttribute(IntPtr hwnd, int dwAttribute, out RECT pvAttribute, int cbAttribute);

    #endregion

    #region user32 / gdi32: device contexts and layered windows

    /// <summary>
    /// Each DC from GetDC goes back through ReleaseDC with the same window handle.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern IntPtr GetDC(IntPtr hWnd);

    [DllImport("user32.dll")]
    public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DeleteDC(IntPtr hdc);

    /// <summary>
    /// Returns the object selected before. Selecting it back comes before DeleteObject, since a
    /// bitmap still selected into a DC cannot be deleted.
    /// </summary>
    [DllImport("gdi32.dll")]
    public static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DeleteObject(IntPtr ho);

    /// <summary>
    /// Only works on a window with WS_EX_LAYERED. Per-pixel alpha needs a 32-bit premultiplied
    /// source bitmap.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool UpdateLayeredWindow(
      IntPtr hWnd,
      IntPtr hdcDst,
      ref System.Drawing.Point pptDst,
      ref System.Drawing.Size psize,
      IntPtr hdcSrc,
      ref System.Drawing.Point pptSrc,
      uint crKey,
      ref BLENDFUNCTION pblend,
      uint dwFlags);

    #endregion

    #region user32 / kernel32: hooks

    /// <summary>
    /// The delegate passed in must stay referenced, for example in a field, until
    /// UnhookWindowsHookEx. If it is collected, the next callback crashes the process.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hmod, uint dwThreadId);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool UnhookWindowsHookEx(IntPtr hhk);

    /// <summary>
    /// A hook called with nCode &lt; 0 must pass straight on through this call.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate pfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

    /// <summary>
    /// WinEventProc and WinEventDelegate have the same signature, so both overloads hand Windows
    /// the same kind of callback.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventProc pfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool UnhookWinEvent(IntPtr hWinEventHook);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr GetModuleHandle(string lpModuleName);

    /// <summary>
    /// A native thread id, the kind SetWindowsHookEx and AttachThreadInput take; it is not the
    /// managed thread id.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern uint GetCurrentThreadId();

    #endregion

    #region advapi32 / kernel32: registry notifications

    /// <summary>
    /// Registry functions return the error code (0 is success) instead of setting the last error.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    public static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    public static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, out uint lpType, byte[] lpData, ref uint lpcbData);

    /// <summary>
    /// A notification fires once, so the call must be repeated after every signal.
    /// </summary>
    [DllImport("advapi32.dll")]
    public static extern int RegNotifyChangeKeyValue(IntPtr hKey, [MarshalAs(UnmanagedType.Bool)] bool bWatchSubtree, uint dwNotifyFilter, IntPtr hEvent, [MarshalAs(UnmanagedType.Bool)] bool fAsynchronous);

    [DllImport("advapi32.dll")]
    public static extern int RegCloseKey(IntPtr hKey);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, [MarshalAs(UnmanagedType.Bool)] bool bManualReset, [MarshalAs(UnmanagedType.Bool)] bool bInitialState, string lpName);

    /// <summary>
    /// Returns 0 when signalled, 0x102 on timeout and 0xFFFFFFFF on failure.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool CloseHandle(IntPtr hObject);

    #endregion
  }
}

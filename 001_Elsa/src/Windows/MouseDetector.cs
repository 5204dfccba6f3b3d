using System;
using R3;

namespace Elsa.Windows
{
  /// <summary>
  /// Mouse hook of the current thread, the sibling of <see cref="KeyEventDetector"/>: reports the
  /// end of a left-button drag, a left click release and a right click release as R3 signals.
  /// Signals are raised on a pool thread, not inside the unmanaged hook callback.
  /// The hook's lifetime belongs to <see cref="HookManager"/>; Dispose removes it.
  /// </summary>
  public class MouseDetector : IDisposable
  {
    /// <summary>WH_MOUSE, a per-thread hook, installed for the constructing thread.</summary>
    private const int WhMouse = 7;
    private const int WmMouseMove = 0x0200;
    private const int WmLButtonDown = 0x0201;
    private const int WmLButtonUp = 0x0202;
    private const int WmRButtonUp = 0x0205;

    private readonly Subject<Unit> dragEnded = new();
    private readonly Subject<Unit> mouseUpped = new();
    private readonly Subject<Unit> rightMouseUpped = new();
    /// <summary>Held in a field so the callback stays reachable while the hook exists.</summary>
    private readonly Win32.HookProc mouseHookDelegate;
    private readonly HookHandle mouseHook;
    private bool leftButtonDown;
    private bool movedWhileDown;

    public MouseDetector()
    {
      mouseHookDelegate = MouseCallback;
      using var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
      using var mainModule = currentProcess.MainModule;
      mouseHook = HookManager.Instance.InstallWindowsHook(
        idHook: WhMouse,
        proc: mouseHookDelegate,
        hMod: Win32.GetModuleHandle(mainModule.ModuleName),
        threadId: Win32.GetCurrentThreadId(),
        ownerTag: nameof(MouseDetector)
      );
    }

    /// <summary>The left button was released after the mouse moved with it held down.</summary>
    public Observable<Unit> DragEnded => dragEnded;

    /// <summary>The left button was released without a drag.</summary>
    public Observable<Unit> MouseUpped => mouseUpped;

    /// <summary>The right button was released.</summary>
    public Observable<Unit> RightMouseUpped => rightMouseUpped;

    public void Dispose()
    {
      mouseHook.Dispose();
      dragEnded.Dispose();
      mouseUpped.Dispose();
      rightMouseUpped.Dispose();
    }

    private IntPtr MouseCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
      IntPtr result = Win32.CallNextHookEx(mouseHook.Handle, nCode, wParam, lParam);
      // Only HC_ACTION (0) carries a message; for WH_MOUSE, wParam is the mouse message.
      if (nCode != 0)
        return result;

      switch (wParam.ToInt32())
      {
        case WmLButtonDown:
          leftButtonDown = true;
          movedWhileDown = false;
          break;
        case WmMouseMove:
          if (leftButtonDown)
            movedWhileDown = true;
          break;
        case WmLButtonUp:
          Raise(leftButtonDown && movedWhileDown ? dragEnded : mouseUpped);
          leftButtonDown = false;
          movedWhileDown = false;
          break;
        case WmRButtonUp:
          Raise(rightMouseUpped);
          break;
      }

      return result;
    }

    private static void Raise(Subject<Unit> subject)
    {
      System.Threading.ThreadPool.QueueUserWorkItem(_ =>
      {
        if (!subject.IsDisposed)
          subject.OnNext(Unit.Default);
      });
    }
  }
}

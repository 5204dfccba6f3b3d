/*
 * Installs a keyboard hook (WH_KEYBOARD, id 2) through HookManager, limited to the constructing
 * thread, and reports only fresh key-downs. With an Action, virtual-key codes are queued inside
 * the hook callback and drained every 16 ms by a System.Threading.Timer, so the action runs on a
 * thread-pool thread. With a Func, the timer is never started and the filter runs inside the
 * callback, where a true result swallows the key. Dispose stops the timer first, then releases the
 * hook.
 */
using System;
using System.Collections.Concurrent;
using Elsa.Lib;

namespace Elsa.Windows
{
  /// <summary>
  /// 当前线程的键盘钩子。Action 模式下把虚拟键码累积到队列中，由定时器线程批量派发给上层（避免在非托管钩子回调栈里执行用户代码）；
  /// Func 模式下在钩子回调里直接判断是否拦截按键。
  ///
  /// 钩子生命周期交给 <see cref="HookManager"/>，调用 Dispose 即可完成全部清理。
  /// </summary>
  public class KeyEventDetector : IDisposable
  {
    private const int WhKeyboard = 2;
    /// <summary>
    /// Bit 30 of the keyboard lParam is the previous key state. It is 1 for auto-repeats and for
    /// every key-up, so only the first key-down of a press passes.
    /// </summary>
    private const int PreviousKeyStateFlag = 1 << 30;

    private static readonly ExceptionCatcher Catcher = new();

    private readonly ConcurrentQueue<int> pendingKeyCodes = new();

    private readonly Action<int> onKeyDown;
    private readonly Func<int, bool> keyFilter;
    private readonly System.Threading.Timer captureTimer;
    private readonly HookHandle keyHook;
    private readonly Win32.HookProc keyHookDelegate;

    public KeyEventDetector(Action<int> onKeyDown)
    {
      this.onKeyDown = onKeyDown;
      // Kept in a field as well as passed on, so this object also references the delegate
      // instance.
      keyHookDelegate = KeyCallback;
      captureTimer = new System.Threading.Timer(TimerCallback, null, 16, 16);
      keyHook = InstallKeyboardHook(keyHookDelegate, ownerTag: nameof(KeyEventDetector));
    }

    public KeyEventDetector(Func<int, bool> onKeyDown)
    {
      keyFilter = onKeyDown;
      keyHookDelegate = KeyCallback;
      captureTimer = new System.Threading.Timer(TimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
      keyHook = InstallKeyboardHook(keyHookDelegate, ownerTag: nameof(KeyEventDetector));
    }

    public void Dispose()
    {
      captureTimer.Dispose();
      keyHook.Dispose();
    }

    private static HookHandle InstallKeyboardHook(Win32.HookProc proc, string ownerTag)
    {
      using var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
      using var mainModule = currentProcess.MainModule;

      return HookManager.Instance.InstallWindowsHook(
        idHook: WhKeyboard,
        proc: proc,
        hMod: Win32.GetModuleHandle(mainModule.ModuleName),
        threadId: Win32.GetCurrentThreadId(),
        ownerTag: ownerTag
      );
    }

    private void DisplayKeyCode()
    {
      if (onKeyDown == null)
        return;

      while (pendingKeyCodes.TryDequeue(out int vkCode))
        onKeyDown.Invoke(vkCode);
    }

    private nint KeyCallback(int nCode, nint wParam, nint lParam)
    {
      int code = nCode;
      nint lParamLocal = lParam;
      nint wParamLocal = wParam;
      // The next hook is called before the message is inspected. Its result is returned unchanged
      // unless the filter claims the key.
      nint result = Win32.CallNextHookEx(keyHook.Handle, code, wParamLocal, lParamLocal);

      Catcher.Run("HandleLowLevelKeyboardCallback", () =>
      {
        if (code != 0)
          return;

        // 跳过按住不放产生的重复按键（lParam 第 30 位：按键此前已处于按下状态）
        if ((((long)lParamLocal) & PreviousKeyStateFlag) != 0)
          return;

        int vkCode = ((IntPtr)wParamLocal).ToInt32();
        if (keyFilter != null)
        {
          if (keyFilter(vkCode))
            result = new IntPtr(1);
          return;
        }

        if (onKeyDown != null)
          pendingKeyCodes.Enqueue(vkCode);
      });

      return result;
    }

    private void TimerCallback(object state)
    {
      DisplayKeyCode();
    }
  }
}

/*
 * Installs Win32 Windows hooks and WinEvent hooks and wraps every callback so that exceptions are
 * logged and swallowed instead of crossing into unmanaged code. Each successful install is
 * recorded in a handle-keyed dictionary under a lock, together with the wrapped delegate, so that
 * delegate stays reachable while Windows holds its function pointer. UnregisterInternal removes
 * one record and unhooks it with the API matching its kind. Dispose empties the registry once,
 * keeps the remaining tags as a leak snapshot and force-unhooks them. A failed install yields a
 * HookHandle with a zero handle that is never registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.Windows
{
  /// <summary>
  /// 全局自动回收的 Win32 钩子管理器。
  ///
  /// - 单例入口 <see cref="Instance"/>
  /// - 通过 InstallWindowsHook / InstallWinEventHook 安装，返回 <see cref="HookHandle"/>（IDisposable）
  /// - 显式 Dispose() 释放单个钩子；进程退出前通过 Dispose() 清理所有残留
  /// - 回调执行期间的任何异常都被吞掉（仅写 ElsaLogger）——绝不向非托管边界传播
  /// - 注册表操作持锁，线程安全；钩子回调本身仍在钩子线程被调用，业务代码需自行处理线程模型
  /// </summary>
  public sealed class HookManager : IDisposable
  {
    /// <summary>
    /// Created by the static initializer; the internal constructor still allows separate instances
    /// inside the assembly.
    /// </summary>
    private static readonly HookManager Singleton = new();

    private readonly object registryLock = new();
    /// <summary>
    /// Keyed by the native hook handle; every read or write of it happens inside registryLock.
    /// </summary>
    private readonly Dictionary<IntPtr, InstalledHook> hooksByHandle = new();
    /// <summary>
    /// Set once under the lock, so a second Dispose returns immediately.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Empty until the first Dispose, which assigns it after the lock has been released.
    /// </summary>
    private IReadOnlyCollection<string> lastDisposeLeakedTags = Array.Empty<string>();

    internal HookManager()
    {
    }

    /// <summary>全局唯一实例。</summary>
    public static HookManager Instance => Singleton;

    /// <summary>最近一次 <see cref="Dispose"/> 时仍未释放的钩子 tag 快照。</summary>
    internal IReadOnlyCollection<string> LastDisposeLeakedTags => lastDisposeLeakedTags;

    /// <summary>当前仍在向系统注册表持有的钩子数量（仅用于调试 / 单元测试）。</summary>
    internal int ActiveHookCountForTests
    {
      get
      {
        lock (registryLock)
          return hooksByHandle.Count;
      }
    }

    /// <summary>
    /// Resolved on every access, so each log call asks ElsaLogger for a logger named after this
    /// class.
    /// </summary>
    private ILogger Logger => ElsaLogger.Instance.CreateLogger(nameof(HookManager));

    /// <summary>
    /// 强制释放所有剩余钩子，并记录未释放钩子的 tag 快照，便于检测泄漏。重复调用无效果。
    /// </summary>
    public void Dispose()
    {
      List<InstalledHook> snapshot;
      // The registry is copied and cleared under the lock, while the unhook calls run after it is
      // released, so no Win32 release call is made while registryLock is held.
      lock (registryLock)
      {
        if (disposed)
          return;

        disposed = true;
        snapshot = new List<InstalledHook>(hooksByHandle.Values);
        hooksByHandle.Clear();
      }

      // Example: two leftover hooks both tagged KeyEventDetector give a snapshot holding that tag
      // twice; with no leftovers the snapshot is empty.
      lastDisposeLeakedTags = snapshot.Select(hook => hook.OwnerTag).ToArray();

      if (snapshot.Count == 0)
      {
        Logger?.LogInformation("HookManager disposed (no leftover Win32 hooks).");
        return;
      }

      Logger?.LogWarning("HookManager force unhooking {Count} leftover Win32 hooks on dispose...", snapshot.Count);

      foreach (InstalledHook hook in snapshot)
      {
        Logger?.LogWarning("Force unhooking Win32 hook: tag={Tag}, handle={Handle}, kind={Kind}, installedAt={InstalledAt}",
          hook.OwnerTag, hook.Handle.ToInt64(), hook.Kind, hook.InstalledAt);

        // Each unhook is guarded on its own, so one throwing release does not stop the remaining
        // hooks from being released.
        ForceUnhookInternal(hook);
      }
    }

    /// <summary>当前是否存在给定 ownerTag 对应的活跃钩子。</summary>
    internal bool TryGetActiveByTagForInspection(string tag)
    {
      // Ordinal, case-sensitive comparison: "keyeventdetector" does not match "KeyEventDetector".
      lock (registryLock)
        return hooksByHandle.Values.Any(hook => string.Equals(hook.OwnerTag, tag, StringComparison.Ordinal));
    }

    /// <summary>安装 idHook 钩子。</summary>
    public HookHandle InstallWindowsHook(
      int idHook,
      Win32.HookProc proc,
      IntPtr hMod,
      uint threadId,
      string ownerTag)
    {
      // The wrapped delegate, not proc, is handed to Windows and stored in the record, so the
      // exception boundary is both what the system calls and what stays referenced.
      Win32.HookProc safeProc = WrapWithExceptionBoundary(proc, ownerTag);
      IntPtr handle = Win32.SetWindowsHookEx(idHook, safeProc, hMod, threadId);
      return Register(handle, ownerTag, HookKind.WindowsHook, safeProc);
    }

    /// <summary>订阅 WinEvent 事件。</summary>
    public HookHandle InstallWinEventHook(
      uint eventMin,
      uint eventMax,
      IntPtr hmod,
      Win32.WinEventDelegate proc,
      uint idProcess,
      uint idThread,
      uint flags,
      string ownerTag)
    {
      Win32.WinEventDelegate safeProc = WrapWithExceptionBoundary(proc, ownerTag);
      IntPtr handle = Win32.SetWinEventHook(eventMin, eventMax, hmod, safeProc, idProcess, idThread, flags);
      return Register(handle, ownerTag, HookKind.WinEvent, safeProc);
    }

    /// <summary>订阅 WinEvent 事件（Win32.WinEventProc 形态）。</summary>
    public HookHandle InstallWinEventHook(
      uint eventMin,
      uint eventMax,
      IntPtr hmod,
      Win32.WinEventProc proc,
      uint idProcess,
      uint idThread,
      uint flags,
      string ownerTag)
    {
      Win32.WinEventProc safeProc = WrapWithExceptionBoundary(proc, ownerTag);
      IntPtr handle = Win32.SetWinEventHook(eventMin, eventMax, hmod, safeProc, idProcess, idThread, flags);
      return Register(handle, ownerTag, HookKind.WinEvent, safeProc);
    }

    /// <summary>
    /// WinEvent callbacks return nothing, so a thrown exception is only logged and the event is
    /// dropped.
    /// </summary>
    internal Win32.WinEventDelegate WrapWithExceptionBoundary(Win32.WinEventDelegate inner, string ownerTag)
    {
      return (hWinEventHook, eventType, hwnd, idObject, idChild, dwEventThread, dwmsEventTime) =>
      {
        try
        {
          inner(hWinEventHook, eventType, hwnd, idObject, idChild, dwEventThread, dwmsEventTime);
        }
        catch (Exception ex)
        {
          SwallowHookException(ex, ownerTag, "WinEventDelegate");
        }
      };
    }

    /// <summary>WinEventProc 形态的异常边界包装。</summary>
    internal Win32.WinEventProc WrapWithExceptionBoundary(Win32.WinEventProc inner, string ownerTag)
    {
      return (hWinEventHook, eventType, hwnd, idObject, idChild, dwEventThread, dwmsEventTime) =>
      {
        try
        {
          inner(hWinEventHook, eventType, hwnd, idObject, idChild, dwEventThread, dwmsEventTime);
        }
        catch (Exception ex)
        {
          // Logged under the same kind label as the WinEventDelegate wrapper, so the log does not
          // tell the two delegate shapes apart.
          SwallowHookException(ex, ownerTag, "WinEventDelegate");
        }
      };
    }

    internal Win32.HookProc WrapWithExceptionBoundary(Win32.HookProc inner, string ownerTag)
    {
      // 钩子回调**绝对**不能向非托管边界传播异常，否则会拖挂宿主进程（Word / Excel）
      return (nCode, wParam, lParam) =>
      {
        try
        {
          return inner(nCode, wParam, lParam);
        }
        catch (Exception ex)
        {
          SwallowHookException(ex, ownerTag, "HookProc");
          // 钩子回调出错时仍调用 CallNextHookEx 让后续钩子有机会处理本次消息
          return Win32.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }
      };
    }

    private void SwallowHookException(Exception ex, string ownerTag, string kind)
    {
      // 这里**绝不**抛出，即使 ILogger 自身出错也只能静默 - 否则就把原异常二次包成新异常再次拖挂宿主。
      try
      {
        Logger?.LogError(ex, "Win32 hook delegate threw an exception. kind={Kind}, owner={OwnerTag}", kind, ownerTag);
      }
      catch
      {
        // 最后防线：连自检日志都失败时静默
      }
    }

    internal void UnregisterInternal(HookHandle handle)
    {
      // A handle from a failed install was never added to the dictionary, so there is nothing to
      // remove or unhook.
      if (handle.Handle == IntPtr.Zero)
        return;

      InstalledHook hook;
      lock (registryLock)
      {
        // Lookup and removal share one lock. If two callers unregister the same handle, only the
        // one that finds it goes on to unhook; a repeated call returns here.
        if (!hooksByHandle.TryGetValue(handle.Handle, out hook))
          return;

        hooksByHandle.Remove(handle.Handle);
      }

      // Unhooking runs outside the lock. Its Boolean result is only logged, and the record is
      // already gone even when the result is false.
      bool success = Win32Invoke(hook);
      Logger?.LogInformation("Win32 hook unregistered: tag={Tag}, handle={Handle}, kind={Kind}, success={Success}",
        hook.OwnerTag, hook.Handle.ToInt64(), hook.Kind, success);
    }

    private HookHandle Register(IntPtr handle, string ownerTag, HookKind kind, Delegate wrappedCallback)
    {
      // GetLastWin32Error is read here, directly after the install call, before logging or other
      // calls run.
      if (handle == IntPtr.Zero)
      {
        int lastError = Marshal.GetLastWin32Error();
        Logger?.LogWarning(
          "Failed to install Win32 hook. tag={Tag}, kind={Kind}, lastError={LastError}",
          ownerTag, kind, lastError
        );
        // The zero handle lets UnregisterInternal recognise this handle and ignore it.
        return new HookHandle(this, IntPtr.Zero, ownerTag, kind);
      }

      var record = new InstalledHook(handle, ownerTag, kind, DateTime.UtcNow, wrappedCallback);
      lock (registryLock)
      {
        // Indexer assignment overwrites any record already stored under the same handle value
        // instead of throwing.
        hooksByHandle[handle] = record;
      }

      Logger?.LogInformation("Win32 hook registered. tag={Tag}, handle={Handle}, kind={Kind}", ownerTag, handle.ToInt64(), kind);
      return new HookHandle(this, handle, ownerTag, kind);
    }

    /// <summary>
    /// Kind chooses the release API: UnhookWinEvent for WinEvent records, UnhookWindowsHookEx for
    /// every other kind.
    /// </summary>
    private static bool Win32Invoke(InstalledHook hook)
    {
      return hook.Kind == HookKind.WinEvent
        ? Win32.UnhookWinEvent(hook.Handle)
        : Win32.UnhookWindowsHookEx(hook.Handle);
    }

    private void ForceUnhookInternal(InstalledHook hook)
    {
      // Exceptions are caught so Dispose keeps going, and the Boolean result of the release is
      // ignored here.
      try
      {
        Win32Invoke(hook);
      }
      catch (Exception ex)
      {
        Logger?.LogError(ex, "Exception thrown while force unhooking Win32 hook on dispose. tag={Tag}, handle={Handle}",
          hook.OwnerTag, hook.Handle.ToInt64());
      }
    }

    /// <summary>已注册钩子元数据。WrappedCallback 把这个钩子使用的异常边界 delegate 钉在记录上，防止非托管函数指针指向的 delegate 被 GC 回收。</summary>
    private sealed class InstalledHook
    {
      /// <summary>
      /// InstalledAt is passed in as UTC by Register.
      /// </summary>
      public InstalledHook(IntPtr handle, string ownerTag, HookKind kind, DateTime installedAt, Delegate wrappedCallback)
      {
        Handle = handle;
        OwnerTag = ownerTag;
        Kind = kind;
        InstalledAt = installedAt;
        WrappedCallback = wrappedCallback;
      }

      public IntPtr Handle { get; }

      public string OwnerTag { get; }

      public HookKind Kind { get; }

      public DateTime InstalledAt { get; }

      /// <summary>
      /// 已被 <see cref="WrapWithExceptionBoundary(Win32.HookProc, string)"/> 等方法包装的异常边界 delegate。<br/>
      /// Win32 钩子只持有非托管函数指针，托管 GC 看不到对该 delegate 的引用；
      /// 把它钉在记录上，与钩子同生命周期，避免被提前回收后回调访问已释放内存。
      /// </summary>
      public Delegate WrappedCallback { get; }
    }
  }
}

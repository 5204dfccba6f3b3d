using System;

namespace Elsa.Windows
{
  /// <summary>
  /// One hook installed through <see cref="HookManager"/>, which keeps the hook's tag and kind.
  /// Disposing the handle asks the manager to unhook it, once; a failed install gives a handle of
  /// zero, whose disposal does nothing.
  /// </summary>
  public sealed class HookHandle : IDisposable
  {
    private readonly HookManager manager;

    internal HookHandle(HookManager manager, IntPtr handle, string ownerTag, HookKind kind)
    {
      this.manager = manager;
      Handle = handle;
    }

    /// <summary>The hook handle the system returned (HHOOK or HWINEVENTHOOK).</summary>
    public IntPtr Handle { get; }

    public void Dispose()
    {
      manager.UnregisterInternal(this);
    }
  }
}

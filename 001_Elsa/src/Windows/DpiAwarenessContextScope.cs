/*
 * Switches the calling thread's DPI awareness context for the span of a using block and restores
 * the earlier one on Dispose.
 */
using System;

namespace Elsa.Windows
{
  /// <summary>Win32 线程 DPI 上下文临时切换：构造时切到指定 context，<see cref="Dispose"/> 时还原。</summary>
  public readonly struct DpiAwarenessContextScope : IDisposable
  {
    private readonly IntPtr previousContext;

    public DpiAwarenessContextScope(IntPtr newContext)
    {
      previousContext = Win32.SetThreadDpiAwarenessContext(newContext);
    }

    public void Dispose()
    {
      // SetThreadDpiAwarenessContext returns null on failure, and a default-constructed scope also
      // holds zero, so Dispose then leaves the context as it is.
      if (previousContext != IntPtr.Zero)
        Win32.SetThreadDpiAwarenessContext(previousContext);
    }
  }
}

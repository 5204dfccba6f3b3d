using System;
using System.Windows.Forms;

namespace Elsa.Windows
{
  /// <summary>
  /// A Word window's handle given to WinForms as the owner of a form or dialog, so it stays above
  /// that window.
  /// </summary>
  public sealed class WordWindowHandle : IWin32Window
  {
    public WordWindowHandle(IntPtr handle)
    {
      Handle = handle;
    }

    public IntPtr Handle { get; }
  }
}

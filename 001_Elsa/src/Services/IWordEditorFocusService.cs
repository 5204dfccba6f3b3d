/*
 * Answers whether a window handle has focus, and checks focus in response to a window event.
 */
using System;
using Elsa.Windows;
using Microsoft.Office.Interop.Word;
using Microsoft.Extensions.Logging;
using Elsa.Popover;
using System.Drawing;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using System.Windows;
using System.Windows.Controls;
using Elsa.Lib;

namespace Elsa.Services;

public interface IWordEditorFocusService
{
    bool HasFocus(IntPtr hwnd);
    void CheckFocus(WindowEventDetector.WindowEvent e);
}

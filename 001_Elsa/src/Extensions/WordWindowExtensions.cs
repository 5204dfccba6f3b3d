using System.Runtime.InteropServices;
using System.Text;
using Elsa.Windows;
namespace Elsa.Extensions;

using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// Safe reads on Word's application and windows.
/// </summary>
public static class WordWindowExtensions
{
    /// <summary>Window class of Word's document editing pane.</summary>
    private const string EditorWindowClass = "_WwG";

    /// <summary>
    /// True when a document is open, so ActiveDocument and ActiveWindow can be read.
    /// </summary>
    public static bool HasActiveDocument(this Word.Application application)
    {
        try
        {
            return application.Documents.Count > 0;
        }
        catch (COMException)
        {
            return false;
        }
    }

    /// <summary>
    /// The window's handle, or null when Word refuses it (a window being closed).
    /// </summary>
    public static int? TryGetHwnd(this Word.Window window)
    {
        try
        {
            return window.Hwnd;
        }
        catch (COMException)
        {
            return null;
        }
    }

    /// <summary>
    /// The handle of the document editing pane inside the window, or IntPtr.Zero when none is
    /// found.
    /// </summary>
    public static IntPtr GetEditorHandle(this Word.Window window)
    {
        var hwnd = window.TryGetHwnd();
        if (hwnd is null or 0)
        {
            return IntPtr.Zero;
        }

        var editor = IntPtr.Zero;
        var className = new StringBuilder(256);
        Win32.EnumChildWindows(new IntPtr(hwnd.Value), (child, _) =>
        {
            className.Clear();
            Win32.GetClassName(child, className, className.Capacity);
            if (className.ToString() != EditorWindowClass)
            {
                return true;
            }
            editor = child;
            return false;
        }, IntPtr.Zero);
        return editor;
    }
}

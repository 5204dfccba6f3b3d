/*
 * Wraps a Word Application object to read a list count from a command bar control and to fetch the
 * active window, returning 0 or null on failure instead of throwing.
 */
using Elsa.Extensions;
using Elsa.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;
using System;
using System.Runtime.InteropServices;
using Application = Microsoft.Office.Interop.Word.Application;

namespace Elsa.Services.AppAdaptor;

public class AppAdaptor : IAppAdaptor
{
    /// <summary>
    /// The add-in's name, e.g. as the folder of its downloads under %TEMP%.
    /// </summary>
    public const string AppName = "Elsa";

    /// <summary>
    /// Set once in the constructor and checked for null there, so the members below use it
    /// directly.
    /// </summary>
    private readonly Application _application;
    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger<AppAdaptor>();
    public AppAdaptor(Application application)
    {
        _application = application ?? throw new ArgumentNullException(nameof(application));
    }

    public int GetUndoHistoryCount()
    {
        try
        {
            dynamic? undoControl = _application.CommandBars.FindControl(
                Type: Type.Missing,
                Id: 128,
                Tag: Type.Missing,
                Visible: false);

            // When the first search finds nothing, the command bar named Standard is reset, if
            // present, and the same search with Id 128 is repeated once.
            if (undoControl is null)
            {
                _application.CommandBars["Standard"]?.Reset();
                undoControl = _application.CommandBars.FindControl(
                Type: Type.Missing,
                Id: 128,
                Tag: Type.Missing,
                Visible: false);
            }

            if (undoControl is null)
            {
                return 0;
            }

            // ListCount is read through dynamic dispatch, so a missing member or a value that
            // cannot be cast to int fails at run time and gives 0 here.
            try
            {
                return (int)undoControl.ListCount;
            }
            catch
            {
                return 0;
            }
        }
        catch (Exception)
        {
            return 0;
        }
    }
    public Window? TryGetActiveWindow()
    {
        try
        {
            // Returns null before ActiveWindow is read when HasActiveDocument reports no document.
            if (!_application.HasActiveDocument())
            {
                return null;
            }
            return _application.ActiveWindow;
        }
        catch (COMException ex)
        {
            // Only COM and out-of-memory failures are caught here; any other exception reaches the
            // caller.
            _logger?.LogWarning(ex, "Failed to get active window");
            return null;
        }
        catch (OutOfMemoryException ex)
        {
            _logger?.LogWarning(ex, "Failed to get active document");
            return null;
        }
    }
}

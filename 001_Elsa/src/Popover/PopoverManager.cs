using System.Collections.Generic;
using System.Drawing;
using Elsa.Logging;
using Elsa.Popover.Forms;
using Elsa.Services;
using Elsa.Services.HTMLRenderer;
using Microsoft.Extensions.Logging;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Popover;

/// <summary>
/// Opens and closes the popovers of one Word window. A popover opened by the caret
/// (AutoPopoverEventArg) replaces the previous such popover; one opened by a click (a link in a
/// popover, a plugin's own choice) stays until it is closed. Runs on Word's thread. The open
/// windows are held as objects and touched only in the methods that show or close them, so the
/// manager itself can be made where WPF cannot be loaded (Mono).
/// </summary>
public class PopoverManager : IDisposable
{
    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(PopoverManager));
    private readonly Window _window;
    private readonly ViewPortService _viewPortService;
    private readonly List<object> _popovers = new();
    private object? _autoPopover;

    public PopoverManager(Window window, ViewPortService viewPortService)
    {
        _window = window;
        _viewPortService = viewPortService;
    }

    /// <summary>
    /// Renders the popover and shows it at its anchor: above the anchor point (its bottom edge
    /// there) or to its right. Nothing opens when the anchor has no point, or when the same auto
    /// popover (same widget and title at the same point) is already open.
    /// </summary>
    public void NewPopover(IPopoverParams popoverParams, PopoverTextBlockRendererService popoverTextBlockRendererService, PopoverAnchor anchor)
    {
        var point = anchor.getPoint(_window, _viewPortService.DpiFactorSubject.Value, SystemDpi());
        if (point is not { } at)
        {
            return;
        }

        var isAuto = anchor is AutoPopoverEventArg;
        if (isAuto && _autoPopover is PopoverWindow { IsVisible: true } open && open.Params.WidgetId == popoverParams.WidgetId &&
            open.Params.Title == popoverParams.Title && open.Tag is PopoverAnchorPoint shownAt && shownAt == at)
        {
            return;
        }

        if (isAuto)
        {
            CloseAutoPopover();
        }

        var key = Ulid.NewUlid().ToString();
        var content = popoverParams.Render(key, this, popoverTextBlockRendererService);
        var popover = new PopoverWindow(key, popoverParams, content, at.Placement) { Tag = at };
        popover.Left = at.X;
        popover.Top = at.Placement == PopoverPlacement.Above ? at.Y - popover.Height : at.Y;
        popover.Closed += (_, _) =>
        {
            _popovers.Remove(popover);
            if (ReferenceEquals(_autoPopover, popover))
            {
                _autoPopover = null;
            }
        };

        _popovers.Add(popover);
        if (isAuto)
        {
            _autoPopover = popover;
        }

        _logger.LogDebug("Popover {WidgetId} opened at {X},{Y}", popoverParams.WidgetId, at.X, at.Y);
        popover.Show();
    }

    /// <summary>
    /// Closes the popover the caret opened, if one is open.
    /// </summary>
    public void CloseAutoPopover()
    {
        if (_autoPopover != null)
        {
            Close(_autoPopover);
        }
    }

    public void CloseAll()
    {
        foreach (var popover in _popovers.ToArray())
        {
            Close(popover);
        }
    }

    public void Dispose()
    {
        CloseAll();
    }

    private static void Close(object popover) => ((PopoverWindow)popover).Close();

    private static int SystemDpi()
    {
        using var graphics = Graphics.FromHwnd(IntPtr.Zero);
        return (int)graphics.DpiX;
    }
}

/*
 * Holds the inputs for an NG-word popover. Its IPopoverParams.Render builds an
 * NgWordPopoverContent from the title and text block, together with the manager and renderer
 * service supplied by the caller. The widget ID is a fixed constant. The list button config and
 * the size options are only stored and exposed as properties.
 */
using System.Windows.Controls;
using Elsa.Logging;
using Elsa.Popover;
using Elsa.Services.HTMLRenderer;

namespace Elsa.Plugins.LintPlugin;

/// <summary>
/// NGワードポップオーバー コントロールのインスタンスのファクトリークラス
/// </summary>
public class NgWordPopoverParams : IPopoverParams
{
    /// <summary>
    /// Shared by every instance and returned unchanged by WidgetId.
    /// </summary>
    private const string NgWordWidgetId = "ngword_popover";

    private readonly PopoverTextBlock _block;
    private readonly Microsoft.Extensions.Logging.ILogger? _logger =
        ElsaLogger.Instance.CreateLogger(Constants.NgWordLoggerName);

    private readonly PopoverButtonConfig? _openListButtonConfig;
    private readonly ISizeOptions? _sizeOptions;
    private readonly string _title; // ポップオーバーヘッダー部に出てくるもの

    public NgWordPopoverParams(
        string title,
        PopoverButtonConfig? openListButtonConfig,
        PopoverTextBlock block,
	    ISizeOptions? sizeOptions = null)
    {
        _title = title;
        _openListButtonConfig = openListButtonConfig;
        _block = block;
        _sizeOptions = sizeOptions;
    }

    public string Title => _title;

    public string WidgetId => NgWordWidgetId;

    public PopoverButtonConfig? OpenListButtonConfig => _openListButtonConfig;

    public ISizeOptions? SizeOptions => _sizeOptions;
    /// <summary>
    /// Explicit interface implementation, so Render is reachable only through an IPopoverParams
    /// reference, and each call creates a new control instance.
    /// </summary>
    UserControl IPopoverParams.Render(string tabId, PopoverManager popoverManager, PopoverTextBlockRendererService popoverTextBlockRendererService)
    {
        return new NgWordPopoverContent(Title, _block, popoverManager,popoverTextBlockRendererService);
    }
}

using Elsa.ExternalCommand;
using Elsa.Services.AppAdaptor;
using System;
using System.Windows.Controls;
using DisposableBag = System.Collections.Generic.List<System.IDisposable>;

namespace Elsa.Popover;

/// <summary>
/// Popoverのパラメータ。
/// </summary>
public interface IPopoverParams
{
    /// <summary>
    /// Popoverのタイトル。
    /// </summary>
    string Title { get; }

    /// <summary>
    /// webviewのwidget ID。
    /// </summary>
    string WidgetId { get; }

    /// <summary>
    /// Popover内の「一覧を開く」ボタンの設定。不要な場合はnull。
    /// </summary>
    PopoverButtonConfig? OpenListButtonConfig { get; }

    /// <summary>
    /// サイズオプション。nullを指定した場合はデフォルトサイズオプションが使用される。
    /// </summary>
    ISizeOptions? SizeOptions { get; }

    /// <summary>
    /// Popoverを表示する際に呼ばれる。戻り値はPopoverのRootElementにセットされる。
    /// </summary>
    UserControl Render(string popoverKey, PopoverManager popoverManager, Services.HTMLRenderer.PopoverTextBlockRendererService popoverTextBlockRendererService);
}

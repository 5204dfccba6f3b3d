/*
 * Popover body control that fills its rich text block with inlines rendered from the given text
 * block, using the caller's popover manager and renderer service.
 */
using System.Windows.Controls;
using Elsa.Popover;
using Elsa.Services.HTMLRenderer;

namespace Elsa.Plugins.LintPlugin;

/// <summary>
/// NgWordPopoverControl.xaml の相互作用ロジック
/// </summary>
public partial class NgWordPopoverContent
{
    public NgWordPopoverContent(
        string title, //ポップオーバーのヘッダー
        PopoverTextBlock block, //ポップオーバーのヘッダー以外の文章
        PopoverManager popoverManager,
        PopoverTextBlockRendererService popoverTextBlockRendererService)
    {
        // Must run first, because RichTextBlock exists only after the XAML is loaded.
        InitializeComponent();

        RichTextBlock.LineHeight = 1;

        RichTextBlock.Inlines.AddRange(
            PopoverTextBlock.RenderAsInlines(
                block, popoverManager, popoverTextBlockRendererService)
        );
    }
}

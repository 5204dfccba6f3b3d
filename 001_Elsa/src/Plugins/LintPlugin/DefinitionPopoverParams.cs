using System.Windows.Controls;
using Elsa.Popover;
using Elsa.Services.HTMLRenderer;

namespace Elsa.Plugins.LintPlugin;

/// <summary>
/// The popover of a definition: the defined name as its title, and the content that
/// DefinitionPopoverContentViewModel describes, with what the name stands for as its heading and
/// no button (as the NG-word popover has no list button).
/// </summary>
public class DefinitionPopoverParams : IPopoverParams
{
    private const string DefinitionWidgetId = "definition_popover";

    private readonly string _heading;

    public DefinitionPopoverParams(string title, string heading)
    {
        Title = title;
        _heading = heading;
    }

    public string Title { get; }

    public string WidgetId => DefinitionWidgetId;

    public PopoverButtonConfig? OpenListButtonConfig => null;

    public ISizeOptions? SizeOptions => null;

    UserControl IPopoverParams.Render(string popoverKey, PopoverManager popoverManager, PopoverTextBlockRendererService popoverTextBlockRendererService)
        => new DefinitionPopoverContent(new DefinitionPopoverContentViewModel(Title, _heading, null));
}

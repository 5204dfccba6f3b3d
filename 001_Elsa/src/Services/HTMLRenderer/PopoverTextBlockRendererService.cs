namespace Elsa.Services.HTMLRenderer;

/// <summary>
/// Handed with the popover manager to each popover's content (IPopoverParams.Render,
/// PopoverTextBlock.RenderAsInlines), so the links of a popover open further popovers of the same
/// document. It holds nothing yet.
/// </summary>
public class PopoverTextBlockRendererService
{
}

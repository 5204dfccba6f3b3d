namespace Elsa.Overlay;

/// <summary>
/// The popover a plugin keeps under a key (CommentPlugin.FindPopover). No plugin keeps one yet.
/// </summary>
public class PopoverConfig
{
}

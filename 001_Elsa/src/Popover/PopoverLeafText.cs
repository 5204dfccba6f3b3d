using System.Collections.Generic;

namespace Elsa.Popover;

/// <summary>
/// A piece of a popover line.
/// </summary>
public interface IPopoverLeafText
{
    string Text { get; }
}

/// <summary>
/// Plain text.
/// </summary>
public class PopoverPlainText : IPopoverLeafText
{
    public PopoverPlainText(string text)
    {
        Text = text;
    }

    public string Text { get; }
}

/// <summary>
/// A link: a click opens a popover for each of its targets.
/// </summary>
public class PopoverLinkText : IPopoverLeafText
{
    public PopoverLinkText(string text, List<IPopoverParams> links)
    {
        Text = text;
        Links = links;
    }

    public string Text { get; }

    public List<IPopoverParams> Links { get; }
}

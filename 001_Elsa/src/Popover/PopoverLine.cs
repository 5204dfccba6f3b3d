using System.Collections.Generic;

namespace Elsa.Popover;

/// <summary>
/// One line of a popover text: its pieces in order.
/// </summary>
public class PopoverLine
{
    public PopoverLine()
    {
    }

    public PopoverLine(IPopoverLeafText leaf)
    {
        Leaves.Add(leaf);
    }

    public List<IPopoverLeafText> Leaves { get; } = new();

    public void Add(IPopoverLeafText leaf)
    {
        Leaves.Add(leaf);
    }
}

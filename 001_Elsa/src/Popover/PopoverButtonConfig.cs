using System;

namespace Elsa.Popover;

/// <summary>
/// A button at the foot of a popover (for example "open the list"): its label, what a click does,
/// its icon and the widget it reports clicks under.
/// </summary>
public class PopoverButtonConfig
{
    public PopoverButtonConfig(string labelText, Action onClick, string iconKey = "", string widgetId = "")
    {
        LabelText = labelText;
        OnClick = onClick;
        IconKey = iconKey;
        WidgetId = widgetId;
    }

    public string LabelText { get; }

    public Action OnClick { get; }

    public string IconKey { get; }

    public string WidgetId { get; }
}

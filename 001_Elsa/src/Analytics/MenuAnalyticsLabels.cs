namespace Elsa.Analytics;

/// <summary>
/// Labels recorded for clicks on the vertical menu's own buttons (VerticalMenuControl); each value
/// is the member's name. The diff-check label also serves as that button's element id.
/// </summary>
public static class MenuAnalyticsLabels
{
    public const string DiffCheck = "DiffCheck";

    public const string DocumentHistory = "DocumentHistory";

    public const string CommentComposition = "CommentComposition";

    public const string HyperlinkList = "HyperlinkList";
}

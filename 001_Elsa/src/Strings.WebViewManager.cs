namespace Elsa;

/// <summary>
/// Titles of the task panes WebViewManagerService (Services/WebViewManager) opens for forms that
/// have no pane class of their own.
/// </summary>
internal static partial class Strings
{
    public const string CheckTaskPaneTitle = "Check";

    public const string OutlineTaskPaneTitle = "Outline";

    public const string CommentTaskPaneTitle = "Comments";

    public const string HlinkTaskPaneTitle = "Statute links";

    public const string DocumentSearchTaskPaneTitle = "Document search";

    public const string SimilaritySearchTaskPaneTitle = "Similarity search";
}

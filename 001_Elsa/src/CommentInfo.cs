namespace Elsa;

/// <summary>
/// Names of the bookmarks that mark a master comment's span in the document body.
/// </summary>
public static class CommentInfo
{
    /// <summary>
    /// A master comment's bookmark name starts with this (TeamCommentAnchorService lists them by it).
    /// </summary>
    public const string CommentsStartBookmarkPrefix = "CommentsStart_";
}

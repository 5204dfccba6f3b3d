/*
 * With nullable annotations on, a comment list item and a password-list state hold display data.
 * Every string except FailureReason defaults to empty, and FailureReason alone may be null.
 */
#nullable enable
using System.Collections.Generic;

namespace Elsa.Forms.Messages;

public class TeamCommentListItem
{
    public string Id
    {
        get; set;
    } = string.Empty;
    public string AuthorName
    {
        get; set;
    } = string.Empty;
    public string Text
    {
        get; set;
    } = string.Empty;
    public string AnchorText
    {
        get; set;
    } = string.Empty;
    public string UpdatedAt
    {
        get; set;
    } = string.Empty;
    public bool CanDecrypt
    {
        get; set;
    } = false;
    public bool AnchorAlive
    {
        // AnchorAlive has no initializer, so it reads as false when unset.
        get; set;
    }
    public string? FailureReason
    {
        get; set;
    }
}

public class PasswordListStatePayload
{
    public bool Enabled
    {
        get; set;
    } = false;
    /// <summary>
    /// Count is stored separately and is not computed from Items, so the two can differ unless the
    /// sender sets them to match.
    /// </summary>
    public int Count
    {
        get; set;
    } = 0;
    public List<PasswordListItem> Items
    {
        // Items starts as an empty list, so it can be added to without a null check.
        get; set;
    } = new();
}

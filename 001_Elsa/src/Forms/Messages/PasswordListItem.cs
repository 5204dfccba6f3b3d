#nullable enable

namespace Elsa.Forms.Messages;

/// <summary>
/// One saved document password as the password list page shows it (PasswordListStatePayload.Items).
/// The password itself is never sent to the page.
/// </summary>
public class PasswordListItem
{
    /// <summary>
    /// Names the record in a delete request: its kind, save time and path.
    /// </summary>
    public string Id
    {
        get; set;
    } = string.Empty;
    /// <summary>
    /// The path or URL the document had when the password was saved.
    /// </summary>
    public string FilePath
    {
        get; set;
    } = string.Empty;
    public string FileName
    {
        get; set;
    } = string.Empty;
    /// <summary>
    /// "OpenPassword" or "WordProtection".
    /// </summary>
    public string Kind
    {
        get; set;
    } = string.Empty;
    /// <summary>
    /// UTC time of the last save, ISO 8601.
    /// </summary>
    public string UpdatedAt
    {
        get; set;
    } = string.Empty;
}

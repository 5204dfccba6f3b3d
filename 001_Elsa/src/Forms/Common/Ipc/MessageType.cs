namespace Elsa.Forms.Common.Ipc;

/// <summary>
/// Types of the messages the document search form sends its page. The page's own messages are
/// snake_case (request_folder_selection, open_local_document, ...), and these follow that form.
/// </summary>
public sealed class MessageType
{
    public static readonly MessageType RequestFolderSelection = new("request_folder_selection");
    public static readonly MessageType OpenLocalDocument = new("open_local_document");
    public static readonly MessageType DocumentSearchInit = new("document_search_init");
    public static readonly MessageType DocumentSearchResult = new("document_search_result");
    public static readonly MessageType FolderSelectionResult = new("folder_selection_result");

    private MessageType(string value)
    {
        Value = value;
    }

    /// <summary>
    /// The type as it appears in the message's "type" field.
    /// </summary>
    public string Value { get; }

    public override string ToString() => Value;
}

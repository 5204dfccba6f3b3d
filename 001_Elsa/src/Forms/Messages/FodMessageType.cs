namespace Elsa.Forms.Messages;

/// <summary>
/// File and folder dialog requests a page posts; the message's type is the member's name, and the
/// answer's type is that name followed by "_RESPONSE".
/// </summary>
public enum FodMessageType
{
    SELECT_FILES,
    SELECT_FOLDER
}

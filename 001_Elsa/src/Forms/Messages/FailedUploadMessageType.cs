namespace Elsa.Forms.Messages;

/// <summary>
/// What UploaderHost.End answers instead of the upload id when no upload with that id is open
/// (never begun, or already ended).
/// </summary>
public static class FailedUploadMessageType
{
    public const string Type = "FailedUpload";
}

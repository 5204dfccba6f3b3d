/*
 * Holds the fixed strings the SharePoint form's bridge uses to name what happened. Most operations
 * have a matching ...Failed and ...Completed value, while a few values stand alone with only a
 * failure or only a success. The class has no state and no methods, so callers use these constants
 * directly. Because they are const, their text is compiled into each caller, and a changed value
 * takes effect only once every caller is rebuilt.
 */
namespace Elsa.Forms.SharePointForm;

/// <summary>
/// Bridge messages the SharePoint form sends its page, as a message type (BridgeStatus,
/// BridgeError, the ...Completed results) or as the status or error code they carry. Each value is
/// the member's own name.
/// </summary>
public static class EventMessageTypes
{
    /// <summary>
    /// Sign-out has a Completed value but no matching Failed value in this class.
    /// </summary>
    public const string BridgeSignOutCompleted = "BridgeSignOutCompleted";
    public const string BridgeLoginCompleted = "BridgeLoginCompleted";
    public const string BridgeLoginFailed = "BridgeLoginFailed";
    public const string BridgeDocumentLibraryItemsRetrievalFailed = "BridgeDocumentLibraryItemsRetrievalFailed";
    public const string BridgeDocumentLibraryItemsRetrievalCompleted = "BridgeDocumentLibraryItemsRetrievalCompleted";
    public const string BridgeFolderItemsRetrievalCompleted = "BridgeFolderItemsRetrievalCompleted";
    public const string BridgeFolderItemsRetrievalFailed = "BridgeFolderItemsRetrievalFailed";
    public const string BridgeFileDownloadFailed = "BridgeFileDownloadFailed";
    public const string BridgeFileDownloadCompleted = "BridgeFileDownloadCompleted";
    /// <summary>
    /// Opening a downloaded file has only a failure value here and no Completed value, the same as
    /// BridgeDownloadedFileVersionOpenFailed further down.
    /// </summary>
    public const string BridgeDownloadedFileOpenFailed = "BridgeDownloadedFileOpenFailed";
    public const string BridgeFileDeletionFailed = "BridgeFileDeletionFailed";
    public const string BridgeFileDeletionCompleted = "BridgeFileDeletionCompleted";
    /// <summary>
    /// This value has neither a Completed nor a Failed partner, like BridgeInvalidLinkType and
    /// BridgeFileUploadInvalidInput.
    /// </summary>
    public const string BridgeInvalidUpdateInput = "BridgeInvalidUpdateInput";
    public const string BridgeFileUpdateFailed = "BridgeFileUpdateFailed";
    public const string BridgeFileUpdateCompleted = "BridgeFileUpdateCompleted";
    public const string BridgeSearchItemsAdvancedFailed = "BridgeSearchItemsAdvancedFailed";
    public const string BridgeSearchItemsAdvancedCompleted = "BridgeSearchItemsAdvancedCompleted";
    public const string BridgeSiteListRetrievalFailed = "BridgeSiteListRetrievalFailed";
    public const string BridgeSiteListRetrievalCompleted = "BridgeSiteListRetrievalCompleted";
    public const string BridgeFolderCreationFailed = "BridgeFolderCreationFailed";
    public const string BridgeFolderCreationCompleted = "BridgeFolderCreationCompleted";
    public const string BridgeFolderDeletionFailed = "BridgeFolderDeletionFailed";
    public const string BridgeFolderDeletionCompleted = "BridgeFolderDeletionCompleted";
    public const string BridgeFileVersionsRetrievalFailed = "BridgeFileVersionsRetrievalFailed";
    public const string BridgeFileVersionsRetrievalCompleted = "BridgeFileVersionsRetrievalCompleted";
    public const string BridgeFolderUpdateFailed = "BridgeFolderUpdateFailed";
    public const string BridgeFolderUpdateCompleted = "BridgeFolderUpdateCompleted";
    /// <summary>
    /// Current-user retrieval has only a Completed value, with no Failed counterpart in this class.
    /// </summary>
    public const string BridgeCurrentUserRetrievalCompleted = "BridgeCurrentUserRetrievalCompleted";
    public const string BridgeInvalidLinkType = "BridgeInvalidLinkType";
    public const string BridgeSharingLinkCreationFailed = "BridgeSharingLinkCreationFailed";
    public const string BridgeSharingLinkCreationCompleted = "BridgeSharingLinkCreationCompleted";
    public const string BridgeSharingLinkDeletionFailed = "BridgeSharingLinkDeletionFailed";
    public const string BridgeSharingLinkDeletionCompleted = "BridgeSharingLinkDeletionCompleted";
    public const string BridgeFileCheckoutFailed = "BridgeFileCheckoutFailed";
    public const string BridgeFileCheckoutCompleted = "BridgeFileCheckoutCompleted";
    public const string BridgeFileCheckinFailed = "BridgeFileCheckinFailed";
    public const string BridgeFileCheckinCompleted = "BridgeFileCheckinCompleted";
    public const string BridgeFileVersionDownloadFailed = "BridgeFileVersionDownloadFailed";
    public const string BridgeFileVersionDownloadCompleted = "BridgeFileVersionDownloadCompleted";
    public const string BridgeDownloadedFileVersionOpenFailed = "BridgeDownloadedFileVersionOpenFailed";
    public const string BridgeFileUploadInvalidInput = "BridgeFileUploadInvalidInput";
    /// <summary>
    /// These four document values, with BridgeFileUploadInvalidInput just before them, have no
    /// Completed partner. The upload itself has its own pair, BridgeFileUploadFailed and
    /// BridgeFileUploadCompleted, which follows them.
    /// </summary>
    public const string BridgeCannotGetActiveDocument = "BridgeCannotGetActiveDocument";
    public const string BridgeDocumentNotSaved = "BridgeDocumentNotSaved";
    public const string BridgeDocumentNotSupported = "BridgeDocumentNotSupported";
    public const string BridgeDocumentReadFailed = "BridgeDocumentReadFailed";
    public const string BridgeFileUploadFailed = "BridgeFileUploadFailed";
    public const string BridgeFileUploadCompleted = "BridgeFileUploadCompleted";
    /// <summary>
    /// Unlike the values above, these two have no Completed or Failed suffix. Every value must stay
    /// equal to its member name, so renaming a member also means changing its string.
    /// </summary>
    public const string BridgeStatus = "BridgeStatus";
    public const string BridgeError = "BridgeError";
}

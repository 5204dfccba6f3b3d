namespace Elsa.Forms.Messages;

/// <summary>
/// Types of the messages exchanged with the web pages of the Mellatia panes and forms, the license
/// key form and the Box form. The pages are not part of the add-in; each value is the member's
/// own name.
/// </summary>
public static class MessageTypes
{
    // Mellatia task panes and the Mellatia save form.
    public const string MyOrganizationRequestMessage = "MyOrganizationRequestMessage";
    public const string MyOrganizationUpdateMessage = "MyOrganizationUpdateMessage";
    public const string DocumentOrganizationInfo = "DocumentOrganizationInfo";
    public const string AuthToken = "AuthToken";
    public const string RequestFilePath = "RequestFilePath";
    public const string RequestSaveDocumentInMellatia = "RequestSaveDocumentInMellatia";
    public const string SaveFinished = "SaveFinished";

    // The hidden Mellatia form (MellatiaHiddenForm).
    public const string AlivePing = "AlivePing";
    public const string RequestToken = "RequestToken";
    public const string RequestSaveDocument = "RequestSaveDocument";
    public const string ResponseSaveDocument = "ResponseSaveDocument";
    public const string RequestUpdateDocument = "RequestUpdateDocument";
    public const string ResponseUpdateDocument = "ResponseUpdateDocument";
    public const string RequestDocumentChunk = "RequestDocumentChunk";
    public const string ResponseDocumentChunk = "ResponseDocumentChunk";

    // The license key form (LicenseKeyForm).
    public const string LicenseKeyMessage = "LicenseKeyMessage";
    public const string LicenseKeyValidationResultMessage = "LicenseKeyValidationResultMessage";
    public const string CloseDialogMessage = "CloseDialogMessage";

    // The licence management form (LicenseKeyManagementForm).
    public const string LicenseManagementDataMessage = "LicenseManagementDataMessage";
    public const string ClearLicenseKeyMessage = "ClearLicenseKeyMessage";

    // The Box form (BoxForm).
    public const string ShowMessagebox = "ShowMessagebox";
    public const string RetrieveToken = "RetrieveToken";
    public const string GetFileExtension = "GetFileExtension";
    public const string ChatGPTCorrection = "ChatGPTCorrection";
    public const string LockItem = "LockItem";
    public const string SaveToBox = "SaveToBox";
    public const string UnlockFileAndHome = "UnlockFileAndHome";
    public const string CloseChannelWithoutSaving = "CloseChannelWithoutSaving";
    public const string OpenedBoxFileChange = "OpenedBoxFileChange";
    public const string GotoCorWhiteboardView = "GotoCorWhiteboardView";
    public const string OpenWordFile = "OpenWordFile";
    public const string GarratiaNewSession = "GarratiaNewSession";
    public const string OpenBoxFile = "OpenBoxFile";
    public const string SaveAsBoxFile = "SaveAsBoxFile";
    public const string ReloadBoxFile = "ReloadBoxFile";
    public const string UpdateReviewFile = "UpdateReviewFile";
}

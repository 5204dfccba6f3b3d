namespace Elsa.Forms.SharePointForm;

/// <summary>
/// Commands the SharePoint page posts to its form (SharePointForm.MessageReceived). The page is
/// not part of the add-in; each value is the member's own name.
/// </summary>
public static class WebViewEvent
{
    /// <summary>
    /// The page is outside the add-in and posts these strings. Changing a value here breaks the
    /// match with what it sends, so values stay equal to member names.
    /// </summary>
    public const string CloseEvent = "CloseEvent";
    public const string GetLoginStatus = "GetLoginStatus";
    public const string Login = "Login";
    public const string SignOut = "SignOut";
    public const string GetDocumentLibraryItems = "GetDocumentLibraryItems";
    public const string GetSiteList = "GetSiteList";
    public const string GetFolderItems = "GetFolderItems";
    public const string DownloadFile = "DownloadFile";
    public const string DeleteFile = "DeleteFile";
    public const string DeleteFolder = "DeleteFolder";
    public const string GetFileVersion = "GetFileVersion";
    public const string CreateFolder = "CreateFolder";
    public const string UploadFile = "UploadFile";
    public const string CreateSharingLink = "CreateSharingLink";
    public const string DeleteSharingLink = "DeleteSharingLink";
    public const string UpdateFolder = "UpdateFolder";
    public const string UpdateFile = "UpdateFile";
    public const string GetCurrentUser = "GetCurrentUser";
    public const string CheckoutFile = "CheckoutFile";
    public const string CheckinFile = "CheckinFile";
    public const string DownloadFileVersion = "DownloadFileVersion";
    public const string SearchItemsAdvanced = "SearchItemsAdvanced";
}

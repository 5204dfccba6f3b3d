namespace Elsa.Core.Resources;

/// <summary>
/// Names of the files and manifest resources the add-in reads, and a few texts of the Box pane.
/// </summary>
public static class Resources
{
    /// <summary>
    /// Manifest resource name of the ribbon XML that <c>Ribbon.GetCustomUI</c> returns.
    /// </summary>
    public const string RibbonResourceName = "Elsa.Ribbon.xml";

    /// <summary>
    /// Manifest resource name of the user manual that the manual button copies to a temporary
    /// file and opens.
    /// </summary>
    public const string PdfFileName = "Elsa.Manual.pdf";

    public const string urlAiLegalMarketplace = "http://127.0.0.1/marketplace";

    /// <summary>
    /// Page files of the similarity-search pane, looked up in the add-in's folder.
    /// </summary>
    public const string UiQuery_html = "UiQuery.html";

    public const string UiQuery_LAW_GUE_html = "UiQuery_LAW_GUE.html";

    public const string BoxIntegrate = "Box";

    /// <summary>
    /// Followed by the RFC id in parentheses in the Box pane's title.
    /// </summary>
    public const string BoxIntegratePrefix = "Box ";

    public const string FileOpenFailed = "The file could not be opened.";

    public const string box_task_pane_title = "Box";

    /// <summary>
    /// Log texts of the Box pane's lock and folder listing (BoxForm.LockAndListing.cs).
    /// </summary>
    public const string successfully_locked_box_file = "Box file {FileId} locked for {UserName}";

    public const string box_file_already_locked = "Box file {FileId} is already locked by {LockerName}";

    public const string unknown_user = "unknown user";

    public const string failed_to_lock_box_file = "Box file {FileId} could not be locked";

    public const string box_shared_folder_not_found_or_access_denied = "Box folder {FolderId} was not found or access was denied";
}

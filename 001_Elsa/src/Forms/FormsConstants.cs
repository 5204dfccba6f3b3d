namespace Elsa.Forms;

/// <summary>
/// Page entries, message types and texts of the revision-author change pane
/// (RevisionAuthorChange/RevisionAuthorChangeForm).
/// </summary>
public static class FormsConstants
{
    public const string CHANGE_REVISION_AUTHOR_TASK_PANE_TEXT = "Change revision author";

    /// <summary>
    /// Catcher name of the pane's start-up.
    /// </summary>
    public const string exceptionCatcherName = "RevisionAuthorChangeForm";

    /// <summary>
    /// Page entries, relative to the add-in's web folder; the second for Mellatia mode.
    /// </summary>
    public const string REVISION_AUTHOR_CHANGE_BUNDLE_ENTRY = "revision-author-change/index.html";

    public const string REVISION_AUTHOR_CHANGE_BUNDLE_ENTRY_REMOTE = "revision-author-change/auth/index.html";

    /// <summary>
    /// The front-end folder beside the assembly, used with a debugger attached.
    /// </summary>
    public const string frontEndFolderName = "frontend";

    // Message types: from the page, then to the page.
    public const string taskPaneMessageTypeClosePanel = "closePanel";

    public const string getRevisionAuthorsMessageType = "getRevisionAuthors";

    public const string refreshRevisionAuthorsMessageType = "refreshRevisionAuthors";

    public const string changeRevisionAuthorMessageType = "changeRevisionAuthor";

    public const string revisionAuthorsMessageType = "revisionAuthors";

    public const string changeRevisionAuthorStatusMessageType = "changeRevisionAuthorStatus";

    public const string conflictsAppliedMessageType = "conflictsApplied";

    /// <summary>
    /// Word's error number for "the document is not tracking changes" (HRESULT 0x800A11FD), and a
    /// word of its message; a COM error whose message holds both is taken as that error.
    /// </summary>
    public const int documentNotTrackChanges = 4605;

    public const string trackingNotEnabledErrorKeyword = "track";

    // Texts sent to the page and shown in the toast.
    public const string changeRevisionAuthorParseFailed = "The request could not be read.";

    public const string changeRevisionAuthorNoTarget = "Choose the authors to change.";

    public const string changeRevisionAuthorNoNewAuthor = "Enter the new author name.";

    public const string changeRevisionAuthorNoChange = "No revision was changed.";

    /// <summary>
    /// {0} is the number of revisions changed.
    /// </summary>
    public const string changeRevisionAuthorSuccess = "Changed the author of {0} revisions.";

    public const string changeRevisionAuthorNotRevision = "The document is not tracking changes.";

    public const string changeRevisionAuthorFailedPrefix = "Changing the author failed: ";

    public const string changeRevisionAuthorToastSuccess = "The revision author was changed.";

    public const string changeRevisionAuthorToastFailed = "The revision author could not be changed.";

    // Log texts.
    public const string changeRevisionAuthorNotRevisionException = "Change revision author: the document is not tracking changes";

    public const string changeRevisionAuthorExceptionOccurred = "Change revision author failed";

    public const string changeRevisionAuthorSelectionNormalized = "Selection moved from the comments pane to the main document";

    public const string changeRevisionAuthorReadSelectionFailed = "Could not read the selection's story";

    public const string changeRevisionAuthorActivateMainFailed = "Could not activate the main document";

    public const string changeRevisionAuthorTypedParseFailed = "Typed parse of the change request failed";

    public const string changeRevisionAuthorMissingPayload = "The change request has no payload object";

    public const string changeRevisionAuthorJObjectParseFailed = "Parse of the change request failed";

    public const string changeRevisionAuthorConflictTypedFailed = "Typed parse of the conflict decisions failed";

    public const string changeRevisionAuthorConflictJObjectFailed = "Parse of the conflict decisions failed";
}

namespace Elsa.Forms.Messages;

/// <summary>
/// Names on the wire between the similarity search form and its page: the types of the answers it
/// sends, the error codes they carry, and the index scopes a wipe request names. The page's own
/// message types are SCREAMING_SNAKE_CASE (INIT, RUN_SEARCH, CONFIG_SAVED, ...), and these follow
/// that form.
/// </summary>
public static class IpcMessageTypes
{
    // Answer types.
    public const string SimilarResult = "SIMILAR_RESULT";
    public const string SearchResult = "SEARCH_RESULT";
    public const string WipeIndexResult = "WIPE_INDEX_RESULT";
    public const string UiParameters = "UI_PARAMETERS";
    public const string Status = "STATUS";
    public const string BoxAuthStatusResult = "BOX_AUTH_STATUS_RESULT";
    public const string BoxAccessTokenResult = "BOX_ACCESS_TOKEN_RESULT";
    public const string BoxListFolderResult = "BOX_LIST_FOLDER_RESULT";

    // Error codes.
    public const string SidecarUnavailable = "SIDECAR_UNAVAILABLE";
    public const string DocumentUnavailable = "DOCUMENT_UNAVAILABLE";
    public const string CannotReadDocument = "CANNOT_READ_DOCUMENT";
    public const string DocumentEmpty = "DOCUMENT_EMPTY";
    public const string BadUpstreamResponse = "BAD_UPSTREAM_RESPONSE";
    public const string ConfigMissing = "CONFIG_MISSING";
    public const string NoCredentials = "NO_CREDENTIALS";
    public const string BoxAuthError = "BOX_AUTH_ERROR";
    public const string BoxNotSignedIn = "BOX_NOT_SIGNED_IN";
    public const string BoxApiError = "BOX_API_ERROR";

    // Scopes of WIPE_INDEX: the whole index, or the documents only.
    public const string ScopeAll = "ALL";
    public const string ScopeDocuments = "DOCUMENTS";
}

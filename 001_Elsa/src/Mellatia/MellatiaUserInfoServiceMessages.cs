// MellatiaUserInfoService reads its log texts by their bare names.
global using static Elsa.Mellatia.MellatiaUserInfoServiceMessages;

namespace Elsa.Mellatia;

/// <summary>
/// Log texts of MellatiaUserInfoService; {0}, {1} are string.Format arguments.
/// </summary>
internal static class MellatiaUserInfoServiceMessages
{
    public const string MellatiaUserInfoService_DisposeAsync_Error = "The user info refresh failed while the service was disposed";

    /// <summary>
    /// {0} is the attempt number and {1} the total, e.g. "attempt 2 of 3".
    /// </summary>
    public const string MellatiaUserInfoService_FetchCurrentUserWithRetryAsync_RequestCurrentUserAttempt = "Requesting the current user, attempt {0} of {1}";

    public const string MellatiaUserInfoService_FetchCurrentUserWithRetryAsync_RequestCurrentUserNullRetrying = "No current user on attempt {0}; retrying";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_NoFallbackViewerFetcherAvailable = "No user info source is available; the current user is cleared";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_Skipped_RequestCurrentUser = "Not in Mellatia sign-in mode: the user comes from the fallback source";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_FallbackViewerNull = "The fallback source returned no user";

    /// <summary>
    /// This text is identical to FallbackViewerFetcherReceived, so the log cannot tell these two
    /// paths apart. {0} is the user and {1} the organization count.
    /// </summary>
    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_FallbackViewerReceived = "User {0} with {1} organization(s) received from the fallback source";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_Refreshing_Started = "Refreshing the current user";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_ViewerNull = "The user service returned no user";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_TryingFallbackViewerFetcher_Mellatia = "Trying the fallback source for the user";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_FallbackViewerFetcherNull = "The fallback source returned no user either";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_FallbackViewerFetcherReceived = "User {0} with {1} organization(s) received from the fallback source";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_ViewerReceived = "User {0} with {1} organization(s) received";

    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_Refreshing_Canceled = "The user refresh was cancelled";

    /// <summary>
    /// Like NoFallbackViewerFetcherAvailable, this reports that the current user was cleared, not
    /// merely left unchanged.
    /// </summary>
    public const string MellatiaUserInfoService_RefreshCurrentUserInternalAsync_Refreshing_Error = "The user refresh failed; the current user is cleared";
}

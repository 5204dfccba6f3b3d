namespace Elsa.Forms.DocumentSearchForm
{
    /// <summary>
    /// The status of a document_search_result payload.
    /// </summary>
    public static class AppSettingsKeys
    {
        public const string Ok = "ok";

        public const string Ng = "ng";
    }

    /// <summary>
    /// Error codes (errorCode) and texts (errorMessage) of a failed search's reply.
    /// </summary>
    public static class Errors
    {
        // Codes.
        public const string InvalidRequest = "invalid_request";
        public const string Cancelled = "cancelled";
        public const string SearchFailed = "search_failed";

        // Texts.
        public const string InvalidCondition = "The search condition is missing.";
        public const string KeywordRequired = "A keyword is required.";
        public const string SearchCancelled = "The search was cancelled.";
        public const string RgoCallFailed = "The search server did not answer.";
    }

    /// <summary>
    /// Names under which the form's work is traced by ExceptionCatcher.
    /// </summary>
    public static class ErrorMessage
    {
        public const string ExecuteMessageDispatcher = "ExecuteMessageDispatcher";
    }
}

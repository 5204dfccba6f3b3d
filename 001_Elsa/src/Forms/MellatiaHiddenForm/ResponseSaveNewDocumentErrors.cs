/*
 * Turns a server error_type string into a typed exception so callers can catch either the specific
 * type or the shared abstract base. There are two factories: the SaveNewDocument one knows six
 * codes and the UpdateDocument one knows five. Each factory returns the exception rather than
 * throwing it. Every message goes through ResponseErrorMessage.Build, which uses a fixed default
 * text when the server message is blank and appends any details on a new line.
 */
using System;

namespace Elsa.Forms.MellatiaHiddenForm
{
    /// <summary>
    /// Base exception for SaveNewDocument errors
    /// </summary>
    public abstract class ResponseSaveNewDocumentException : Exception
    {
        /// <summary>
        /// The constructor is protected, so only subclasses can create this type, and the message
        /// is passed to Exception unchanged.
        /// </summary>
        protected ResponseSaveNewDocumentException(string message) : base(message) { }
    }

    /// <summary>
    /// Network error
    /// </summary>
    public class NetworkErrorException : ResponseSaveNewDocumentException
    {
        public NetworkErrorException(string message) : base(message) { }
    }

    /// <summary>
    /// Article comment exceeds length limit
    /// </summary>
    public class ArticleCommentLengthErrorException : ResponseSaveNewDocumentException
    {
        public ArticleCommentLengthErrorException(string message) : base(message) { }
    }

    /// <summary>
    /// Access forbidden (read-only document)
    /// </summary>
    public class ForbiddenErrorException : ResponseSaveNewDocumentException
    {
        public ForbiddenErrorException(string message) : base(message) { }
    }

    /// <summary>
    /// Filename exceeds character limit
    /// </summary>
    public class FilenameLimitationErrorException : ResponseSaveNewDocumentException
    {
        public FilenameLimitationErrorException(string message) : base(message) { }
    }

    /// <summary>
    /// Document count exceeds plan limit
    /// </summary>
    public class DocumentNumLimitForPlanErrorException : ResponseSaveNewDocumentException
    {
        public DocumentNumLimitForPlanErrorException(string message) : base(message) { }
    }

    /// <summary>
    /// File format not supported or incorrect
    /// </summary>
    public class UnknownFormatOrProtectedErrorException : ResponseSaveNewDocumentException
    {
        public UnknownFormatOrProtectedErrorException(string message) : base(message) { }
    }

    /// <summary>
    /// Unexpected error
    /// </summary>
    public class UnknownErrorException : ResponseSaveNewDocumentException
    {
        public UnknownErrorException(string message) : base(message) { }
    }

    /// <summary>
    /// Factory for creating typed exceptions from error_type string
    /// </summary>
    public static class ResponseSaveNewDocumentErrorFactory
    {
        /// <summary>
        /// The match is an exact, case-sensitive string comparison, and a null or unrecognised
        /// errorType falls to the discard arm. For example, Create("forbidden_error", "", "id=3")
        /// yields a ForbiddenErrorException whose message is "You do not have permission to edit
        /// this document.\nid=3".
        /// </summary>
        public static Exception Create(string errorType, string message, string details = null)
        {
            // Every arm passes the constant that matches its exception type as the fallback, so a
            // blank server message still gives a readable text.
            return errorType switch
            {
                "network_error" => new NetworkErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.NetworkError, details)),
                "article_comment_length_error" => new ArticleCommentLengthErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.ArticleCommentLengthError, details)),
                "forbidden_error" => new ForbiddenErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.ForbiddenError, details)),
                "filename_limitation_error" => new FilenameLimitationErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.FilenameLimitationError, details)),
                "document_num_limit_for_plan_error" => new DocumentNumLimitForPlanErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.DocumentNumLimitForPlanError, details)),
                "unknown_format_or_protected_error" => new UnknownFormatOrProtectedErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.UnknownFormatOrProtectedError, details)),
                _ => new UnknownErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.UnknownError, details))
            };
        }
    }

    /// <summary>
    /// Factory for creating typed exceptions for UpdateDocument errors
    /// </summary>
    public static class ResponseUpdateDocumentErrorFactory
    {
        /// <summary>
        /// This mapping has no arm for document_num_limit_for_plan_error, so that code becomes an
        /// UnknownErrorException with the generic default text.
        /// </summary>
        public static Exception Create(string errorType, string message, string details = null)
        {
            return errorType switch
            {
                "network_error" => new NetworkErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.NetworkError, details)),
                "article_comment_length_error" => new ArticleCommentLengthErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.ArticleCommentLengthError, details)),
                "forbidden_error" => new ForbiddenErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.ForbiddenError, details)),
                "filename_limitation_error" => new FilenameLimitationErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.FilenameLimitationError, details)),
                "unknown_format_or_protected_error" => new UnknownFormatOrProtectedErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.UnknownFormatOrProtectedError, details)),
                _ => new UnknownErrorException(ResponseErrorMessage.Build(message, ResponseErrorMessage.UnknownError, details))
            };
        }
    }

    /// <summary>
    /// Builds the exception message, falling back to a default text when no message is given
    /// </summary>
    internal static class ResponseErrorMessage
    {
        /// <summary>
        /// These texts are used only when the server message is null, empty or whitespace.
        /// </summary>
        internal const string NetworkError = "A network error occurred.";
        internal const string ArticleCommentLengthError = "The article comment is too long.";
        internal const string ForbiddenError = "You do not have permission to edit this document.";
        internal const string FilenameLimitationError = "The file name is too long.";
        internal const string DocumentNumLimitForPlanError = "The number of documents exceeds the limit of your plan.";
        internal const string UnknownFormatOrProtectedError = "The file format is not supported or the file is protected.";
        internal const string UnknownError = "An unexpected error occurred.";

        /// <summary>
        /// The message and details are both optional, but fallback is expected to be non-blank
        /// because it becomes the whole text when the message is missing.
        /// </summary>
        internal static string Build(string message, string fallback, string details)
        {
            // A whitespace-only message counts as missing, so "  " is replaced by the fallback.
            var text = string.IsNullOrWhiteSpace(message) ? fallback : message;
            // Details that are null or whitespace add nothing, so Build("Too long", fallback,
            // null) returns just "Too long".
            return string.IsNullOrWhiteSpace(details) ? text : $"{text}\n{details}";
        }
    }
}

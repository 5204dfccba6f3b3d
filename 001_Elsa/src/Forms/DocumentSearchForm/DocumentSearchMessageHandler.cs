/*
 * Declares the JSON shapes of the messages the document search form exchanges over IPC, with
 * Newtonsoft attributes fixing each camelCase key regardless of the C# property name. Each class
 * carrying a type field sets it in its constructor from MessageType, so a freshly built instance
 * already has its discriminator when serialized. SearchCondition is reused by the save message and
 * the init payload, and FolderInfo by the condition's folder lists and the folder selection
 * result. A messageId sits inside the folder request's payload but at the top level of both result
 * messages, so code that pairs requests with replies must read it from different places.
 */
using System.Collections.Generic;
using Elsa.Forms.Common.Ipc;
using Newtonsoft.Json;

namespace Elsa.Forms.DocumentSearchForm
{
    /// <summary>
    /// The long? and bool? fields keep a missing or null JSON value apart from 0 or false, so
    /// readers must handle null rather than assume a default.
    /// </summary>
    public class SearchCondition
    {
        [JsonProperty("keyword")]
        public string Keyword { get; set; }

        [JsonProperty("excludeKeyword")]
        public string ExcludeKeyword { get; set; }

        [JsonProperty("lastUpdatedAfter")]
        public long? LastUpdatedAfter { get; set; }

        [JsonProperty("fileTypes")]
        public string[] FileTypes { get; set; }

        [JsonProperty("targetFolders")]
        public FolderInfo[] TargetFolders { get; set; }

        [JsonProperty("excludedFolders")]
        public FolderInfo[] ExcludedFolders { get; set; }

        [JsonProperty("sortOption")]
        public string SortOption { get; set; }

        [JsonProperty("skipHidden")]
        public bool? SkipHidden { get; set; }
    }

    #region Save Search Conditions

    /// <summary>
    /// Unlike the other messages this class has no type field or constructor, so only the payload
    /// is mapped.
    /// </summary>
    public class SaveSearchConditionsMessage
    {
        [JsonProperty("payload")]
        public SearchCondition Payload { get; set; }
    }

    #endregion

    #region Request Folder Selection

    public class RequestFolderSelectionMessage
    {
        /// <summary>
        /// Json.NET calls this constructor before applying JSON values, so an incoming "type" key
        /// overwrites the preset value and a missing one leaves it in place.
        /// </summary>
        public RequestFolderSelectionMessage()
        {
            Type = MessageType.RequestFolderSelection.Value;
        }

        /// <summary>
        /// The setter is public, so a caller can replace the preset discriminator before sending.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("payload")]
        public RequestFolderSelectionPayload Payload { get; set; }
    }

    public class RequestFolderSelectionPayload
    {
        /// <summary>
        /// Nullable, so a request can omit it; here it lives in the payload, not beside type.
        /// </summary>
        [JsonProperty("messageId")]
        public int? MessageId { get; set; }

        [JsonProperty("targetType")]
        public string TargetType { get; set; }
    }

    #endregion

    #region Open Local Document

    public class OpenLocalDocumentMessage
    {
        public OpenLocalDocumentMessage()
        {
            Type = MessageType.OpenLocalDocument.Value;
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("payload")]
        public OpenLocalDocumentPayload Payload { get; set; }
    }

    public class OpenLocalDocumentPayload
    {
        /// <summary>
        /// The JSON key is all lowercase "filepath", the same key DocumentInfo uses for its path.
        /// </summary>
        [JsonProperty("filepath")]
        public string Filepath { get; set; }
    }

    #endregion

    #region Document Search Init

    public class DocumentSearchInitMessage
    {
        public DocumentSearchInitMessage()
        {
            Type = MessageType.DocumentSearchInit.Value;
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("payload")]
        public DocumentSearchInitPayload Payload { get; set; }
    }

    public class DocumentSearchInitPayload
    {
        [JsonProperty("savedCondition")]
        public SearchCondition SavedCondition { get; set; }
    }

    #endregion

    #region Folder Info (common for targetFolders/excludedFolders)

    public class FolderInfo
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
    }

    #endregion

    #region Document Search Result

    public class DocumentSearchResultMessage
    {
        public DocumentSearchResultMessage()
        {
            Type = MessageType.DocumentSearchResult.Value;
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Carried beside type rather than inside the payload, unlike the folder selection request.
        /// </summary>
        [JsonProperty("messageId")]
        public int? MessageId { get; set; }

        [JsonProperty("payload")]
        public DocumentSearchResultPayload Payload { get; set; }
    }

    /// <summary>
    /// Both the success and failure outcomes share this shape, with the error fields and the
    /// document fields all nullable.
    /// </summary>
    public class DocumentSearchResultPayload
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("documents")]
        public List<DocumentInfo> Documents { get; set; }

        /// <summary>
        /// Sent as its own value rather than computed from Documents, so it need not equal the
        /// list's length.
        /// </summary>
        [JsonProperty("totalCount")]
        public int? TotalCount { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }

    public class DocumentInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("filename")]
        public string Filename { get; set; }

        [JsonProperty("filepath")]
        public string Filepath { get; set; }

        [JsonProperty("matchedLine")]
        public string MatchedLine { get; set; }

        [JsonProperty("updatedAt")]
        public long? UpdatedAt { get; set; }
    }

    #endregion

    #region Folder Selection Result

    public class FolderSelectionResultMessage
    {
        public FolderSelectionResultMessage()
        {
            Type = MessageType.FolderSelectionResult.Value;
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// The same top-level placement as in DocumentSearchResultMessage.
        /// </summary>
        [JsonProperty("messageId")]
        public int? MessageId { get; set; }

        [JsonProperty("payload")]
        public FolderSelectionResultPayload Payload { get; set; }
    }

    public class FolderSelectionResultPayload
    {
        /// <summary>
        /// A plain string echoing the request payload's targetType, so no set of allowed values is
        /// enforced here.
        /// </summary>
        [JsonProperty("targetType")]
        public string TargetType { get; set; }

        [JsonProperty("selectedFolder")]
        public FolderInfo SelectedFolder { get; set; }
    }

    #endregion
}

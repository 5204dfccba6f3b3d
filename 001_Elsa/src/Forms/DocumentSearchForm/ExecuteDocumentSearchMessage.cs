using Newtonsoft.Json;

namespace Elsa.Forms.DocumentSearchForm
{
    /// <summary>
    /// The page's execute_search request: {"type", "payload": {"messageId", "condition"}}.
    /// </summary>
    public class ExecuteDocumentSearchMessage
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("payload")]
        public ExecuteDocumentSearchPayload Payload { get; set; }
    }

    public class ExecuteDocumentSearchPayload
    {
        /// <summary>
        /// Echoed on the reply so the page can match it.
        /// </summary>
        [JsonProperty("messageId")]
        public int? MessageId { get; set; }

        [JsonProperty("condition")]
        public SearchCondition Condition { get; set; }
    }
}

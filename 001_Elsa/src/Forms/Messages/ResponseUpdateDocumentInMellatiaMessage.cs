using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Forms.Messages
{
    /// <summary>
    /// Message for ResponseUpdateDocumentInMellatiaMessage.
    /// </summary>
    [DataContract]
    [JsonObject(ItemRequired = Required.AllowNull)]
    [ExcludeFromCodeCoverage]
    public class ResponseUpdateDocumentInMellatiaMessage : IBaseMessageType
    {
        /// <summary>
        /// As in the save response, "type" may be absent on input and then stays empty, while every
        /// other member must be present, with null allowed.
        /// </summary>
        [DataMember(Name = "type")]
        [JsonProperty(Required = Required.Default)]
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// No constructor is declared, so the implicit parameterless one is used and the object is
        /// filled only through properties.
        /// </summary>
        private JToken? payload;

        /// <summary>
        /// Payload to be sent to client about the update document response.
        /// </summary>
        [DataMember]
        [JsonProperty]
        public JToken? Payload
        {
            get
            {
                return this.payload;
            }

            // HasError and Error are independent of this setter; nothing here ties a set payload
            // to a cleared error.
            set
            {
                this.payload = value;
            }
        }

        /// <summary>
        /// Boolean check for whether the Error object will be set.
        /// </summary>
        [DataMember]
        [JsonProperty]
        public bool? HasError { get; set; }

        /// <summary>
        /// Error message to be sent to client.
        /// </summary>
        [DataMember]
        [JsonProperty]
        public ResponseUpdateDocumentInMellatiaMessageError? Error { get; set; }
    }

    /// <summary>
    /// Contains information about an error that occurs while attempting to update a document in Mellatia.
    /// </summary>
    [DataContract]
    [JsonObject(ItemRequired = Required.AllowNull)]
    [ExcludeFromCodeCoverage]
    public class ResponseUpdateDocumentInMellatiaMessageError
    {
        /// <summary>
        /// Gets or sets the type of error that occurred.
        /// </summary>
        [DataMember]
        [JsonProperty]
        public string? Type { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DataMember]
        [JsonProperty]
        public string? Message { get; set; }
    }
}

using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Forms.Messages
{
    /// <summary>
    /// Payload for ResponseSaveDocumentInMellatiaMessage.
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class ResponseSaveDocumentInMellatiaMessagePayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseSaveDocumentInMellatiaMessagePayload"/> class.
        /// </summary>
        /// <param name="viewerId">The viewer ID.</param>
        /// <param name="documentId">The document ID.</param>
        public ResponseSaveDocumentInMellatiaMessagePayload(string viewerId, string documentId)
        {
            // There is no parameterless constructor, so Json.NET can only build this class through
            // these parameters, matching viewerId and documentId to the properties by name.
            this.ViewerId = viewerId;
            this.DocumentId = documentId;
        }

        /// <summary>
        /// Gets or sets the viewer ID.
        /// </summary>
        [DataMember]
        public string ViewerId { get; set; }

        /// <summary>
        /// Gets or sets the document ID.
        /// </summary>
        [DataMember]
        public string DocumentId { get; set; }
    }

    /// <summary>
    /// Message for ResponseSaveDocumentInMellatiaMessage.
    /// </summary>
    [DataContract]
    [JsonObject(ItemRequired = Required.AllowNull)]
    [ExcludeFromCodeCoverage]
    public class ResponseSaveDocumentInMellatiaMessage : IBaseMessageType
    {
        /// <summary>
        /// Payload is kept as a raw JToken, so any JSON shape passes through without a fixed class;
        /// null is allowed.
        /// </summary>
        private JToken? payload;

        /// <summary>
        /// The class makes every member required but nullable. This override lets "type" be missing
        /// on input, leaving the empty-string default.
        /// </summary>
        [DataMember(Name = "type")]
        [JsonProperty(Required = Required.Default)]
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseSaveDocumentInMellatiaMessage"/> class.
        /// </summary>
        public ResponseSaveDocumentInMellatiaMessage()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseSaveDocumentInMellatiaMessage"/> class with specified payload and type.
        /// </summary>
        /// <param name="payload">The payload to include in the message.</param>
        /// <param name="type">The type of the message.</param>
        public ResponseSaveDocumentInMellatiaMessage(JToken? payload, string type)
        {
            // Either argument may be null; nothing is checked, and HasError and Error stay null
            // until set.
            this.payload = payload;
            this.Type = type;
        }

        /// <summary>
        /// Payload to be sent to client about the save document response.
        /// </summary>
        [DataMember]
        [JsonProperty]
        public JToken? Payload
        {
            // On input, Payload, HasError and Error must each appear as keys, though their values
            // may be null, or Json.NET rejects the message.
            get
            {
                return this.payload;
            }

            // Plain assignment; HasError and Error are not touched here, so keeping them
            // consistent with the payload is left to the caller.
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
        public ResponseSaveDocumentInMellatiaMessageError? Error { get; set; }
    }

    /// <summary>
    /// Contains information about an error that occurs while attempting to save a document in Mellatia.
    /// </summary>
    [DataContract]
    [JsonObject(ItemRequired = Required.AllowNull)]
    [ExcludeFromCodeCoverage]
    public class ResponseSaveDocumentInMellatiaMessageError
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

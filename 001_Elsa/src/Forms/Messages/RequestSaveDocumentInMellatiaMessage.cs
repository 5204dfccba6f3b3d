/*
 * Pairs a type string with a payload naming a document and a project; both classes are data
 * contracts.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elsa.Forms.Messages
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class RequestSaveDocumentInMellatiaMessagePayload
    {
        /// <summary>
        /// Both strings start empty rather than null when built in code, and the payload has no
        /// constructor, so callers fill it through its setters.
        /// </summary>
        [DataMember]
        public string DocumentName { get; set; } = string.Empty;

        [DataMember]
        public string ProjectId { get; set; } = string.Empty;
    }

    [DataContract]
    [ExcludeFromCodeCoverage]
    public class RequestSaveDocumentInMellatiaMessage : IBaseMessageType
    {
        public RequestSaveDocumentInMellatiaMessage(RequestSaveDocumentInMellatiaMessagePayload payload, string type)
        {
            this.Payload = payload;
            this.Type = type;
        }

        [DataMember]
        public RequestSaveDocumentInMellatiaMessagePayload Payload { get; set; }

        [DataMember]
        public string Type { get; set; }
    }
}

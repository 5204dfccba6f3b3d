/*
 * Builds a request message from a type string and a payload that carries only an integer
 * MessageId.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elsa.Forms.Messages
{
    /// <summary>
    /// The payload has no DataContract attributes, and MessageId stays 0 unless a caller sets it.
    /// </summary>
    public class RequestDocumentTextMessagePayload
    {
        public int MessageId { get; set; }
    }

    [DataContract]
    [ExcludeFromCodeCoverage]
    public class RequestDocumentTextMessage : IBaseMessageType
    {
        public RequestDocumentTextMessage(RequestDocumentTextMessagePayload payload, string type)
        {
            this.Payload = payload;
            this.Type = type;
        }

        [DataMember]
        public RequestDocumentTextMessagePayload Payload { get; set; }

        [DataMember]
        public string Type { get; set; }
    }
}

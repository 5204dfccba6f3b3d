/*
 * Same shape as the other request messages: a type string plus a payload holding one integer
 * MessageId, with the constructor storing both arguments unchecked.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elsa.Forms.Messages
{
    /// <summary>
    /// The payload lacks DataContract attributes, unlike its wrapper, and MessageId defaults to 0.
    /// </summary>
    public class RequestFilePathMessagePayload
    {
        public int MessageId { get; set; }
    }

    [DataContract]
    [ExcludeFromCodeCoverage]
    public class RequestFilePathMessage : IBaseMessageType
    {
        public RequestFilePathMessage(RequestFilePathMessagePayload payload, string type)
        {
            this.Payload = payload;
            this.Type = type;
        }

        [DataMember]
        public RequestFilePathMessagePayload Payload { get; set; }

        [DataMember]
        public string Type { get; set; }
    }
}

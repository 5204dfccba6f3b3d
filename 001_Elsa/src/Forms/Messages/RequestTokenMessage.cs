/*
 * Builds a request message from a type string and a payload holding a single integer MessageId.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elsa.Forms.Messages
{
    /// <summary>
    /// Unlike its wrapper, this payload has no DataContract attribute, and MessageId is 0 until
    /// set.
    /// </summary>
    public class RequestTokenMessagePayload
    {
        public int MessageId { get; set; }
    }

    [DataContract]
    [ExcludeFromCodeCoverage]
    public class RequestTokenMessage : IBaseMessageType
    {
        public RequestTokenMessage(RequestTokenMessagePayload payload, string type)
        {
            this.Payload = payload;
            this.Type = type;
        }

        [DataMember]
        public RequestTokenMessagePayload Payload { get; set; }

        [DataMember]
        public string Type { get; set; }
    }
}

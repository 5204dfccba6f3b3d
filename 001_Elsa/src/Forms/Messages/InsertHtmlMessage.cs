/*
 * Wraps an HTML string in a payload and pairs it with a type string to form one data-contract
 * message; both constructors store their arguments unchecked, including null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elsa.Forms.Messages
{
    /// <summary>
    /// Payload for inserting HTML content
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class InsertHtmlMessagePayload
    {
        public InsertHtmlMessagePayload(string html)
        {
            this.Html = html;
        }

        /// <summary>
        /// Html is the payload's only data member, so it alone carries the content.
        /// </summary>
        [DataMember]
        public string Html { get; set; }
    }

    /// <summary>
    /// Message for inserting HTML content
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class InsertHtmlMessage : IBaseMessageType
    {
        public InsertHtmlMessage(InsertHtmlMessagePayload payload, string type)
        {
            this.Payload = payload;
            this.Type = type;
        }

        [DataMember]
        public InsertHtmlMessagePayload Payload { get; set; }

        /// <summary>
        /// Type travels beside the payload, not inside it.
        /// </summary>
        [DataMember]
        public string Type { get; set; }
    }
}

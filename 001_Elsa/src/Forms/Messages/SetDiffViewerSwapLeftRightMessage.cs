/*
 * Carries one boolean, SwapLeftRight, inside a payload that is paired with a type string to form a
 * data-contract message; the payload's only constructor requires the flag, so it has no
 * parameterless form.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elsa.Forms.Messages
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class SetDiffViewerSwapLeftRightMessage : IBaseMessageType
    {
        public SetDiffViewerSwapLeftRightMessage(SetDiffViewerSwapLeftRightPayload payload, string type)
        {
            this.Payload = payload;
            this.Type = type;
        }

        [DataMember]
        public SetDiffViewerSwapLeftRightPayload Payload { get; set; }

        [DataMember]
        public string Type { get; set; }
    }

    /// <summary>
    /// The payload has no DataContract attribute, unlike the message that holds it.
    /// </summary>
    public class SetDiffViewerSwapLeftRightPayload
    {
        public SetDiffViewerSwapLeftRightPayload(bool swapLeftRight)
        {
            this.SwapLeftRight = swapLeftRight;
        }

        public bool SwapLeftRight { get; set; }
    }
}

using System;
using Elsa.Models;

namespace Elsa.Forms.Messages {
    /// <summary>
    /// Pairs a MellatiaViewer payload with its message type string.
    /// </summary>
    public class SendMellatiaViewerMessage : IBaseMessageType {
        public MellatiaViewer Payload { get; set; }
        public string Type { get; set; }

        public SendMellatiaViewerMessage(MellatiaViewer payload, string type) {
            this.Payload = payload;
            this.Type = type;
        }
    }
}

/*
 * Defines the message objects exchanged about document chunks. A request carries an XML string in
 * its payload and a response carries a list of DocumentChunk, each paired with a free-form Type
 * string. The classes implement IBaseMessageType.
 */
using System;
using System.Collections.Generic;
using Elsa.Models;

namespace Elsa.Forms.Messages {
    public class RequestDocumentChunkMessagePayload {
        public string Xml { get; set; }

        public RequestDocumentChunkMessagePayload(string xml) {
            // A null xml throws ArgumentNullException with the given text as its parameter name;
            // an empty string is accepted.
            this.Xml = xml ?? throw new ArgumentNullException("关键字为空!");
        }
    }

    public class RequestDocumentChunkMessage : IBaseMessageType {
        /// <summary>
        /// Neither the payload nor the type is checked here, so either may be null.
        /// </summary>
        public RequestDocumentChunkMessagePayload Payload { get; set; }
        public string Type { get; set; }

        public RequestDocumentChunkMessage(RequestDocumentChunkMessagePayload payload, string type) {
            this.Payload = payload;
            this.Type = type;
        }
    }

    public class ResponseDocumentChunkMessagePayload {
        public List<DocumentChunk> Chunks { get; set; }

        public ResponseDocumentChunkMessagePayload(List<DocumentChunk> chunks) {
            // A null list throws, but an empty list is kept as is.
            this.Chunks = chunks ?? throw new ArgumentNullException("关键字为空!");
        }
    }

    public class ResponseDocumentChunkMessage : IBaseMessageType {
        public ResponseDocumentChunkMessagePayload Payload { get; set; }
        public string Type { get; set; }
        
        public ResponseDocumentChunkMessage(ResponseDocumentChunkMessagePayload payload, string type) {
            this.Payload = payload;
            this.Type = type;
        }
    }
}

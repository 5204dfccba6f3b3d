/*
 * Declares a disposable service that saves a new document or updates an existing one. Both can be
 * tied to a source Word document and window handle. It also requests OOXML chunks and raises an
 * event with an int and two strings when an update completes.
 */
using Elsa.Forms.Messages;
using Microsoft.Office.Interop.Word;
using System;
using System.Threading.Tasks;

namespace Elsa.Services;

public interface IHiddenWebviewService : IDisposable
{
    event Action<int, string, string>? UpdateDocumentInMellatiaCompleted;
    Task<bool> SaveNewDocumentInMellatia(RequestSaveDocumentInMellatiaMessagePayload payload, Document? sourceDocument = null, int? sourceHwnd = null);
    Task<bool> UpdateDocumentInMellatia(string projectId, string documentId, string documentName, Document? sourceDocument = null, int? sourceHwnd = null);
    /// <summary>
    /// The chunks the hidden page makes of a document's OOXML.
    /// </summary>
    Task<ResponseDocumentChunkMessagePayload?> RequestDocumentChunk(RequestDocumentChunkMessagePayload payload);
}

/*
 * Contract for a disposable service that produces DocumentChunk lists, globally or per window
 * handle. It is started and stopped, callers subscribe callbacks through returned IDisposable
 * tokens, and chunks are queried by handle.
 */
using System;
using System.Collections.Generic;
using Elsa.Models;

namespace Elsa.Services.DocumentChunkService {
    public interface IDocumentChunkService : IDisposable {
        System.Boolean IsRunning { get; }
        IDisposable SubscribeChunks(Action<List<DocumentChunk>> onChunksUpdated);
        IDisposable SubscribeChunks(System.Int32 hwnd, Action<List<DocumentChunk>> onChunksUpdated);
        void Start();
        void Start(System.Int32 hwnd);
        void Stop();
        void Stop(System.Int32 hwnd);
        void StopAll();
        void SetActiveDocument(System.Int32 hwnd);
        List<DocumentChunk> GetChunks(System.Int32 hwnd);
    }
}

/*
 * Keeps, for each window handle, the current list of document chunks and pushes changes to
 * subscribers. Start(hwnd) subscribes to XML from the OOXML service, and each XML string is passed
 * with that handle to HandleXmlChange. In the background, HandleXmlChange skips repeated or blank
 * XML and asks the hidden WebView to split the XML into chunks. It then emits through the handle's
 * BehaviorSubject only when the ParaId sequence differs from the last emitted list. Four
 * dictionaries keyed by handle hold this state, and Stop(hwnd) clears all of them. The
 * parameterless overloads act on _currentHwnd, which Start and SetActiveDocument update.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Models;
using Elsa.Services.OOXmlService;
using Elsa.Logging;
using Microsoft.Extensions.Logging;
using R3;

namespace Elsa.Services.DocumentChunkService
{
    public class DocumentChunkService : IDocumentChunkService, IDisposable
    {
        /// <summary>
        /// One subject per handle, created on first use by SubscribeChunks or HandleXmlChange with
        /// an empty list, so a new subscriber immediately receives the latest list.
        /// </summary>
        private readonly ConcurrentDictionary<int, BehaviorSubject<List<DocumentChunk>>> _subjects = new();

        /// <summary>
        /// Last list emitted per handle; HaveChunksChanged compares new results against it to
        /// suppress duplicate emissions.
        /// </summary>
        private readonly ConcurrentDictionary<int, List<DocumentChunk>> _lastChunks = new();

        /// <summary>
        /// Last non-blank XML accepted per handle, compared ordinally to skip extraction when the
        /// document text has not changed.
        /// </summary>
        private readonly ConcurrentDictionary<int, string?> _lastXmlMap = new();

        private readonly ExceptionCatcher _exceptionCatcher;
        private readonly ILogger? _logger;
        private readonly IOOXmlService _ooxmlService;

        /// <summary>
        /// A key here is what marks a handle as started; Start refuses a second subscription for
        /// the same handle.
        /// </summary>
        private readonly ConcurrentDictionary<int, IDisposable> _ooxmlSubscriptions = new();

        private int _currentHwnd;
        private bool _isDisposed;

        /// <summary>
        /// Recomputed after every Start and Stop, so it is true while at least one handle has an
        /// XML subscription.
        /// </summary>
        private bool _isRunning;

        public DocumentChunkService(IOOXmlService ooxmlService, int initialHwnd)
        {
            _ooxmlService = ooxmlService ?? throw new ArgumentNullException(nameof(ooxmlService));
            _logger = ElsaLogger.Instance.CreateLogger<DocumentChunkService>();
            // Private catcher used to run each extraction as background work.
            _exceptionCatcher = new ExceptionCatcher();
            _currentHwnd = initialHwnd;
        }

        public bool IsRunning
        {
            get => _isRunning;
            private set => _isRunning = value;
        }

        public IDisposable SubscribeChunks(Action<List<DocumentChunk>> onChunksUpdated)
        {
            return SubscribeChunks(_currentHwnd, onChunksUpdated);
        }

        /// <summary>
        /// Subscribing does not start extraction and may come before Start; a subject created here
        /// is the one HandleXmlChange later emits on.
        /// </summary>
        public IDisposable SubscribeChunks(int hwnd, Action<List<DocumentChunk>> onChunksUpdated)
        {
            return _subjects
                .GetOrAdd(hwnd, _ => new BehaviorSubject<List<DocumentChunk>>(new List<DocumentChunk>()))
                .AsObservable()
                .Subscribe(onChunksUpdated);
        }

        public void Start()
        {
            Start(_currentHwnd);
        }

        public void Start(int hwnd)
        {
            // Makes Start idempotent per handle, so repeated calls do not stack XML subscriptions.
            if (_ooxmlSubscriptions.ContainsKey(hwnd))
            {
                _logger?.LogInformation($"DocumentChunkService for HWND {hwnd} already running");
                return;
            }

            _logger?.LogInformation($"Starting DocumentChunkService subscription for HWND {hwnd}");

            // Update current hwnd
            _currentHwnd = hwnd;

            // The callback captures this hwnd, so every XML string it receives is filed under the
            // handle it was started with.
            var subscription = _ooxmlService.SubscribeXml(xml =>
            {
                HandleXmlChange(hwnd, xml);
            });

            _ooxmlSubscriptions[hwnd] = subscription;
            IsRunning = _ooxmlSubscriptions.Count > 0;

            _logger?.LogInformation($"Started DocumentChunkService subscription for HWND {hwnd}");
        }

        public void Stop()
        {
            Stop(_currentHwnd);
        }

        public void Stop(int hwnd)
        {
            // A handle that was never started returns here without touching its subject or caches,
            // so a subject created only by SubscribeChunks survives.
            if (_ooxmlSubscriptions.TryRemove(hwnd, out var subscription))
            {
                _logger?.LogInformation($"Stopping DocumentChunkService subscription for HWND {hwnd}");
                subscription?.Dispose();
            }
            else
            {
                _logger?.LogInformation($"DocumentChunkService for HWND {hwnd} not running");
                return;
            }

            // Remove the subject for this HWND
            if (_subjects.TryRemove(hwnd, out var subject))
            {
                // Complete the subject so any observers know we're done
                subject?.OnCompleted();
                // After completion, existing subscribers receive nothing further; a later
                // SubscribeChunks or XML change for this handle creates a fresh empty subject.
                subject?.Dispose();
            }
            
            // Clean up associated data
            _lastChunks.TryRemove(hwnd, out _);
            // Clearing the stored XML means a restarted handle re-extracts even if the document is
            // identical.
            _lastXmlMap.TryRemove(hwnd, out _);

            IsRunning = _ooxmlSubscriptions.Count > 0;
            _logger?.LogInformation($"Stopped DocumentChunkService subscription for HWND {hwnd}");
        }

        public void StopAll()
        {
            _logger?.LogInformation($"Stopping all HWND-specific DocumentChunkService subscriptions");

            // Stop all active HWND subscriptions
            foreach (var hwnd in _ooxmlSubscriptions.Keys.ToList())
            {
                // Iterates a snapshot, because Stop removes keys from the dictionary being
                // enumerated.
                Stop(hwnd);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // StopAll only clears started handles, so the loop below still completes subjects
            // created by SubscribeChunks without a Start.
            StopAll();

            // Complete and dispose all subjects
            foreach (var kvp in _subjects)
            {
                kvp.Value.OnCompleted();
                kvp.Value.Dispose();
            }
            _subjects.Clear();

            // Set last; handlers still running in the background check this flag before calling
            // OnNext.
            _isDisposed = true;
        }

        public void SetActiveDocument(int hwnd)
        {
            _currentHwnd = hwnd;
            _logger?.LogInformation($"Set active document to HWND {hwnd}");
        }

        public List<DocumentChunk> GetChunks(int hwnd)
        {
            if (_subjects.TryGetValue(hwnd, out var subject))
            {
                // Returns the subject's current value, which is the list instance last passed to
                // OnNext, or the initial empty list.
                return subject.Value;
            }

            return new List<DocumentChunk>();
        }

        /// <summary>
        /// Compares only count and ParaId at each position, so edited text under unchanged
        /// paragraph IDs counts as no change. For example, IDs [a,b] against [a,c] returns true at
        /// index 1, while [a,b] against [a,b] returns false.
        /// </summary>
        private bool HaveChunksChanged(List<DocumentChunk> newChunks, List<DocumentChunk> oldChunks)
        {
            if (newChunks.Count != oldChunks.Count)
                return true;

            for (var i = 0; i < newChunks.Count; i++)
            {
                var newChunk = newChunks[i];
                var oldChunk = oldChunks[i];

                // Compare paragraph IDs
                if (newChunk.ParaId != oldChunk.ParaId)
                    return true;
            }

            return false;
        }

        private void HandleXmlChange(int hwnd, string xmlString)
        {
            // Runs in the background, so the XML callback returns without waiting for the WebView
            // round trip.
            _exceptionCatcher.RunAsyncInBackground($"DocumentChunkService.HandleXmlChange-{hwnd}", async () =>
            {
                try
                {
                    // XML content changed, extract chunks
                    _logger?.LogInformation($"Extracting chunks for HWND {hwnd} after XML change");
                    var subject = _subjects.GetOrAdd(hwnd, _ => new BehaviorSubject<List<DocumentChunk>>(new List<DocumentChunk>()));
                    // The first change for a handle starts from an empty previous list, so any
                    // non-empty result is emitted.
                    var previousChunks = _lastChunks.GetOrAdd(hwnd, new List<DocumentChunk>());

                    // Compare with previous XML content to detect actual changes
                    if (_lastXmlMap.TryGetValue(hwnd, out var previousXml) &&
                        string.Equals(previousXml, xmlString, StringComparison.Ordinal))
                    {
                        _logger?.LogDebug($"[DocumentChunkService] XML unchanged for hwnd: {hwnd}. Skipping chunk extraction.");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(xmlString))
                    {
                        _logger?.LogDebug($"Skipping chunk extraction for HWND {hwnd} because XML content is empty");
                        return;
                    }

                    // Update last XML map
                    _lastXmlMap[hwnd] = xmlString;

                    // XML has changed, extract document chunks from the changed XML
                    var request = new RequestDocumentChunkMessagePayload(xmlString);
                    // Waits for the shared hidden WebView instance without cancellation, then
                    // sends the XML to it for chunking.
                    var hiddenWebviewInstance = await HiddenWebviewService.GetInstanceAsync(CancellationToken.None);
                    var chunkResponse = await hiddenWebviewInstance.RequestDocumentChunk(request);

                    if (chunkResponse?.Chunks != null)
                    {
                        _logger?.LogInformation($"Extracted {chunkResponse.Chunks.Count} chunks for HWND {hwnd}, emitting to subject");
                        
                        // Check if chunks actually changed
                        if (HaveChunksChanged(chunkResponse.Chunks, previousChunks))
                        {
                            _logger?.LogInformation($"Chunks have changed for HWND {hwnd}, emitting new chunks");
                            // A copy is stored, so a subscriber changing the emitted list cannot
                            // change what the next comparison sees.
                            _lastChunks[hwnd] = new List<DocumentChunk>(chunkResponse.Chunks);
                            // The await above may finish after Dispose, when the subject has
                            // already been completed.
                            if (!_isDisposed)
                            {
                                subject.OnNext(chunkResponse.Chunks);
                            }
                        }
                        else
                        {
                            _logger?.LogDebug($"Chunks unchanged for HWND {hwnd}, skipping emission");
                        }
                    }
                    else
                    {
                        _logger?.LogWarning($"Failed to extract chunks for HWND {hwnd} or no chunks available");
                        // Send empty list on failure, but only if chunks actually changed
                        var emptyChunks = new List<DocumentChunk>();
                        // A null response clears the chunks only if something was previously
                        // emitted; an empty-to-empty change emits nothing.
                        if (HaveChunksChanged(emptyChunks, previousChunks))
                        {
                            _logger?.LogInformation($"Emitting empty chunks for HWND {hwnd} due to extraction failure");
                            _lastChunks[hwnd] = emptyChunks;
                            if (!_isDisposed)
                            {
                                subject.OnNext(emptyChunks);
                            }
                        }
                        else
                        {
                            _logger?.LogDebug($"Empty chunks same as previous for HWND {hwnd}, skipping emission");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, $"Error extracting chunks for HWND {hwnd}");
                    // Send empty list on error, but only if chunks actually changed
                    if (_subjects.TryGetValue(hwnd, out var subject))
                    {
                        var previousChunks = _lastChunks.GetOrAdd(hwnd, new List<DocumentChunk>());
                        var emptyChunks = new List<DocumentChunk>();
                        if (HaveChunksChanged(emptyChunks, previousChunks))
                        {
                            _logger?.LogInformation($"Emitting empty chunks for HWND {hwnd} due to error");
                            _lastChunks[hwnd] = emptyChunks;
                            if (!_isDisposed)
                            {
                                subject.OnNext(emptyChunks);
                            }
                        }
                        else
                        {
                            _logger?.LogDebug($"Empty chunks same as previous for HWND {hwnd}, skipping emission due to error");
                        }
                    }
                }
            }, false);
        }
    }
}

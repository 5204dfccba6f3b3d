/*
 * Sends a search request to the server process and turns its reply into a result or null.
 * SearchDocumentsCancellableAsync waits up to 60 seconds for the server when it is not running,
 * then tags the search with a new GUID and calls ExecuteSearchAsync. ExecuteSearchAsync posts the
 * request as UTF-8 text and parses the response text. A server that is not ready, a null or
 * non-success response, an unparseable or failed reply, or an HttpRequestException gives null with
 * a warning. A cancellation reported by the server, or caused by the caller's token, surfaces as
 * OperationCanceledException.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Services.ElsaServer;
using Microsoft.Extensions.Logging;

namespace Elsa.Services
{
    /// <summary>
    /// Client service for RGO search.
    /// Communicates with Elsa.Server using multipart/form-data contract.
    /// </summary>
    /// <remarks>
    /// Constructor for dependency injection.
    /// </remarks>
    /// <param name="elsaServerService">Elsa server process management service.</param>
    public class RgoService(IElsaServerService elsaServerService)
    {
        private readonly IElsaServerService _elsaServerService = elsaServerService;

        private ILogger? _logger;
        /// <summary>
        /// The logger is created on first use and cached in _logger for later calls.
        /// </summary>
        private ILogger? Logger => _logger ??= ElsaLogger.Instance.CreateLogger<RgoService>();

        /// <summary>
        /// Executes a cancellable search operation asynchronously.
        /// If Elsa.Server does not become ready via IElsaServerService, returns null.
        /// </summary>
        public async Task<RgoSearchResultResponse?> SearchDocumentsCancellableAsync(
            RgoSearchArgs args,
            CancellationToken cancellationToken = default)
        {
            // If Elsa.Server is not running, wait up to 60 seconds for it to become ready
            // If it does not become ready, return null
            if (!_elsaServerService.IsRunning)
            {
                // The wait runs only when the server is not already running, and it also ends if
                // the caller's token is cancelled.
                var ready = await _elsaServerService.WaitUntilRunningAsync(
                    TimeSpan.FromSeconds(60),
                    cancellationToken).ConfigureAwait(false);

                if (!ready)
                {
                    Logger?.LogWarning("Elsa.Server not ready - skipping search request");
                    return null;
                }
            }

            // This id appears in the log lines and in the request, so one search can be traced
            // from start to result.
            var searchId = Guid.NewGuid().ToString();

            Logger?.LogInformation("[{SearchId}] Starting search: Pattern={Pattern}", searchId, args.Pattern);

            return await ExecuteSearchAsync(searchId, args, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Executes the actual HTTP POST request.
        /// Does not fire-and-forget result parsing to Task (performed directly with await).
        /// </summary>
        private async Task<RgoSearchResultResponse?> ExecuteSearchAsync(
            string searchId,
            RgoSearchArgs args,
            CancellationToken cancellationToken)
        {
            // The search id and the caller's pattern, paths and options are turned into request
            // text, then encoded as UTF-8 bytes for the body.
            var requestText = new SearchRequest(searchId, args.Pattern, args.Paths, args.Options).ToString();
            var bodyBytes = Encoding.UTF8.GetBytes(requestText);

            using var content = new ByteArrayContent(bodyBytes);
            // The content type comes from the same contract as the endpoint URL.
            content.Headers.ContentType = new MediaTypeHeaderValue(RgoConnectionContract.ContentType);

            try
            {
                // ResponseContentRead means the whole body has been buffered by the time this call
                // returns.
                using var response = await _elsaServerService.CallAsync(RgoConnectionContract.EndpointUrl,
                    content, completionOption: HttpCompletionOption.ResponseContentRead,
                    cancellationToken: cancellationToken).ConfigureAwait(false);

                // A null response is treated as a failed HTTP call.
                if (response == null)
                {
                    Logger?.LogWarning("Elsa.Server HTTP call failed");
                    return null;
                }

                if (!response.IsSuccessStatusCode)
                {
                    Logger?.LogWarning($"Elsa.Server returned non-success status: {response.StatusCode}");
                    return null;
                }

                var responseBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var responseText = Encoding.UTF8.GetString(responseBytes);

                Logger?.LogDebug("[{SearchId}] Search response:", searchId);
                Logger?.LogDebug("{ResponseText}", responseText);

                // A null from Parse means the text was not in the expected format.
                var result = SearchResponse.Parse(responseText);
                if (result == null)
                {
                    Logger?.LogWarning("Failed to parse search response");
                    return null;
                }

                if (result.IsSuccess)
                {
                    Logger?.LogInformation(
                        "[{SearchId}] Search completed: Results={Count}",
                        searchId, result.Results?.Length ?? 0);

                    return new RgoSearchResultResponse(result.Results, result.Errors);
                }
                else if (result.IsCancelled)
                {
                    Logger?.LogInformation("[{SearchId}] Search cancelled", searchId);
                    // A cancelled search is raised as an exception rather than returned as null,
                    // so callers handle it like a token cancellation.
                    throw new OperationCanceledException();
                }
                else
                {
                    Logger?.LogWarning("[{SearchId}] Search failed: Error={Error}", searchId,
                        result.Message);
                    return null;
                }
            }
            catch (TaskCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // The filter catches only cancellations caused by this token; any other
                // TaskCanceledException escapes this method.
                Logger?.LogInformation("[{SearchId}] Search task cancelled", searchId);
                throw new OperationCanceledException(cancellationToken);
            }
            catch (HttpRequestException ex)
            {
                // Transport errors are logged and turned into null, the same as the other
                // failures.
                Logger?.LogWarning("Failed to send search request: " + ex.Message);
                return null;
            }
        }
    }
}

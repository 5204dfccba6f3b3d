using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Elsa.Services.SimilaritySearch
{
    /// <summary>
    /// Client of the Elsa server's doc-similarity endpoints (the similarity-search sidecar). Every
    /// request carries the nonce in X-Doc-Similarity-Nonce; every answer is returned as the JSON text
    /// the server sent, and a failure status throws SimilaritySearchClientException with that
    /// status.
    /// </summary>
    public sealed class SimilaritySearchClient
    {
        private const string NonceHeader = "X-Doc-Similarity-Nonce";
        private const string ConfigPath = "/api/doc-similarity/config";
        private const string StatusPath = "/api/doc-similarity/status";
        private const string JobsPath = "/api/doc-similarity/jobs";
        private const string IndexPath = "/api/doc-similarity/index";
        private const string SearchPath = "/api/doc-similarity/search";
        private const string SimilarDocsPath = "/api/doc-similarity/similar-docs";

        // Box tokens the server refreshed while indexing come back in these response headers.
        private const string NewAccessTokenHeader = "box_new_access_token";
        private const string NewRefreshTokenHeader = "box_new_refresh_token";
        private const string NewExpiresInHeader = "box_new_expires_in";

        private readonly HttpClient _httpClient;
        private readonly string _nonce;
        private readonly Action<string, string?, DateTimeOffset?> _persistTokens;

        /// <param name="httpClient">Client whose BaseAddress is the Elsa server.</param>
        /// <param name="nonce">From IElsaServerService.GetDocSimilarityNonceAsync.</param>
        /// <param name="persistTokens">
        /// Called with the new access token, refresh token and absolute expiry when the server
        /// answers with refreshed Box tokens.
        /// </param>
        public SimilaritySearchClient(HttpClient httpClient, string nonce, Action<string, string?, DateTimeOffset?> persistTokens)
        {
            _httpClient = httpClient;
            _nonce = nonce;
            _persistTokens = persistTokens;
        }

        /// <summary>
        /// GET the index configuration.
        /// </summary>
        public Task<string> GetConfigAsync(CancellationToken cancellationToken)
            => SendAsync(HttpMethod.Get, ConfigPath, null, null, cancellationToken);

        /// <summary>
        /// PUT the configuration (a JSON object); answers the configuration as saved.
        /// </summary>
        public Task<string> SetConfigAsync(string configJson, CancellationToken cancellationToken)
            => SendAsync(HttpMethod.Put, ConfigPath, configJson, null, cancellationToken);

        public Task<string> GetStatusAsync(CancellationToken cancellationToken)
            => SendAsync(HttpMethod.Get, StatusPath, null, null, cancellationToken);

        public Task<string> GetJobAsync(string jobId, CancellationToken cancellationToken)
            => SendAsync(HttpMethod.Get, JobsPath + "/" + Uri.EscapeDataString(jobId), null, null, cancellationToken);

        /// <summary>
        /// Starts indexing the configured folders; the Box credentials, when given, go as request
        /// headers under their own names. Answers {"jobId", "state"}.
        /// </summary>
        public Task<string> RunIndexNowAsync(List<(string, string)>? upstreamCredentials, CancellationToken cancellationToken)
            => SendAsync(HttpMethod.Post, IndexPath, "{}", upstreamCredentials, cancellationToken);

        /// <summary>
        /// Removes the index ("ALL") or its documents only ("DOCUMENTS"); answers {"deleted"}.
        /// </summary>
        public Task<string> WipeIndexAsync(string scope, CancellationToken cancellationToken)
            => SendAsync(HttpMethod.Delete, IndexPath + "?scope=" + Uri.EscapeDataString(scope), null, null, cancellationToken);

        /// <summary>
        /// Searches the index by a query; answers {"hits", "embeddingMode"}.
        /// </summary>
        public Task<string> SearchAsync(string query, int limit, CancellationToken cancellationToken)
            => SendAsync(HttpMethod.Post, SearchPath, JsonConvert.SerializeObject(new { query, limit }), null, cancellationToken);

        /// <summary>
        /// Searches the index for documents like the given text, leaving out the document at
        /// excludePath; answers {"results", "embeddingMode"}.
        /// </summary>
        public Task<string> SearchSimilarDocsAsync(string documentText, int limit, string? excludePath, CancellationToken cancellationToken)
            => SendAsync(HttpMethod.Post, SimilarDocsPath, JsonConvert.SerializeObject(new { text = documentText, limit, excludePath }), null, cancellationToken);

        private async Task<string> SendAsync(HttpMethod method, string path, string? json, IEnumerable<(string, string)>? headers, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(method, path);
            request.Headers.TryAddWithoutValidation(NonceHeader, _nonce);
            if (headers != null)
            {
                foreach (var (name, value) in headers)
                {
                    request.Headers.TryAddWithoutValidation(name, value);
                }
            }

            if (json != null)
            {
                request.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }

            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var body = Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            if (!response.IsSuccessStatusCode)
            {
                throw new SimilaritySearchClientException($"{method} {path} failed: {(int)response.StatusCode} {body}", response.StatusCode);
            }

            PersistRefreshedTokens(response);
            return body;
        }

        /// <summary>
        /// The expiry arrives in seconds from now and is stored as an absolute time.
        /// </summary>
        private void PersistRefreshedTokens(HttpResponseMessage response)
        {
            var accessToken = FirstHeaderValue(response, NewAccessTokenHeader);
            if (string.IsNullOrEmpty(accessToken))
            {
                return;
            }

            DateTimeOffset? expiresAt = long.TryParse(FirstHeaderValue(response, NewExpiresInHeader), NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds)
                ? DateTimeOffset.UtcNow.AddSeconds(seconds)
                : null;
            _persistTokens(accessToken!, FirstHeaderValue(response, NewRefreshTokenHeader), expiresAt);
        }

        private static string? FirstHeaderValue(HttpResponseMessage response, string name)
            => response.Headers.TryGetValues(name, out var values) ? values.FirstOrDefault() : null;
    }
}

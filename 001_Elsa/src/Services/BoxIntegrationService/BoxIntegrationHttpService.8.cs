/*
 * Sends three Box operations (upload preflight check, search and delete) through
 * activityContext.CallAsync against IntegrationEndpoint. Each request carries module=box and an
 * action query value. Each public method follows the same path: it rejects a missing access token,
 * makes sure activityContext is running, builds a JSON body where one is needed, sends the
 * request, then turns the response into a result object. The failure checks log and return null
 * instead of throwing, so callers must treat null as "no result".
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.BoxIntegrationService
{
    /// <summary>
    /// HTTP-backed implementation of <see cref="IBoxIntegrationService"/>.
    /// </summary>
    public partial class BoxIntegrationHttpService : IBoxIntegrationService, IDisposable
    {
        /// <summary>
        /// Sent as the module query value on every request below.
        /// </summary>
        private const string BoxModule = "box";

        #region Preflight

        /// <inheritdoc />
        public async Task<BoxPreflightCheckResponse?> PreflightCheckAsync(
            string parentId,
            long fileSizeBytes,
            string accessToken,
            CancellationToken cancellationToken)
        {
            A()?.LogInformation("Running Box upload preflight check for parent {ParentId}", parentId);

            // A null or empty token ends the call before any waiting or network work.
            if (string.IsNullOrEmpty(accessToken))
            {
                A()?.LogWarning("No user access token available for Box preflight check");
                return null;
            }

            // Short-circuits: if the context is already running, no wait happens; otherwise it
            // waits up to 60 seconds, and a false result skips the call. This step sits outside
            // the try, so anything the wait throws reaches the caller instead of the catch below.
            var proceed = activityContext.IsRunning || await activityContext.WaitUntilRunningAsync(TimeSpan.FromSeconds(60), cancellationToken);
            if (!proceed)
            {
                A()?.LogWarning("Box preflight check skipped; activity context never reached Running state within wait window");
                return null;
            }

            try
            {
                // The long size is cast to ulong to fit the request field.
                var request = new PreflightCheckRequest { A = (ulong)fileSizeBytes };
                // The body is serialized to JSON and encoded as UTF-8 bytes. The content type is
                // set explicitly because ByteArrayContent carries none by default.
                using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request)));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // For parentId "123" the URL becomes
                // {IntegrationEndpoint}?module=box&parentid=123&action=preflight_check.
                // ResponseContentRead makes the call complete only once the body is buffered.
                using var response = await activityContext.CallAsync(
                    $"{IntegrationEndpoint}?module={BoxModule}&parentid={parentId}&action=preflight_check",
                    content,
                    HttpMethod.Post,
                    A(accessToken),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken);

                // A null result from CallAsync is treated as a failed call rather than
                // dereferenced.
                if (response is null)
                {
                    A()?.LogError("BoxIntegrationService preflight call returned null response");
                    return null;
                }

                // Called before the status check, so it also receives non-success responses.
                this.A(response);

                if (!response.IsSuccessStatusCode)
                {
                    A()?.LogError("BoxIntegrationService preflight returned non-success status {StatusCode}", response.StatusCode);
                    return null;
                }

                // The body is decoded as UTF-8 regardless of any charset the response declares.
                var encoding = Encoding.UTF8;
                var bytes = await response.Content.ReadAsByteArrayAsync();
                var json = encoding.GetString(bytes);

                var parsed = JsonConvert.DeserializeObject<PreflightCheckResponsePayload>(json);
                if (parsed is null)
                {
                    A()?.LogError("BoxIntegrationService preflight response payload was null after deserialisation");
                    return null;
                }

                // Conflict stays null when parsed.B is null, so callers can test Conflict for null
                // to see whether a conflict was reported.
                return new BoxPreflightCheckResponse
                {
                    Status = parsed.A,
                    Message = parsed.a,
                    Conflict = parsed.B is null
                        ? null
                        : new BoxConflictInfo
                        {
                            ExistingFileId = parsed.B.A,
                            Sha1 = parsed.B.a,
                            ErrorCode = parsed.B.B,
                        }
                };
            }
            catch (Exception ex)
            {
                // Any exception from building, sending, reading or parsing lands here and becomes
                // a logged null result.
                A()?.LogError(ex, "Box preflight HTTP call threw");
                return null;
            }
        }

        #endregion

        #region Search

        /// <inheritdoc />
        public async Task<BoxSearchResponse?> SearchAsync(string query, int? limit, int? offset, string accessToken, CancellationToken cancellationToken)
        {
            A()?.LogInformation("Searching Box for {Query}", query);

            if (string.IsNullOrEmpty(accessToken))
            {
                A()?.LogWarning("No user access token available for Box search");
                return null;
            }

            // Checked after the token, so a call missing both logs only the token warning.
            if (string.IsNullOrEmpty(query))
            {
                A()?.LogWarning("Missing search query for Box search");
                return null;
            }

            var proceed = activityContext.IsRunning || await activityContext.WaitUntilRunningAsync(TimeSpan.FromSeconds(60), cancellationToken);
            if (!proceed)
            {
                A()?.LogWarning("Box search skipped; activity context never reached Running state within wait window");
                return null;
            }

            try
            {
                // Limit and offset are copied only when the caller supplies them; otherwise those
                // request fields keep their defaults.
                var request = new BoxSearchRequest { A = query };
                if (limit.HasValue)
                {
                    request.a = new Nullable<uint>((uint)limit.Value);
                }
                if (offset.HasValue)
                {
                    request.B = new Nullable<uint>((uint)offset.Value);
                }

                using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request)));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // Unlike preflight, no id goes in the URL; the search text travels only in the
                // JSON body.
                using var response = await activityContext.CallAsync(
                    $"{IntegrationEndpoint}?module={BoxModule}&action=search",
                    content,
                    HttpMethod.Post,
                    A(accessToken),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken);

                if (response is null)
                {
                    A()?.LogError("BoxIntegrationService search call returned null response");
                    return null;
                }

                this.A(response);

                if (!response.IsSuccessStatusCode)
                {
                    A()?.LogError("BoxIntegrationService search returned non-success status {StatusCode}", response.StatusCode);
                    return null;
                }

                var encoding = Encoding.UTF8;
                var bytes = await response.Content.ReadAsByteArrayAsync();
                var json = encoding.GetString(bytes);

                var responsePayload = JsonConvert.DeserializeObject<BoxSearchPayload>(json);
                // An HTTP success is not enough: the payload's own status must equal Status.Ok,
                // otherwise the call fails with the payload message logged. The ?. in the log
                // keeps it working when the payload itself is null.
                if (responsePayload is null || responsePayload.A != Status.Ok)
                {
                    A()?.LogError("BoxIntegrationService search payload indicates failure: {Message}", responsePayload?.b);
                    return null;
                }

                var entries = new System.Collections.Generic.List<BoxItemEntry>();
                // A missing item list yields an empty Items list rather than null, so callers can
                // enumerate it directly.
                if (!(responsePayload.a is null))
                {
                    foreach (var entry in responsePayload.a)
                    {
                        entries.Add(new BoxItemEntry
                        {
                            Type = entry.A,
                            Id = entry.a,
                            Name = entry.B,
                        });
                    }
                }

                return new BoxSearchResponse
                {
                    Status = responsePayload.A,
                    Items = entries,
                    TotalCount = responsePayload.B,
                    Message = responsePayload.b,
                };
            }
            catch (Exception ex)
            {
                A()?.LogError(ex, "Box search HTTP call threw");
                return null;
            }
        }

        #endregion

        #region Delete

        /// <inheritdoc />
        public async Task<BoxFileDetail?> DeleteAsync(string entryId, string accessToken, CancellationToken cancellationToken)
        {
            // Only files are deleted here; the same value feeds the pre-call check, the URL's type
            // parameter and the response handler.
            const string type = "file";

            A()?.LogInformation("Deleting Box entry {EntryId}", entryId);

            if (string.IsNullOrEmpty(accessToken))
            {
                A()?.LogWarning("No user access token available for Box delete");
                return null;
            }

            if (string.IsNullOrEmpty(entryId))
            {
                A()?.LogWarning("Missing entryId for Box delete");
                return null;
            }

            // A false result ends the call with null, and this method logs nothing further.
            var proceed = await A(type, cancellationToken);
            if (!proceed)
            {
                return null;
            }

            try
            {
                // DELETE carries no body, so null content is passed; for entryId "42" the URL ends
                // ?module=box&type=file&id=42&action=delete.
                using var response = await activityContext.CallAsync(
                    $"{IntegrationEndpoint}?module={BoxModule}&type={type}&id={entryId}&action=delete",
                    null,
                    HttpMethod.Delete,
                    A(accessToken),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken);

                // Awaited inside the using scope, so the response is disposed only after the
                // handler has finished with it.
                return await this.A(response, type);
            }
            catch (Exception ex)
            {
                A()?.LogError(ex, "Box delete HTTP call threw");
                return null;
            }
        }

        #endregion
    }
}

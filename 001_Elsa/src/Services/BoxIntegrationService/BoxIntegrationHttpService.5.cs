/*
 * Downloads files and images and fetches access tokens through the shared _httpService, as one
 * part of the BoxIntegrationHttpService partial class. Each public method first checks that
 * _httpService is running and, if it is not, waits up to 60 seconds for it. Each method then makes
 * one HTTP call, with headers built by CreateRequestHeaders. Both download methods follow the same
 * path: they check their arguments, send a GET that completes as soon as the headers arrive, pass
 * the response to ProcessResponse, and copy the body into a byte array. Errors during the request
 * are logged through GetLogger and returned as null instead of being thrown.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Services;
using Elsa.Utilities;
using Microsoft.Extensions.Logging;

namespace Elsa.Services.BoxIntegrationService
{
    public partial class BoxIntegrationHttpService : IBoxIntegrationService, IDisposable
    {
        /// <summary>
        /// Returns null when the version or the fileId is missing, when the service never starts,
        /// when there is no response or a non-success status, or when cancelled or failing, so
        /// callers cannot tell these cases apart from the result. The version is checked before the
        /// fileId, so a call with both empty logs only the version warning.
        /// </summary>
        public async Task<byte[]?> DownloadFileAsync(string fileId, string? version, CancellationToken cancellationToken = default)
        {
            GetLogger()?.LogInformation(cfxString.ahH(), fileId);
            if (string.IsNullOrEmpty(version))
            {
                GetLogger()?.LogWarning(cfxString.ahh());
                return null;
            }
            if (string.IsNullOrEmpty(fileId))
            {
                GetLogger()?.LogWarning(cfxString.ahI());
                return null;
            }
            // Because of short-circuiting, the 60-second wait runs only when the service is not
            // already running.
            if (!_httpService.IsRunning && !await _httpService.WaitUntilRunningAsync(TimeSpan.FromSeconds(60.0), cancellationToken))
            {
                GetLogger()?.LogWarning(cfxString.ahi());
                return null;
            }
            byte[] result;
            try
            {
                using HttpResponseMessage httpResponseMessage = await _httpService.CallAsync(cfxString.ahJ() + fileId, null, HttpMethod.Get, CreateRequestHeaders(version), HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                if (httpResponseMessage == null)
                {
                    GetLogger()?.LogError(cfxString.ahj());
                    return null;
                }
                // ProcessResponse runs on every non-null response, including failed ones, because
                // it is called before the status check.
                ProcessResponse(httpResponseMessage);
                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    GetLogger()?.LogError(cfxString.ahK(), httpResponseMessage.StatusCode);
                    return null;
                }
                using MemoryStream memoryStream = new MemoryStream();
                using Stream source = await httpResponseMessage.Content.ReadAsStreamAsync();
                // The body is copied in 81920-byte chunks. Cancelling during the copy raises
                // OperationCanceledException, which the first catch turns into a null result.
                await source.CopyToAsync(memoryStream, 81920, cancellationToken);
                result = memoryStream.ToArray();
            }
            catch (OperationCanceledException)
            {
                GetLogger()?.LogInformation(cfxString.ahk());
                return null;
            }
            catch (Exception exception)
            {
                GetLogger()?.LogError(exception, cfxString.ahL());
                return null;
            }
            return result;
        }

        /// <summary>
        /// Works the same way as DownloadFileAsync. The request URI is the shared prefix, then
        /// imageToken, then a second fragment, then the width.
        /// </summary>
        public async Task<byte[]?> DownloadImageAsync(string imageToken, string width, string? version, CancellationToken cancellationToken = default)
        {
            GetLogger()?.LogInformation(cfxString.ahl(), imageToken, width);
            if (string.IsNullOrEmpty(version))
            {
                GetLogger()?.LogWarning(cfxString.ahM());
                return null;
            }
            if (string.IsNullOrEmpty(imageToken) || string.IsNullOrEmpty(width))
            {
                GetLogger()?.LogWarning(cfxString.ahm());
                return null;
            }
            if (!_httpService.IsRunning && !await _httpService.WaitUntilRunningAsync(TimeSpan.FromSeconds(60.0), cancellationToken))
            {
                GetLogger()?.LogWarning(cfxString.ahN());
                return null;
            }
            byte[] result;
            try
            {
                // Only the width is escaped, so for example "200 px" becomes "200%20px". The
                // imageToken is appended as given.
                string requestUri = cfxString.ahJ() + imageToken + cfxString.ahn() + Uri.EscapeDataString(width);
                using HttpResponseMessage httpResponseMessage = await _httpService.CallAsync(requestUri, null, HttpMethod.Get, CreateRequestHeaders(version), HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                if (httpResponseMessage == null)
                {
                    GetLogger()?.LogError(cfxString.ahO());
                    return null;
                }
                ProcessResponse(httpResponseMessage);
                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    GetLogger()?.LogError(cfxString.aho(), httpResponseMessage.StatusCode);
                    return null;
                }
                using MemoryStream memoryStream = new MemoryStream();
                using Stream source = await httpResponseMessage.Content.ReadAsStreamAsync();
                await source.CopyToAsync(memoryStream, 81920, cancellationToken);
                result = memoryStream.ToArray();
            }
            catch (OperationCanceledException)
            {
                GetLogger()?.LogInformation(cfxString.ahP());
                return null;
            }
            catch (Exception exception)
            {
                GetLogger()?.LogError(exception, cfxString.ahp());
                return null;
            }
            return result;
        }

        /// <summary>
        /// Performs no request of its own. The result depends only on whether _httpService is
        /// running now or starts within 60 seconds. The compiler fills in source with the caller's
        /// member name, and it appears only in the warning.
        /// </summary>
        public async Task<bool> EnsureAuthenticatedAsync(CancellationToken cancellationToken = default, [CallerMemberName] string source = "")
        {
            if (_httpService.IsRunning)
            {
                return true;
            }
            bool result = await _httpService.WaitUntilRunningAsync(TimeSpan.FromSeconds(60.0), cancellationToken);
            if (!result)
            {
                GetLogger()?.LogWarning(cfxString.ahQ(), source);
            }
            return result;
        }

        /// <summary>
        /// Has three outcomes: null when the service cannot start or the request fails, a response
        /// with an empty AccessToken when no credentials are available, and otherwise the values
        /// taken from the server's JSON.
        /// </summary>
        public async Task<BoxAccessTokenResponse?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            GetLogger()?.LogInformation(cfxString.ahq());
            if (!_httpService.IsRunning && !await _httpService.WaitUntilRunningAsync(TimeSpan.FromSeconds(60.0), cancellationToken))
            {
                GetLogger()?.LogWarning(cfxString.ahR());
                return null;
            }
            // Missing credentials give a non-null response, so callers must check Status and
            // AccessToken as well as checking for null.
            if (!_credentialsProvider.HasCredentials())
            {
                GetLogger()?.LogWarning(cfxString.ahr());
                return new BoxAccessTokenResponse
                {
                    Status = cfxString.Dq(),
                    AccessToken = string.Empty,
                    Message = cfxString.ahS()
                };
            }
            // This method has no separate cancellation catch, so a cancelled request is logged as
            // an error by the general catch.
            try
            {
                using ByteArrayContent requestContent = new ByteArrayContent(Array.Empty<byte>())
                {
                    Headers = 
                    {
                        ContentType = new MediaTypeHeaderValue(cfxString.dd())
                    }
                };
                using HttpResponseMessage responseMessage = await _httpService.CallAsync(cfxString.ahs(), requestContent, HttpMethod.Post, CreateRequestHeaders(), HttpCompletionOption.ResponseContentRead, cancellationToken);
                // If there is no response at all, the logged status code is null.
                if (responseMessage == null || !responseMessage.IsSuccessStatusCode)
                {
                    GetLogger()?.LogError(cfxString.ahT(), responseMessage?.StatusCode);
                    return null;
                }
                Encoding uTF = Encoding.UTF8;
                // ResponseContentRead has already buffered the body, so reading it as bytes and
                // decoding it as UTF-8 does not hit the network again.
                string @string = uTF.GetString(await responseMessage.Content.ReadAsByteArrayAsync());
                BoxTokenPayload payload = Newtonsoft.Json.JsonConvert.DeserializeObject<BoxTokenPayload>(@string);
                // A body that deserializes to nothing, such as the JSON literal null, ends here.
                // Malformed JSON throws instead and is caught below.
                if (payload == null)
                {
                    GetLogger()?.LogError(cfxString.aht());
                    return null;
                }
                // Each payload field is copied into the matching response property.
                return new BoxAccessTokenResponse
                {
                    Status = payload.A,
                    AccessToken = payload.a,
                    RefreshToken = payload.B,
                    ExpiresInSeconds = payload.b,
                    Message = payload.C
                };
            }
            catch (Exception exception)
            {
                GetLogger()?.LogError(exception, cfxString.ahU());
                return null;
            }
        }
    }
}

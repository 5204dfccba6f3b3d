/*
 * Asks an update server whether a newer installer exists for a category and, if one does,
 * downloads it to a temporary MSI file and returns its path with the version the server reports.
 * FetchUpdate first consults the offline-mode callback. It then sends one authenticated GET and
 * maps the response status: 200 yields an UpdateInfo, 304 and 204 mean no update, and any other
 * status is logged together with its body. Errors raised while sending or handling the request are
 * logged and end as null, so callers see null as "nothing to install". Each instance owns one
 * HttpClient, which Dispose releases.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.AutoUpdate.Client;

public class AutoUpdateClient : IAutoUpdateClient
{
    /// <summary>
    /// When true, every request carries an extra header asking the server for the canary channel.
    /// </summary>
    private readonly bool _canaryRelease;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Called at the start of every FetchUpdate rather than once here, so a change to offline mode
    /// takes effect on the next check.
    /// </summary>
    private readonly Func<bool> _isOfflineMode;

    public AutoUpdateClient(string addinUpdateUrl, string version, bool canaryRelease, Func<bool> isOfflineMode)
    {
        _httpClient = new HttpClient();
        _httpClient.BaseAddress = new Uri(addinUpdateUrl);
        // SendAsync buffers the response body by default, so this 600-second limit also covers
        // downloading the installer.
        _httpClient.Timeout = TimeSpan.FromSeconds(600);
        _canaryRelease = canaryRelease;
        _isOfflineMode = isOfflineMode;
    }

    /// <summary>
    /// Resolved on each access, so every log call creates a logger from the shared ElsaLogger
    /// instance.
    /// </summary>
    private ILogger _logger => ElsaLogger.Instance.CreateLogger(GetType());

    public async Task<UpdateInfo?> FetchUpdate(string token, UpdateCategory category, string? version)
    {
        // Runs before any request is built, so offline mode causes no network traffic at all.
        if (_isOfflineMode())
        {
            _logger?.LogInformation("Offline mode is on, skipping update check");
            return null;
        }

        var name = category.ToInstallerName();

        _logger?.LogInformation(
            "Checking for updates... Category={Category}, InstallerName={InstallerName}, Version={Version}, UseCanary={UseCanary}, UpdateUrl={UpdateUrl}",
            category, name, version ?? "n/a", _canaryRelease, _httpClient.BaseAddress);

        try
        {
            // The relative path is resolved against the base address set in the constructor.
            using var request = new HttpRequestMessage(HttpMethod.Get, "api/update/" + name);
            request.Headers.Add("Authorization", "Bearer " + token);
            // The client's current version lets the server answer 304 when nothing newer exists.
            request.Headers.Add("X-Elsa-Version", version);

            if (_canaryRelease)
                request.Headers.Add("X-Elsa-Auto-Update", "use-canary");

            _logger?.LogDebug("Sending HTTP request {Method} {RequestUri}", request.Method, request.RequestUri);
            var response = await _httpClient.SendAsync(request);

            _logger?.LogInformation("HTTP request completed. StatusCode={StatusCode}, ReasonPhrase={ReasonPhrase}",
                (int)response.StatusCode, response.ReasonPhrase);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The whole installer is held in memory before it is written to disk.
                var file = await response.Content.ReadAsByteArrayAsync();

                _logger?.LogInformation("Update file downloaded. Bytes={Bytes}", file.Length);

                // Store this in a temporary file.
                var sourceFile = Path.Combine(PathUtil.CreateUniqueTempDirectory(), "installer.msi");

                File.WriteAllBytes(sourceFile, file);

                _logger?.LogDebug("MSI written to {SourceFile}", sourceFile);

                // A 200 response without this header is treated as a failed check, and null is
                // returned.
                if (!response.Headers.TryGetValues("X-Elsa-Version", out var versionValues))
                {
                    _logger?.LogError("Update response is missing required 'X-Elsa-Version' header");
                    return null;
                }

                // If the header appears more than once, only its first value is used.
                var versionString = versionValues is not null ? versionValues.First() : null;
                _logger?.LogInformation("Update available. CurrentVersion={CurrentVersion}, RemoteVersion={RemoteVersion}",
                    version ?? "n/a", versionString ?? "n/a");

                return new UpdateInfo(sourceFile, versionString);
            }

            // Both 304 and 204 are normal "no update" outcomes, logged at information level rather
            // than as errors.
            if (response.StatusCode == HttpStatusCode.NotModified)
            {
                _logger?.LogInformation("No update required. Server version matches current version {Version}",
                    version ?? "n/a");
                return null;
            }

            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                _logger?.LogInformation("Server returned NoContent — no update available for version {Version}",
                    version ?? "n/a");
                return null;
            }

            // The body is read only for the error log; a failure to read it is swallowed so the
            // status code is still reported.
            var responseContent = (string?)null;

            try
            {
                responseContent = await response.Content.ReadAsStringAsync();
            }
            catch
            {
                // Ignore
            }

            _logger?.LogError("Update endpoint returned an unexpected response. StatusCode={StatusCode}, ReasonPhrase={ReasonPhrase}, Body={Body}",
                (int)response.StatusCode, response.ReasonPhrase, responseContent ?? "n/a");

            return null;
        }
        catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
        {
            // The filter matches HttpClient timeouts, whose inner exception is a TimeoutException;
            // other cancellations fall through to the general catch below.
            _logger?.LogError("Update check timed out after {Timeout} seconds. UpdateUrl={UpdateUrl}",
                _httpClient.Timeout.TotalSeconds, ex.Message);
            return null;
        }
        catch (HttpRequestException ex)
        {
            // Network-level failures such as a refused connection land here and then reach the
            // final return null.
            _logger?.LogError("Update check failed due to a network error: {Error}",
                ex.Message, ex.InnerException?.Message ?? "n/a");
        }
        catch (Exception ex)
        {
            _logger?.LogError("Update check failed due to an unexpected error. ExceptionType={ExceptionType}, Message={Message}",
                ex.GetType().Name, ex.Message, ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Any exception from disposing the client is swallowed, so teardown never throws.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _httpClient?.Dispose();
        }
        catch
        {
        }
    }
}

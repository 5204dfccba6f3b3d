using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Services.ElsaServer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.LintService;

/// <summary>
/// A JSON request to the local Elsa server and its JSON answer, for the text checks.
/// </summary>
internal static class ElsaServerJson
{
    private static readonly TimeSpan ServerStartTimeout = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Posts body as JSON and reads the answer as T. Null when the server does not start within
    /// a minute or cannot be reached, answers with a failure status, or its body is not T;
    /// cancellation is thrown.
    /// </summary>
    public static async Task<T?> PostAsync<T>(IElsaServerService server, string path, object body, ILogger logger,
        CancellationToken cancellationToken) where T : class
    {
        if (!server.IsRunning &&
            !await server.WaitUntilRunningAsync(ServerStartTimeout, cancellationToken).ConfigureAwait(false))
        {
            logger.LogWarning("The Elsa server is not running; {Path} is skipped", path);
            return null;
        }

        using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
        content.Headers.ContentType = new MediaTypeHeaderValue(ElsaConstant.ApplicationJson);

        HttpResponseMessage? response;
        try
        {
            response = await server.CallAsync(path, content, cancellationToken: cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException e)
        {
            logger.LogWarning(e, "{Path} could not be reached", path);
            return null;
        }

        using var _ = response;
        if (response == null)
        {
            return null;
        }

        var text = Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("{Path} failed: {Status}", path, response.StatusCode);
            return null;
        }

        try
        {
            return JsonConvert.DeserializeObject<T>(text);
        }
        catch (JsonException e)
        {
            logger.LogWarning(e, "{Path} answered with an unreadable body", path);
            return null;
        }
    }
}

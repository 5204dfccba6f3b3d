using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Authentication.Cognito;
using Elsa.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Mellatia;

/// <summary>
/// Asks the Mellatia GraphQL endpoint (<c>{MellatiaBaseUrl}/graphql</c> from the add-in's
/// configuration, unless given) for the signed-in viewer, with the stored ID token as Bearer. A
/// token that is no longer valid is refreshed first when a refresh is given.
/// </summary>
public sealed class MellatiaUserGraphqlService : IMellatiaUserGraphqlService
{
    private const string ViewerQuery =
        "query Viewer { viewer { id name avatar preferredUserId organizations { items { id name type " +
        "features { feature status } plugins { type name billingType status trialEnd } projects { items { id name } } } } } }";

    /// <summary>
    /// Each service owns one client, which Dispose releases. A request past 30 seconds ends in a
    /// cancellation exception.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly string? _graphqlUrl;
    private readonly ITokenProvider _tokenProvider;
    private readonly Func<CancellationToken, Task<bool>>? _tryRefreshTokenAsync;

    public MellatiaUserGraphqlService(ITokenProvider tokenProvider, string? graphqlUrl = null, Func<CancellationToken, Task<bool>>? tryRefreshTokenAsync = null)
    {
        _tokenProvider = tokenProvider;
        var baseUrl = ConfigurationManager.AppSettings["MellatiaBaseUrl"];
        // An explicit graphqlUrl wins. Otherwise a base of "X/" gives "X/graphql". A blank or
        // missing setting leaves the URL null, and every request then returns null.
        _graphqlUrl = graphqlUrl ?? (string.IsNullOrWhiteSpace(baseUrl) ? null : baseUrl!.TrimEnd('/') + "/graphql");
        _tryRefreshTokenAsync = tryRefreshTokenAsync;
    }

    /// <inheritdoc />
    public async Task<MellatiaViewer?> RequestCurrentUserAsync(CancellationToken cancellationToken)
    {
        var token = _tokenProvider.GetAuthTokenInfo();
        // A refresh is attempted only when the token is missing or no longer valid and a refresher
        // was given. If the refresh returns false, an existing token is still sent.
        if ((token == null || !token.IsValid(TimeProvider.System)) && _tryRefreshTokenAsync != null
            && await _tryRefreshTokenAsync(cancellationToken).ConfigureAwait(false))
        {
            // The token is read again because the refresh stores a new one rather than returning
            // it.
            token = _tokenProvider.GetAuthTokenInfo();
        }

        // Signed out, or no endpoint configured: there is no user to ask for.
        if (token == null || _graphqlUrl == null)
            return null;

        using var request = new HttpRequestMessage(HttpMethod.Post, _graphqlUrl)
        {
            Content = new StringContent(JsonConvert.SerializeObject(new { query = ViewerQuery }), Encoding.UTF8, "application/json")
        };
        request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token.IdToken);
        using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // A refused token gets its own exception type, so callers can tell it apart from other
        // HTTP failures.
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            throw new UnauthorizedAccessException("The user service refused the token: HTTP " + (int)response.StatusCode);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException("The user service answered HTTP " + (int)response.StatusCode);

        var body = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        var viewer = body["data"]?["viewer"];
        // GraphQL can answer HTTP 200 with errors and a null viewer. Only the first error message
        // is reported, and a null viewer without errors returns null.
        if (viewer == null || viewer.Type == JTokenType.Null)
        {
            if (body["errors"] is JArray { Count: > 0 } errors)
                throw new InvalidOperationException("The user service answered with errors: " + errors[0]?["message"]);
            return null;
        }

        var result = viewer.ToObject<MellatiaViewer>();
        // A user with no organizations is an error rather than null, so callers never receive an
        // empty organization list.
        if (result?.Organizations?.Items == null || result.Organizations.Items.Count == 0)
            throw new InvalidOperationException("The signed-in user belongs to no organization");
        return result;
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }
}

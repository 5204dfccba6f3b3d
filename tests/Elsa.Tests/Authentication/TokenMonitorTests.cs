using System;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Authentication.Cognito;
using Elsa.Authentication.Cognito.Signin;
using Elsa.Authentication.Storage;
using Elsa.AutoUpdate.Client;
using Elsa.Parameters.Monitoring;
using R3;
using Xunit;

namespace Elsa.Tests.Authentication;

/// <summary>
/// The sign-in token monitor, refreshing against a local token endpoint.
/// </summary>
[Collection("User data folders")]
public class TokenMonitorTests
{
    [Fact]
    public async Task RefusedRefreshToken_ClearsTheTokenAndSignalsNotAuthenticated()
    {
        using var tokenEndpoint = new LocalHttpServer((context, _) =>
        {
            context.Response.StatusCode = 400;
            var body = System.Text.Encoding.UTF8.GetBytes("{\"error\":\"invalid_grant\"}");
            context.Response.OutputStream.Write(body, 0, body.Length);
        });
        var (monitor, manager, storage) = NewMonitor(tokenEndpoint);
        var signalled = false;
        monitor.NotAuthenticatedSubject.Subscribe(_ => signalled = true);

        await monitor.StartMonitoringAsync(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);

        Assert.True(signalled);
        Assert.Null(storage.LoadToken());
        Assert.Equal(TokenRefreshFailureReason.Expired, manager.LastRefreshFailureReason);
        Assert.Contains("grant_type=refresh_token", tokenEndpoint.Requests[0].Body);
        Assert.Contains("refresh_token=refresh-token", tokenEndpoint.Requests[0].Body);
    }

    [Fact]
    public async Task UnreadableRefreshAnswer_IsTriedAgainOnlyAfterTheInterval()
    {
        using var tokenEndpoint = new LocalHttpServer((context, _) =>
        {
            var body = System.Text.Encoding.UTF8.GetBytes("Service Unavailable");
            context.Response.OutputStream.Write(body, 0, body.Length);
        });
        var (monitor, _, _) = NewMonitor(tokenEndpoint);

        await monitor.StartMonitoringAsync(new CancellationTokenSource(TimeSpan.FromSeconds(2)).Token);

        Assert.Single(tokenEndpoint.Requests);
    }

    /// <summary>
    /// The monitor over a stored token, refreshing at the endpoint every hour.
    /// </summary>
    private static (TokenMonitor, TokenManager, MellatiaTokenDpapiFileStorage) NewMonitor(LocalHttpServer tokenEndpoint)
    {
        var storage = MellatiaTokenDpapiFileStorage.CreateForCurrentUser("token-monitor-test");
        storage.StoreToken(new AuthTokenInfo("id-token", "access-token", "refresh-token").ToString());
        var settings = new ManagedLoginSettings(true, tokenEndpoint.BaseUrl, tokenEndpoint.BaseUrl, "client-id", "", "", new[] { tokenEndpoint.Port + 1 }, TimeSpan.FromSeconds(5));
        var provider = new TokenProvider(storage);
        var manager = new TokenManager(new AutoUpdateClient(tokenEndpoint.BaseUrl, "1.0.0", false, () => false), storage, provider,
            new CognitoClient(settings.ClientId, "local", settings.Domain), new ManagedLoginSigninService(settings));
        return (new TokenMonitor(provider, manager, TimeProvider.System, new ConstantMonitoringParameters()), manager, storage);
    }
}

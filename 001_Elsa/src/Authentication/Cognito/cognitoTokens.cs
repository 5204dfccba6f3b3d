namespace Elsa.Authentication.Cognito;

/// <summary>
/// The tokens the mock authentication hands out when sign-in is not used (licence-key mode or the
/// e2e bypass). They are placeholders, not JWTs: they carry no claims, no expiry and no licence.
/// </summary>
internal static class cognitoTokens
{
    public const string AccessToken = "mock-access-token";
    public const string IdToken = "mock-id-token";
    public const string RefreshToken = "mock-refresh-token";
}

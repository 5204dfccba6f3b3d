using System;
using Elsa.Authentication.Cognito.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Authentication.Cognito;

/// <summary>
/// The three tokens of a Cognito sign-in. The claims are read from the tokens without checking
/// their signatures (that happens once, at sign-in): user name, subject and e-mail from the ID
/// token, the expiry from the access token. Stored as the JSON that <see cref="ToString"/> writes
/// and <see cref="Parse"/> reads.
/// </summary>
public class AuthTokenInfo : IAuthTokenInfo
{
    [JsonConstructor]
    public AuthTokenInfo(string idToken, string accessToken, string refreshToken)
    {
        IdToken = idToken;
        AccessToken = accessToken;
        RefreshToken = refreshToken;

        var idClaims = TryDecode(idToken);
        var accessClaims = TryDecode(accessToken);
        Username = idClaims?.Value<string>("cognito:username");
        SubjectId = idClaims?.Value<string>("sub");
        Email = idClaims?.Value<string>("email");
        IssuedAt = ToUtc(idClaims?["iat"]);
        TokenExpiration = ToUtc(accessClaims?["exp"]);
    }

    public string IdToken { get; }

    public string AccessToken { get; }

    public string RefreshToken { get; }

    [JsonIgnore]
    public DateTime? TokenExpiration { get; }

    [JsonIgnore]
    public DateTime? IssuedAt { get; }

    [JsonIgnore]
    public string? Username { get; }

    [JsonIgnore]
    public string? SubjectId { get; }

    [JsonIgnore]
    public string? Email { get; }

    /// <summary>
    /// True while the access token has not expired. A token without an expiry is not valid.
    /// </summary>
    public bool IsValid(TimeProvider timeProvider)
    {
        return TokenExpiration is { } expiration && timeProvider.GetUtcNow().UtcDateTime < expiration;
    }

    /// <summary>
    /// Reads what <see cref="ToString"/> wrote. Throws when the text is not such JSON.
    /// </summary>
    public static AuthTokenInfo Parse(string json)
    {
        return JsonConvert.DeserializeObject<AuthTokenInfo>(json)
               ?? throw new FormatException("The stored token is empty");
    }

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }

    private static JObject? TryDecode(string token)
    {
        if (string.IsNullOrEmpty(token))
            return null;
        try
        {
            return IdTokenDecoder.DecodeClaims(token);
        }
        catch (ArgumentException)
        {
            // Not a JWT: the token carries no claims.
            return null;
        }
    }

    private static DateTime? ToUtc(JToken? unixSeconds)
    {
        if (unixSeconds == null || unixSeconds.Type != JTokenType.Integer)
            return null;
        return DateTimeOffset.FromUnixTimeSeconds(unixSeconds.Value<long>()).UtcDateTime;
    }
}

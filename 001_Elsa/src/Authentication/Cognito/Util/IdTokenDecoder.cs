using Elsa.Logging;
using JWT;
using JWT.Builder;
using JWT.Serializers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;

namespace Elsa.Authentication.Cognito.Util;

/// <summary>
/// Decodes an ID token that was issued by Cognito User Pool and extracts
/// the associated claims.
/// </summary>
/// <remarks>
/// Reference: https://github.com/jwt-dotnet/jwt/wiki
/// </remarks>
[AutoInterface]
public static class IdTokenDecoder
{
    /// <summary>
    /// Signature, expiry and issued-time checks are off, so decoding only reads the claims and also
    /// succeeds for expired tokens.
    /// </summary>
    private static readonly ValidationParameters ValidationParameters = ValidationParameters.None;

    private static readonly IDateTimeProvider DateTimeProvider = new UtcDateTimeProvider();
    private static readonly IJsonSerializer JsonSerializer = new JsonNetSerializer();
    private static readonly IBase64UrlEncoder UrlEncoder = new JwtBase64UrlEncoder();
    private static readonly IJwtValidator JwtValidator = new JwtValidator(JsonSerializer, DateTimeProvider, ValidationParameters);

    /// <summary>
    /// Decodes the id token and returns all of the claims that were included in the token.
    /// </summary>
    public static JObject DecodeClaims(string idToken)
    {
        try
        {
            // A new builder is created on each call, while the serializer and encoder are shared.
            var builder = JwtBuilder
                .Create()
                .WithValidationParameters(ValidationParameters)
                .WithSerializer(JsonSerializer)
                .WithUrlEncoder(UrlEncoder);

            var json = builder.Decode(idToken);
            return JObject.Parse(json);
        }
        catch (Exception ex)
        {
            // Whatever the decoder or JObject.Parse throws comes out as ArgumentException, with
            // the original kept as the inner exception.
            throw new ArgumentException("Unable to extract claims from Cognito \"Id\" token. Error message:" + ex.Message, ex);
        }
    }
}

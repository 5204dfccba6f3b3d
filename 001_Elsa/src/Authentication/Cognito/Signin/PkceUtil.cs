using System;
using System.Security.Cryptography;
using System.Text;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// PKCE (RFC 7636) values and random state/nonce strings, all base64url without padding.
/// </summary>
public static class PkceUtil
{
    /// <summary>
    /// A new code verifier (32 random bytes) and its S256 challenge.
    /// </summary>
    public static (string CodeVerifier, string CodeChallenge) CreatePkcePair()
    {
        var verifier = CreateRandomValue(32);
        using var sha256 = SHA256.Create();
        var challenge = Base64Url(sha256.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
        return (verifier, challenge);
    }

    /// <summary>
    /// <paramref name="byteCount"/> random bytes from the system's cryptographic generator.
    /// </summary>
    public static string CreateRandomValue(int byteCount)
    {
        var bytes = new byte[byteCount];
        using (var rng = RandomNumberGenerator.Create())
            rng.GetBytes(bytes);
        return Base64Url(bytes);
    }

    private static string Base64Url(byte[] bytes)
    {
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}

using System;

namespace Elsa.Authentication.Cognito;

/// <summary>
/// The token endpoint refused the refresh token (expired or revoked): only a new sign-in helps.
/// </summary>
public class RefreshTokenExpiredException : Exception
{
    public RefreshTokenExpiredException(string message) : base(message)
    {
    }
}

/*
 * Loads the stored token string and parses it into token info, returning null when nothing is
 * stored. Any load or parse error clears storage and also returns null.
 */
using Elsa.Authentication.Storage;
using System;

namespace Elsa.Authentication.Cognito;

[AutoInterface]
public class TokenProvider(ITokenStorage storage) : ITokenProvider
{
    public IAuthTokenInfo? GetAuthTokenInfo()
    {
        try
        {
            string? token = storage.LoadToken();
            if (token == null)
                return null;

            return AuthTokenInfo.Parse(token);
        }
        catch (Exception)
        {
            // delete token
            storage.ClearToken();
            return null;
        }
    }
}

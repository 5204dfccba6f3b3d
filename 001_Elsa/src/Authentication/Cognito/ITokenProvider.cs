/*
 * Supplies the current auth token info; the result may be null.
 */
using R3;

namespace Elsa.Authentication.Cognito;

public interface ITokenProvider
{
    IAuthTokenInfo? GetAuthTokenInfo();
}

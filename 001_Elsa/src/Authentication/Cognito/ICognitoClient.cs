/*
 * Declares a client that exchanges a refresh token for new token info, cancellably; the result may
 * be null.
 */
using Elsa.Parameters.Monitoring;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;

namespace Elsa.Authentication.Cognito;
public interface ICognitoClient
{
    Task<AuthTokenInfo?> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken);
}

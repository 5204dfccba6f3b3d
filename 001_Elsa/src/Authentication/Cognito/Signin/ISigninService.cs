/*
 * Declares a cancellable sign-in whose token info result may be null.
 */
using System.Threading.Tasks;
using System.Threading;

namespace Elsa.Authentication.Cognito.Signin;

public interface ISigninService
{
    Task<AuthTokenInfo?> SigninAsync(CancellationToken cancellationToken);
}

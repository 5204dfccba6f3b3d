using System.Threading;
using System.Threading.Tasks;
using Elsa.Lib;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// The sign-in used when Managed Login is not configured. Its sign-in page is not part of this
/// build, so it signs no one in: the caller gets no tokens and the user stays signed out.
/// </summary>
public sealed class SigninService : ISigninService
{
    private readonly ExceptionCatcher _exceptionCatcher;

    public SigninService(ExceptionCatcher exceptionCatcher)
    {
        _exceptionCatcher = exceptionCatcher;
    }

    /// <inheritdoc />
    public Task<AuthTokenInfo?> SigninAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ElsaLogger.Instance.CreateLogger(nameof(SigninService))
            .LogWarning("Sign-in without Managed Login has no sign-in page in this build; configure Managed Login to sign in");
        return Task.FromResult<AuthTokenInfo?>(null);
    }
}

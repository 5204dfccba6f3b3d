using System;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// A sign-in, logout or user-info step that failed. <see cref="StatusCode"/> holds the HTTP status
/// when a server answered with one.
/// </summary>
public class SigninException : Exception
{
    public SigninException(string message) : base(message)
    {
    }

    public SigninException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public SigninException(string message, Exception innerException, int statusCode) : base(message, innerException)
    {
        StatusCode = statusCode;
    }

    public int? StatusCode { get; }
}

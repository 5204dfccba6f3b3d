using System;
using System.Net.Http;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// The HTTP client a <see cref="MelsanixLoginUserInfoClient"/> uses when it is given none. Each
/// access makes a new one, because that user-info client disposes the client it did not get.
/// </summary>
internal static class MelsanixLoginUserInfoHttpClient
{
    public static HttpClient Instance => new() { Timeout = TimeSpan.FromSeconds(30) };
}

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// The authorization response the browser brought to the loopback listener, with the redirect URI
/// the listener was reached on (the token exchange must send the same one).
/// </summary>
public sealed record LoopbackCallbackResult(string RedirectUri, string State, string Code);

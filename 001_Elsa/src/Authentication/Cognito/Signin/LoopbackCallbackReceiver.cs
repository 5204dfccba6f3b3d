using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Listens on the first free port of <c>redirectPorts</c> on 127.0.0.1 for the browser's redirect
/// back from the Managed Login pages, answers it with a short page, and hands the caller what the
/// redirect carried. Each wait for the browser ends after <c>timeout</c>.
/// </summary>
public sealed class LoopbackCallbackReceiver
{
    private const string SigninOkMessage = "Sign-in is complete. You can close this window.";
    private const string SigninFailMessage = "Sign-in failed. You can close this window.";

    private readonly IReadOnlyList<int> _redirectPorts;
    private readonly TimeSpan _timeout;
    private ILogger? _logger;

    public LoopbackCallbackReceiver(IReadOnlyList<int> redirectPorts, TimeSpan timeout)
    {
        _redirectPorts = redirectPorts ?? Array.Empty<int>();
        _timeout = timeout;
    }

    private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(LoopbackCallbackReceiver));

    /// <summary>
    /// Starts listening, calls <paramref name="openBrowser"/> with the redirect URI, and returns the
    /// authorization code and state of the redirect that comes back.
    /// </summary>
    public async Task<LoopbackCallbackResult> ReceiveCodeAsync(Func<string, Task> openBrowser, CancellationToken cancellationToken)
    {
        var (listener, redirectUri) = Start(bindAllAddresses: false);
        try
        {
            var request = WaitForRequestAsync(listener, cancellationToken);
            await OpenAsync(openBrowser, redirectUri, request).ConfigureAwait(false);
            return ReadCode(await request.ConfigureAwait(false), redirectUri);
        }
        finally
        {
            listener.Close();
        }
    }

    /// <summary>
    /// For a priming page opened first: <paramref name="openPrimingPage"/> opens it and returns the
    /// real authorize URL. Whatever the priming redirect brings back, the browser is sent on to
    /// that URL, and the code of the redirect after it is returned.
    /// </summary>
    public async Task<LoopbackCallbackResult> ReceiveCodeAfterRedirectAsync(Func<string, Task<string>> openPrimingPage, CancellationToken cancellationToken)
    {
        var (listener, redirectUri) = Start(bindAllAddresses: false);
        try
        {
            var primingRequest = WaitForRequestAsync(listener, cancellationToken);
            string authorizeUrl = string.Empty;
            await OpenAsync(async uri => authorizeUrl = await openPrimingPage(uri).ConfigureAwait(false), redirectUri, primingRequest).ConfigureAwait(false);

            var primingContext = await primingRequest.ConfigureAwait(false);
            primingContext.Response.Redirect(authorizeUrl);
            primingContext.Response.Close();

            var request = await WaitForRequestAsync(listener, cancellationToken).ConfigureAwait(false);
            return ReadCode(request, redirectUri);
        }
        finally
        {
            listener.Close();
        }
    }

    /// <summary>
    /// Starts listening, calls <paramref name="open"/> with the redirect URI, and waits for the
    /// browser to come back (the end of a logout). The browser is shown <paramref name="okMessage"/>,
    /// or <paramref name="failMessage"/> when the redirect carries an error (then this throws
    /// <see cref="SigninException"/>). With <paramref name="idpSignOutHandoffUrl"/>, the page sends
    /// the browser on to that URL.
    /// </summary>
    public async Task ReceiveCompletionAsync(
        Func<string, Task> open,
        string okMessage,
        string failMessage,
        CancellationToken cancellationToken = default,
        bool bindAllAddresses = false,
        string? idpSignOutHandoffUrl = null)
    {
        var (listener, redirectUri) = Start(bindAllAddresses);
        try
        {
            var request = WaitForRequestAsync(listener, cancellationToken);
            await OpenAsync(open, redirectUri, request).ConfigureAwait(false);
            var context = await request.ConfigureAwait(false);

            var error = context.Request.QueryString["error"];
            if (error != null)
            {
                Respond(context, failMessage, null);
                throw new SigninException("The logout redirect carried an error: " + error);
            }

            Respond(context, okMessage, idpSignOutHandoffUrl);
        }
        finally
        {
            listener.Close();
        }
    }

    private (HttpListener Listener, string RedirectUri) Start(bool bindAllAddresses)
    {
        foreach (var port in _redirectPorts)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + (bindAllAddresses ? "+" : "127.0.0.1") + ":" + port + "/");
            try
            {
                listener.Start();
                Logger.LogDebug("Loopback listener started on port {Port}", port);
                return (listener, "http://127.0.0.1:" + port + "/");
            }
            catch (Exception ex) when (ex is HttpListenerException or SocketException)
            {
                // The port is taken (by another receiver of this flow or another program).
                listener.Close();
            }
        }

        throw new SigninException("None of the loopback ports is free: " + string.Join(",", _redirectPorts));
    }

    private static async Task OpenAsync(Func<string, Task> open, string redirectUri, Task pendingRequest)
    {
        try
        {
            await open(redirectUri).ConfigureAwait(false);
        }
        catch
        {
            // The listener is closed by the caller, which faults the pending wait; observe it.
            _ = pendingRequest.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            throw;
        }
    }

    /// <summary>
    /// The next request other than the browser's favicon. Stopping the listener is the only way to
    /// end GetContextAsync, so cancellation and the timeout stop it.
    /// </summary>
    private async Task<HttpListenerContext> WaitForRequestAsync(HttpListener listener, CancellationToken cancellationToken)
    {
        using var waitCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        waitCancellation.CancelAfter(_timeout);
        using (waitCancellation.Token.Register(listener.Stop))
        {
            try
            {
                while (true)
                {
                    var context = await listener.GetContextAsync().ConfigureAwait(false);
                    if (context.Request.Url.AbsolutePath.EndsWith("/favicon.ico", StringComparison.OrdinalIgnoreCase))
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                        continue;
                    }

                    return context;
                }
            }
            catch (Exception) when (waitCancellation.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new TimeoutException("The browser did not come back within " + _timeout);
            }
        }
    }

    private static LoopbackCallbackResult ReadCode(HttpListenerContext context, string redirectUri)
    {
        var query = context.Request.QueryString;
        var error = query["error"];
        var code = query["code"];
        if (error != null || string.IsNullOrEmpty(code))
        {
            Respond(context, SigninFailMessage, null);
            throw new SigninException("The sign-in redirect carried no code: " + (error ?? "no error") + " " + query["error_description"]);
        }

        Respond(context, SigninOkMessage, null);
        return new LoopbackCallbackResult(redirectUri, query["state"] ?? string.Empty, code);
    }

    private static void Respond(HttpListenerContext context, string message, string? nextUrl)
    {
        var refresh = nextUrl == null
            ? string.Empty
            : "<meta http-equiv=\"refresh\" content=\"0;url=" + WebUtility.HtmlEncode(nextUrl) + "\">";
        var html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" + refresh + "</head><body><p>"
                   + WebUtility.HtmlEncode(message) + "</p></body></html>";
        var bytes = Encoding.UTF8.GetBytes(html);
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}

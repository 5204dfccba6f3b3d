#nullable enable
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Lib;
using Microsoft.Web.WebView2.Core;

namespace Elsa.Forms.SigninForm;

/// <summary>
/// The add-in's sign-in window: shows the user pool's sign-in page and waits for the page to go to
/// the redirect address, which it does not load: it takes that address and closes.
/// </summary>
public sealed class SigninForm : DpiAwareWebViewForm
{
    private static readonly Size DesignWindowSize = new(480, 640);

    private readonly string _authorizeUrl;
    private readonly string _redirectUri;

    /// <summary>
    /// Completes once: with the redirect address, or with null when the window closes first. The
    /// caller goes on after the window's event, not inside it.
    /// </summary>
    private readonly TaskCompletionSource<Uri?> _redirect = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <param name="authorizeUrl">The sign-in page.</param>
    /// <param name="redirectUri">Where the page sends the user after signing in, with the code or the error.</param>
    public SigninForm(ExceptionCatcher exceptionCatcher, string authorizeUrl, string redirectUri) : base(exceptionCatcher)
    {
        _authorizeUrl = authorizeUrl;
        _redirectUri = redirectUri;
        FormClosed += (_, _) => _redirect.TrySetResult(null);
    }

    protected override Size DesignClientSize96 => DesignWindowSize;

    protected override Size DesignMinSize96 => DesignWindowSize;

    /// <summary>
    /// Shows the window at the sign-in page and returns the redirect address the page went to;
    /// null when the window was closed without one. Cancellation closes the window.
    /// </summary>
    public async Task<Uri?> GetRedirectAsync(CancellationToken cancellationToken)
    {
        Show();
        using (cancellationToken.Register(() => RunOnWinFormsSc(Close)))
        {
            _ = ExceptionCatcher.RunAsync(nameof(GetRedirectAsync), () => NavigateTo(NavigationType.URL, _authorizeUrl));
            return await _redirect.Task;
        }
    }

    protected override void InitializeThis()
    {
        InitializeDpiBase();
        Name = "SigninForm";
        Text = @"Sign in";
        StartPosition = FormStartPosition.CenterScreen;
        TopMost = true;
        ShowInTaskbar = true;
    }

    protected override void InitializeWebView()
    {
        baseWebView.CreationProperties = null;
        baseWebView.DefaultBackgroundColor = Color.White;
        baseWebView.Name = "baseWebView";
        baseWebView.Dock = DockStyle.Fill;
        baseWebView.NavigationStarting += OnNavigationStarting;
    }

    private void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        if (!e.Uri.StartsWith(_redirectUri, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        e.Cancel = true;
        _redirect.TrySetResult(new Uri(e.Uri));
        RunOnWinFormsSc(Close);
    }
}

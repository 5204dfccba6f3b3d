/*
 * Hosts a web page in a dialog, loads it once on demand, and reacts to the messages the page posts
 * back. EnsureWebViewInitialized hands LoadContent to the base form's RunOnWinFormsSc. LoadContent
 * registers an init script built from the user id and settings, then navigates to index.html.
 * MessageReceived then closes the dialog or opens the FAQ page, depending on the message type. The
 * base class supplies the web view and sizing through the overridden design sizes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.UserId;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;

#nullable enable
namespace Elsa.Forms.BetaFeatureForm;

public class BetaFeatureForm : DpiAwareWebViewForm
{
    private readonly FormSettings _settings;

    private readonly UserId.UserId _userId;

    private readonly System.ComponentModel.IContainer? components;

    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger("BetaFeatureForm");

    private static readonly Size DesignClientSize = new Size(560, 350);

    private static readonly Size DesignMinSize = new Size(400, 300);

    /// <summary>
    /// Set before loading is scheduled, so later calls to EnsureWebViewInitialized never start a
    /// second load, even if the first one fails.
    /// </summary>
    private bool _webViewInitialized;

    protected override Size DesignClientSize96 => DesignClientSize;

    protected override Size DesignMinSize96 => DesignMinSize;

    public BetaFeatureForm(UserId.UserId userId, FormSettings settings, ExceptionCatcher exceptionCatcher)
        : base(exceptionCatcher, 8)
    {
        _userId = userId;
        _settings = settings;
    }

    public void EnsureWebViewInitialized()
    {
        if (!_webViewInitialized)
        {
            _webViewInitialized = true;
            RunOnWinFormsSc(LoadContent);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    protected override void InitializeThis()
    {
        InitializeDpiBase();
        base.Name = "BetaFeatureForm";
        Text = "Beta Features";
        base.StartPosition = FormStartPosition.CenterScreen;
    }

    protected override void InitializeWebView()
    {
        baseWebView.AllowExternalDrop = false;
        baseWebView.CreationProperties = null;
        baseWebView.DefaultBackgroundColor = Color.White;
        baseWebView.Location = new Point(1, 1);
        baseWebView.Name = "baseWebView";
        baseWebView.TabIndex = 0;
        baseWebView.Dock = DockStyle.Fill;
        baseWebView.ZoomFactor = 1.0;
        base.Padding = new Padding(1);
    }

    private async void LoadContent()
    {
        _logger.LogInformation("BetaFeatureForm.Initialize invoked https://app.local/ InvokeRequired={InvokeRequired} TID={TID} SC={SC} Debugger.IsAttached={DebuggerIsAttached}", InvokeRequired, Environment.CurrentManagedThreadId, SynchronizationContext.Current?.GetType().FullName ?? "(none)", Debugger.IsAttached);
        try
        {
            // An async void method cannot be awaited by its caller, so when called off the UI
            // thread it re-enters itself through Invoke and this pass returns; only the UI-thread
            // pass loads the page.
            if (InvokeRequired)
            {
                Invoke((System.Action)LoadContent);
                return;
            }
            string text = "index.html";
            // With a debugger attached, the page is read from a local build output folder instead
            // of the relative index.html.
            if (Debugger.IsAttached)
            {
                text = Path.Combine("C:\\GitHub\\elsa-excel-helper", "fe\\dist\\browser", "index.html");
            }
            // The script is registered before NavigateTo so that it is already in place when the
            // page loads.
            RegisterDocumentStartScript(BuildInitScript(_userId, _settings));
            _logger.LogInformation("Calling NavigateTo(HtmlPath={HtmlPath})", text);
            await NavigateTo(NavigationType.Path, text);
            _logger.LogInformation("Call to NavigateTo(HtmlPath=\"index.html\") completed");
        }
        catch (Exception ex)
        {
            // Because NavigateTo is awaited, its failures arrive here too; they are only logged,
            // and the dialog stays open with whatever content it has.
            _logger.LogError(ex, "Beta dialog initialization error");
        }
    }

    public override void MessageReceived(string jsonString)
    {
        BaseMessageType baseMessageType = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, SharedJsonSerializerSettings.UpperCaseIndented);
        // Null results and details-pane clicks are dropped. Any type other than the two handled
        // below is ignored as well, and matching is case-sensitive.
        if (baseMessageType == null || baseMessageType.Type == "DetailsPaneClickedEvent")
        {
            return;
        }
        if (baseMessageType.Type == "ExitBetaDialog")
        {
            // Close must run on the UI thread, so a call from another thread is marshalled through
            // Invoke.
            if (InvokeRequired)
            {
                Invoke(new System.Action(Close));
            }
            else
            {
                Close();
            }
        }
        else if (baseMessageType.Type == "openFaq")
        {
            OpenFaq();
        }
    }

    private void OpenFaq()
    {
        try
        {
            // UseShellExecute lets the shell open the link in the default browser; launch errors
            // are logged, not rethrown.
            Process.Start(new ProcessStartInfo("https://faq.example/article/94-beta-features#labeling")
            {
                UseShellExecute = true
            });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error opening FAQ link");
        }
    }
}

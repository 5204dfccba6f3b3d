/*
 * Shows a WebView2 page where the user enters a licence key, and turns the page's messages into
 * one awaited result. The constructor creates the completion source, hooks form closing and starts
 * navigation. GetLicenseKeyAsync shows the form and awaits that source. MessageReceived validates
 * a submitted key by parsing its claims and checking them against the system clock, then replies
 * to the page with a success or error message tagged with the page's message id. The source
 * completes with the key on success, with null on close, or as cancelled through the token; only
 * the first of these takes effect.
 */
#nullable enable
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Authentication.LicenseKey;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace Elsa.Forms.LicenceKeyForm;

/// <summary>
/// Form for displaying React-based license key input interface.
/// Extends DpiAwareWebViewForm to provide WebView2-based React integration.
/// </summary>
[PublicAPI]
public class LicenseKeyForm : DpiAwareWebViewForm
{
    private static readonly ExceptionCatcher _exceptionCatcher = new();
    /// <summary>
    /// Completed at most once, because every completion uses the Try methods; a later valid key,
    /// close or cancellation after the first outcome is ignored.
    /// </summary>
    private readonly TaskCompletionSource<LicenseKeyInfo?> _tcs;
    private readonly System.ComponentModel.IContainer? components;
    private readonly ILogger? _logger = ElsaLogger.Instance.CreateLogger<LicenseKeyForm>();

    /// <summary>
    /// Design sizes in 96-DPI units, handed to the DPI-aware base through the two overrides below;
    /// the minimum equals the window size, so the content cannot be shrunk below 360 by 493.
    /// </summary>
    private static readonly Size DesignWindowSize = new(360, 493);
    // Minimum size needed for content to be fully visible
    private static readonly Size DesignMinimumSize = new(360, 493);

    protected override Size DesignClientSize96 => DesignWindowSize;

    protected override Size DesignMinSize96 => DesignMinimumSize;

    public LicenseKeyForm(ExceptionCatcher exceptionCatcher) : base(exceptionCatcher)
    {
        _tcs = new TaskCompletionSource<LicenseKeyInfo?>();
        // Subscribed before navigation starts, so closing the window at any point still releases a
        // caller awaiting GetLicenseKeyAsync.
        FormClosed += OnFormClosed;
        
        // Fire-and-forget from the constructor; the page loads while construction returns, and
        // exceptions are routed through the exception catcher instead of being thrown here.
        InitializeAsync();
    }

    private void OnFormClosed(object sender, FormClosedEventArgs e)
    {
        // Null means the window closed without a valid key; if a key was already accepted this
        // does nothing.
        _tcs.TrySetResult(null);
    }

    /// <summary>
    /// Shows the license key form and waits for user input.
    /// </summary>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>LicenseKeyInfo if user provides a key, null if closed.</returns>
    public async Task<LicenseKeyInfo?> GetLicenseKeyAsync(CancellationToken cancellationToken)
    {
        // Show is non-modal, so the UI message loop keeps running and page messages arrive while
        // this method awaits.
        Show();

        // Register cancellation to cancel the pending result
        cancellationToken.Register(() => _tcs.TrySetCanceled());

        // Throws a cancellation exception if the token fires before a key is accepted or the
        // window closes.
        return await _tcs.Task;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
        }

        base.Dispose(disposing);
    }
    
    protected override void InitializeThis()
    {
        InitializeDpiBase(); // https://learn.microsoft.com/en-us/dotnet/api/system.windows.forms.form.autoscalemode?view=windowsdesktop-8.0
        
        Name = "LicenseKeyForm";
        Text = @"End User License Agreement";
        TopLevel = true;
        // Keeps the dialog above other windows so the user cannot lose it behind other windows
        // while a caller waits on it.
        TopMost = true;
        ShowInTaskbar = true;
    }

    protected override void InitializeWebView()
    {
        baseWebView.AllowExternalDrop = true;
        baseWebView.CreationProperties = null;
        baseWebView.DefaultBackgroundColor = System.Drawing.Color.White;
        baseWebView.Location = new System.Drawing.Point(-1, -1);
        baseWebView.Name = "webView21";
        baseWebView.TabIndex = 0;
        // Fill docking sets the final bounds, so the location above only applies before docking
        // takes effect.
        baseWebView.Dock = DockStyle.Fill; // Dock to the form
        baseWebView.ZoomFactor = 1D;
    }
    
    private async void InitializeAsync()
        => await _exceptionCatcher.RunAsync(nameof(InitializeAsync), InitializeAsyncInternal);

    /// <summary>
    /// Picks the page path. With the feature flag on and no debugger, this navigates to
    /// "/index.html?MellatiaAuth=true"; with a debugger attached, the path is first combined with
    /// the React folder paths.
    /// </summary>
    private async Task InitializeAsyncInternal()
    {
        // The query flag tells the page to use Mellatia authentication.
        var devPath = FeatureConfiguration.MellatiaAuthentication
            ? "/index.html?MellatiaAuth=true"
            : "/index.html";

        var appUrl = devPath;

        if (System.Diagnostics.Debugger.IsAttached)
            appUrl = Path.Combine(PathLib.OfficeReactFolder, PathLib.WebOfficeRelativePath, appUrl);

        await NavigateTo(NavigationType.Path, appUrl);
    }

    /// <summary>
    /// Parses the JSON twice: once as the base type to read Type, then as the concrete message type
    /// for its payload. Unknown types are ignored.
    /// </summary>
    public override void MessageReceived(string jsonString)
    {
        var settings = SharedJsonSerializerSettings.UpperCaseIndented;
        var receivedMessage = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, settings);
        
        // Deserialization yields null for a JSON null body; nothing is sent back in that case.
        if (receivedMessage == null)
        {
            return;
        }

        switch (receivedMessage.Type)
        {
            case MessageTypes.LicenseKeyMessage:
            {
                var receivedMessageValue = JsonConvert.DeserializeObject<LicenseKeyMessage>(jsonString, settings);
                // Any missing level of the message or payload leaves these values null rather than
                // throwing.
                var licenseKey = receivedMessageValue?.Payload?.LicenseKey;
                var licenseKeyName = receivedMessageValue?.Payload?.LicenseKeyName;
                var messageId = receivedMessageValue?.Payload?.MessageId;

                if (licenseKey is not null)
                {
                    try
                    {
                        // A null result and a thrown exception are both reported to the page as a
                        // claims parse failure.
                        var claimInfo = LicenseKeyClaimInfo.Parse(licenseKey);
                        
                        if (claimInfo is null)
                        {
                            _logger?.LogError("Failed to parse license key claims");
                            SendValidationResult(LicenseKeyErrorReason.ClaimsParseFailure, messageId);
                        }
                        else if (claimInfo.IsValid(TimeProvider.System))
                        {
                            // The success reply goes out before the result is set, so the page
                            // hears back before the awaiting caller resumes.
                            SendValidationSuccessResult(messageId);
                            
                            var licenseKeyInfo = new LicenseKeyInfo(licenseKey, licenseKeyName);
                            _tcs.TrySetResult(licenseKeyInfo);
                        }
                        else
                        {
                            // Any claims that fail IsValid are reported as expired, whatever the
                            // reason they failed.
                            _logger?.LogInformation("License expired");
                            SendValidationResult(LicenseKeyErrorReason.Expired, messageId);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger?.LogError("Failed to parse license key; Ex: {@Ex}", e);
                        SendValidationResult(LicenseKeyErrorReason.ClaimsParseFailure, messageId);
                    }
                }
                else
                {
                    _logger?.LogError("License key is null");
                    SendValidationResult(LicenseKeyErrorReason.ClaimsParseFailure, messageId);
                    // Same effect as the break below; a missing key leaves the task pending so the
                    // user can try again.
                    return;
                }

                break;
            }

            case MessageTypes.CloseDialogMessage:
                // Completes with null like closing the window, but the form itself is not closed
                // here.
                _tcs.TrySetResult(null);
                break;
        }
    }

    /// <summary>
    /// Echoes the page's message id so the page can match the reply to its request; replies use
    /// camelCase, while incoming messages are read with the upper-case settings.
    /// </summary>
    private void SendValidationSuccessResult(int? messageId)
    {
        var resultMessage = new LicenseKeyValidationResultMessage(
            new LicenseKeyValidationSuccessPayload(),
            MessageTypes.LicenseKeyValidationResultMessage, 
            messageId);
        var settings = SharedJsonSerializerSettings.CamelCaseIndented;
        var json = JsonConvert.SerializeObject(resultMessage, settings);
        SendMessage(json);
    }

    /// <summary>
    /// Maps each reason to the string the page receives; a value outside the enum throws.
    /// </summary>
    private static string ErrorReasonToString(LicenseKeyErrorReason errorReason)
    {
        return errorReason switch
        {
            LicenseKeyErrorReason.Expired => "license_expired",
            LicenseKeyErrorReason.ClaimsParseFailure => "license_claims_parse_failure",
            _ => throw new ArgumentOutOfRangeException(nameof(errorReason), errorReason, null)
        };
    }

    private enum LicenseKeyErrorReason
    {
        ClaimsParseFailure,
        Expired
    }
    
    private void SendValidationResult(LicenseKeyErrorReason errorReason, int? messageId)
    {
        var resultMessage = new LicenseKeyValidationResultMessage(
            new LicenseKeyValidationErrorPayload(ErrorReasonToString(errorReason)), MessageTypes.LicenseKeyValidationResultMessage, messageId);
        var settings = SharedJsonSerializerSettings.CamelCaseIndented;
        var json = JsonConvert.SerializeObject(resultMessage, settings);
        SendMessage(json);
    }
}

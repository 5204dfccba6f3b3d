#nullable enable
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Authentication.LicenseKey;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Newtonsoft.Json;

namespace Elsa.Forms.LicenseKeyManagementForm;

/// <summary>
/// Shows the stored licence key (its name, type and expiry) on the licence page; the page can
/// clear the key or close the window.
/// </summary>
public class LicenseKeyManagementForm : DpiAwareWebViewForm
{
    /// <summary>
    /// The size at 96 DPI serves as both the design client size and the minimum size, so the window
    /// cannot be made smaller than its design.
    /// </summary>
    private static readonly Size DesignWindowSize = new(360, 493);

    private readonly ILicenseKeyAuthenticationService _licenseKeyAuthenticationService;
    private readonly ExceptionCatcher _exceptionCatcher;

    protected override Size DesignClientSize96 => DesignWindowSize;

    protected override Size DesignMinSize96 => DesignWindowSize;

    public LicenseKeyManagementForm(ILicenseKeyAuthenticationService licenseKeyAuthenticationService, ExceptionCatcher exceptionCatcher)
        : base(exceptionCatcher)
    {
        _licenseKeyAuthenticationService = licenseKeyAuthenticationService;
        _exceptionCatcher = exceptionCatcher;
    }

    protected override void InitializeThis()
    {
        InitializeDpiBase();
        Name = "LicenseKeyManagementForm";
        Text = @"License";
        TopLevel = true;
        // TopMost keeps the window above non-topmost windows, Word's included, while it is open.
        TopMost = true;
        ShowInTaskbar = true;
    }

    protected override void InitializeWebView()
    {
        baseWebView.DefaultBackgroundColor = Color.White;
        baseWebView.Name = "webView21";
        baseWebView.Dock = DockStyle.Fill;
    }

    /// <summary>
    /// Shows the window, opens the management view of the licence page and sends it the stored key.
    /// </summary>
    public async void ShowManagement()
    {
        // The window is shown before navigation starts. The key is sent only after NavigateTo
        // completes, so it reaches the management view.
        Show();
        await _exceptionCatcher.RunAsync(nameof(ShowManagement), async () =>
        {
            await NavigateTo(NavigationType.Path, "/index.html?view=management");
            SendLicenseManagementData();
        });
    }

    private void SendLicenseManagementData()
    {
        var info = _licenseKeyAuthenticationService.GetLicenseKeyProvider().GetLicenseKeyInfo();
        var claims = info?.GetLicenseKeyClaimInfo();
        // If no key is stored or its claims cannot be read, the message is still sent, with a null
        // payload.
        var payload = info == null || claims == null
            ? null
            : new LicenseManagementDataMessagePayload(info.LicenseKeyName, claims.Exp, claims.Config.LicenseType);
        var message = new LicenseManagementDataMessage(payload, MessageTypes.LicenseManagementDataMessage);
        SendMessage(JsonConvert.SerializeObject(message, SharedJsonSerializerSettings.CamelCaseIndented));
    }

    public override void MessageReceived(string jsonString)
    {
        // Only Type is read here; unknown types and a null body are ignored.
        var received = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, SharedJsonSerializerSettings.UpperCaseIndented);
        switch (received?.Type)
        {
            case MessageTypes.ClearLicenseKeyMessage:
                // The key is cleared before the window closes; if clearing throws, the window
                // stays open.
                _licenseKeyAuthenticationService.ClearLicenseKey();
                Close();
                break;
            case MessageTypes.CloseDialogMessage:
                Close();
                break;
        }
    }
}

using Elsa.AutoUpdate;
using Elsa.Configuration;
using Microsoft.Extensions.Logging;
using R3;

namespace Elsa;

/// <summary>
/// Auto update: the user's switch (which the licence or organisation must allow), the update check
/// while the add-in is active, and the install of an update found.
/// </summary>
public partial class ThisAddIn
{
    private IAutoUpdateMonitorManager? _autoUpdateMonitorManager;
    private volatile PendingUpdate? _pendingUpdate;

    /// <summary>
    /// Switches auto update on or off and saves the choice; refused while the licence or
    /// organisation does not grant it.
    /// </summary>
    public void OnAutoUpdateEnabledToggled()
    {
        _autoUpdateSettingService.ToggleAutoUpdateEnabled();
    }

    /// <summary>
    /// Installs the update found: asks to restart Word, then starts the installer and quits Word.
    /// </summary>
    public void OnUpdateButtonClicked()
    {
        var update = _pendingUpdate;
        if (update == null)
            return;
        var result = WordRestarter.ShowRestartDialog(Application, update);
        if (result != null)
            Logger.LogInformation("Update {Version} not installed: {Result}", update.NewVersion, result);
    }

    private void StartAutoUpdateSetting()
    {
        _autoUpdateSettingService = new AutoUpdateSettingService(false, _licenseKeyAuthenticationService);
        _subscriptions.Add(_autoUpdateSettingService.IsFeatureEnabled.Subscribe(enabled =>
            PostToUi(nameof(Ribbon.OnAutoUpdateFeatureEnableChanged), () => _ribbon?.OnAutoUpdateFeatureEnableChanged(enabled))));
        _subscriptions.Add(_autoUpdateSettingService.IsEnabledObservable.Subscribe(_ =>
            PostToUi(nameof(Ribbon.InvalidateAutoUpdate), () => _ribbon?.InvalidateAutoUpdate())));
    }

    /// <summary>
    /// The check runs while auto update is on; the update server knows the user by the licence key
    /// (licence-key mode) or the sign-in's access token.
    /// </summary>
    private void StartAutoUpdateMonitor()
    {
        _autoUpdateMonitorManager ??= UpdateServiceFactory.Create(
            _catcher,
            _autoUpdateClient,
            GetUpdateServerAuthToken(),
            _autoUpdateSettingService,
            GetUpdateCategory(),
            GetAppVersion(),
            _monitoringParameters,
            OnUpdateAvailable);
        _autoUpdateMonitorManager.StartMonitoring();
    }

    private string GetUpdateServerAuthToken()
    {
        if (FeatureConfiguration.UseLicenseKey)
            return _licenseKeyAuthenticationService.GetLicenseKeyProvider().GetLicenseKeyInfo()?.LicenseKey ?? string.Empty;
        return _authenticationService.GetTokenProvider().GetAuthTokenInfo()?.AccessToken ?? string.Empty;
    }

    private static UpdateCategory GetUpdateCategory()
    {
        var dev = FeatureConfiguration.IsDevMode;
        if (FeatureConfiguration.MellatiaAuthentication)
            return dev ? UpdateCategory.MellatiaDev : UpdateCategory.Mellatia;
        if (FeatureConfiguration.UseLicenseKey)
            return dev ? UpdateCategory.MelsanixLicenseDev : UpdateCategory.MelsanixLicense;
        return dev ? UpdateCategory.MelsanixOnlineDev : UpdateCategory.MelsanixOnline;
    }

    /// <summary>
    /// Called from the update check's thread: the ribbon shows the update button.
    /// </summary>
    private void OnUpdateAvailable(PendingUpdate update)
    {
        _pendingUpdate = update;
        Logger.LogInformation("Update {Version} is ready to install", update.NewVersion);
        PostToUi(nameof(OnUpdateAvailable), () => _ribbon?.InvalidateControl("btnUpdateAvailable"));
    }
}

using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Authentication.Cognito;
using Elsa.Authentication.Cognito.Signin;
using Elsa.Authentication.LicenseKey;
using Elsa.Authentication.Storage;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Mellatia;
using Elsa.Parameters.Monitoring;
using Microsoft.Extensions.Logging;
using R3;

namespace Elsa;

/// <summary>
/// Activation: the sign-in and the licence-key check as FeatureConfiguration selects them. The
/// add-in becomes active only when both pass; with no usable licence key it stays inactive.
/// </summary>
public partial class ThisAddIn
{
    /// <summary>
    /// The file the licence key is stored in (LicenseKeyProvider reads the same file).
    /// </summary>
    private const string LicenseKeyFileName = "license_key_info.json";

    /// <summary>
    /// The ribbon's add-in toggle: deactivates an active add-in, otherwise starts the activation
    /// (which may show the sign-in or the licence-key form and returns before the user answers).
    /// </summary>
    public void OnAddinEnabledToggled()
    {
        if (StartupFailed || ActivationInProgress)
            return;

        if (AddinActive)
        {
            Deactivate();
            _settings.EnableAddin = false;
            return;
        }

        _ = _catcher.RunAsync(nameof(OnAddinEnabledToggled), ActivateAsync);
    }

    /// <summary>
    /// The licence-key entry: activates the add-in through the licence-key form when it is not
    /// active; when it is, checks the licence key again (a valid stored key passes at once).
    /// </summary>
    public void ActivateFromLicenseKey()
    {
        if (!AddinActive)
        {
            OnAddinEnabledToggled();
            return;
        }

        _ = _catcher.RunAsync(nameof(ActivateFromLicenseKey), () => _licenseKeyAuthenticationService.Activate());
    }

    public void ShowLicenseKeyManagementForm()
    {
        _ = _licenseKeyManagementFormManager.ShowLicenseKeyManagementForm();
    }

    /// <summary>
    /// The monitoring parameters can be edited only where they are saved (Mellatia developer
    /// builds); elsewhere no window opens.
    /// </summary>
    public void ShowMonitoringParameterSettings()
    {
        _catcher.Run(nameof(ShowMonitoringParameterSettings),
            () => MonitoringParametersSettingWindowFactory.CreateMonitoringParametersSettingWindow(_monitoringParameters)?.Show());
    }

    public void RefreshToken()
    {
        _ = _catcher.RunAsync(nameof(RefreshToken), async () =>
        {
            if (!await _authenticationService.TryRefreshTokenAsync(CancellationToken.None))
                Logger.LogWarning("The token could not be refreshed; a new sign-in is needed");
            _ribbon?.OnAddinEnabledChanged();
        });
    }

    /// <summary>
    /// Signs out and deactivates the add-in.
    /// </summary>
    public void Logout()
    {
        _ = _catcher.RunAsync(nameof(Logout), async () =>
        {
            await _authenticationService.Logout();
            _mellatiaUserInfoService.ResetCurrentUser();
            if (AddinActive)
            {
                Deactivate();
                _settings.EnableAddin = false;
            }
        });
    }

    /// <summary>
    /// Signing out is offered where the add-in signs in; a licence key has no sign-out.
    /// </summary>
    public bool IsLogoutButtonVisible() => AddinActive && !FeatureConfiguration.UseLicenseKey;

    /// <summary>
    /// The sign-in service the build selects (in licence-key mode it signs nobody in: the licence
    /// key is the check), and the user information read through it.
    /// </summary>
    private void StartAuthentication()
    {
        var appSettings = ConfigurationManager.AppSettings;
        // Managed Login (browser sign-in with PKCE) as the settings configure it; chosen where the
        // edition signs in with Cognito and the settings are complete.
        var managedLoginSettings = ManagedLoginSettings.FromAppSettings(appSettings);
        _authenticationService = AuthenticationServiceFactory.Create(
            appSettings[ManagedLoginSettings.ClientIdSettingKey] ?? string.Empty,
            appSettings[CognitoRegionSettingKey] ?? string.Empty,
            _catcher,
            _addinDispatcherService,
            _monitoringParameters,
            _autoUpdateClient,
            () => IsOfflineMode,
            FeatureConfiguration.MellatiaAuthentication,
            FeatureConfiguration.UseLicenseKey,
            managedLoginSettings,
            FeatureConfiguration.IsDevMode,
            unsafeBypassAuthE2eOnly: false);
        _subscriptions.Add(_authenticationService.NotAuthenticatedSubject
            .Subscribe(_ => PostToUi(nameof(OnAuthenticationLost), OnAuthenticationLost)));
        _mellatiaUserInfoService = new MellatiaUserInfoService(FeatureConfiguration.MellatiaAuthentication,
            _authenticationService.GetTokenProvider());
    }

    /// <summary>
    /// The licence key: the stored key, the activation through the licence-key form, and the
    /// status monitor whose status the ribbon shows.
    /// </summary>
    private void StartLicenseCheck()
    {
        var storage = ElsaLicenseKeyDpapiFileStorage.CreateForCurrentUser(LicenseKeyFileName);
        var provider = new LicenseKeyProvider(storage);
        var manager = new LicenseKeyManager(storage, provider, new ActivationService(_catcher));
        _licenseStatusMonitor = new LicenseStatusMonitor(provider, manager.LicenseKeyStoredEvent);
        _licenseKeyAuthenticationService = new LicenseKeyAuthenticationService(manager, provider, _licenseStatusMonitor,
            FeatureConfiguration.UseLicenseKey);
        _licenseKeyManagementFormManager = new LicenseKeyManagementFormManager(_licenseKeyAuthenticationService, _catcher,
            _addinDispatcherService);
        _subscriptions.Add(_licenseStatusMonitor.LicenseStatusSubject.Subscribe(status =>
            PostToUi(nameof(Ribbon.OnLicenseKeyStatusUpdate), () => _ribbon?.OnLicenseKeyStatusUpdate(status))));
        if (FeatureConfiguration.UseLicenseKey)
        {
            _subscriptions.Add(_licenseKeyAuthenticationService.NotAuthenticatedSubject
                .Subscribe(_ => PostToUi(nameof(OnAuthenticationLost), OnAuthenticationLost)));
        }
    }

    /// <summary>
    /// Signs in (as the build selects), then checks the licence key in licence-key mode. The
    /// add-in becomes active only when both pass; the setting keeps the outcome for the next start.
    /// </summary>
    private async Task ActivateAsync()
    {
        ActivationInProgress = true;
        _ribbon?.OnAddinEnabledChanged();
        try
        {
            var passed = await _authenticationService.StartAuthCheckAsync();
            if (!passed)
                Logger.LogInformation("Activation refused: not signed in");
            else if (FeatureConfiguration.UseLicenseKey && !await _licenseKeyAuthenticationService.Activate())
            {
                passed = false;
                Logger.LogInformation("Activation refused: no valid licence key");
            }

            if (passed)
            {
                AddinActive = true;
                OnActivated();
            }
        }
        finally
        {
            ActivationInProgress = false;
            _settings.EnableAddin = AddinActive;
            _ribbon?.OnAddinEnabledChanged();
        }
    }

    /// <summary>
    /// Starts what runs only while the add-in is active: the document services of the open
    /// windows, the update check and the user information.
    /// </summary>
    private void OnActivated()
    {
        Logger.LogInformation("Elsa activated");
        _addinServices!.WebViewManagerService.UpdateFormSettings(CreateFormSettings());
        _addinServices.AttachOpenWindows();
        _startupGuideService?.OnWindowActivated(_appAdaptor.TryGetActiveWindow());
        StartAutoUpdateMonitor();
        if (FeatureConfiguration.MellatiaAuthentication)
            _ = _mellatiaUserInfoService.RefreshCurrentUserAsync(CancellationToken.None);
    }

    /// <summary>
    /// Stops the document features: disposes the windows' services, closes the forms and task
    /// panes and stops the update check.
    /// </summary>
    private void Deactivate()
    {
        _autoUpdateMonitorManager?.StopMonitoring();
        if (_addinServices != null)
        {
            _addinServices.DetachAllWindows();
            // Closed here: once inactive, the services are no longer handed out (GetAddinServices).
            _catcher.Run(nameof(Deactivate), () => _addinServices.WebViewManagerService.CloseAllForms(null));
        }

        AddinActive = false;
        Logger.LogInformation("Elsa deactivated");
        _ribbon?.OnAddinEnabledChanged();
    }

    /// <summary>
    /// The sign-in lapsed or the licence stopped being usable.
    /// </summary>
    private void OnAuthenticationLost()
    {
        if (!AddinActive)
            return;
        Logger.LogInformation("Authentication lost; deactivating");
        Deactivate();
    }

    private FormSettings CreateFormSettings() => new()
    {
        IsOtelEnabled = IsOtelEnabled,
        IsSentryEnabled = IsSentryEnabled,
        Version = GetAppVersion()
    };
}

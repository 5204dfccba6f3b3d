using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Elsa.Authentication.Cognito;
using Elsa.Authentication.LicenseKey;
using Elsa.AutoUpdate;
using Elsa.AutoUpdate.Client;
using Elsa.Configuration;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Mellatia;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Parameters.Monitoring;
using Elsa.Plugins;
using Elsa.Services.AddinServices;
using Elsa.Services.AppAdaptor;
using Elsa.Services.Dispatcher;
using Elsa.Services.ElsaServer;
using Elsa.Services.OfficeThemeRegistryService;
using Elsa.Services.PasswordManager;
using Elsa.Settings.Interfaces;
using Elsa.Settings.Services;
using Microsoft.Extensions.Logging;
using R3;

namespace Elsa;

/// <summary>
/// The add-in. Word (through the VSTO runtime) creates it, asks it for the ribbon and raises its
/// start-up, where the add-in's services are built; the ribbon and the forms reach them through
/// <see cref="Instance"/> / <c>Globals.ThisAddIn</c>. The document features run only while the add-in
/// is active, and it becomes active only when the sign-in and the licence check the build selects
/// (<see cref="FeatureConfiguration"/>) pass.
/// </summary>
public partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
{
    /// <summary>
    /// The organisation type of a one-person organisation (the sign-in service's "type").
    /// </summary>
    private const string PersonalOrganizationType = "personal";

    /// <summary>
    /// The appSettings key of the update server's base address.
    /// </summary>
    private const string AddinUpdateUrlSettingKey = "AddinUpdateUrl";

    private const string LocalUpdateUrl = "http://127.0.0.1/";

    private const string CognitoRegionSettingKey = "CognitoRegion";

    private readonly CompositeDisposable _subscriptions = new();

    private ILogger? _logger;
    private ExceptionCatcher _catcher = null!;
    private ISettings _settings = null!;
    private AddinDispatcherService _addinDispatcherService = null!;
    private IMonitoringParameters _monitoringParameters = null!;
    private AppAdaptor _appAdaptor = null!;
    private AutoUpdateClient _autoUpdateClient = null!;
    private IAuthenticationService _authenticationService = null!;
    private LicenseKeyAuthenticationService _licenseKeyAuthenticationService = null!;
    private LicenseStatusMonitor _licenseStatusMonitor = null!;
    private LicenseKeyManagementFormManager _licenseKeyManagementFormManager = null!;
    private MellatiaUserInfoService _mellatiaUserInfoService = null!;
    private AutoUpdateSettingService _autoUpdateSettingService = null!;
    private ElsaServerService _elsaServerService = null!;
    private PasswordManagerService? _passwordManagerService;
    private OfficeThemeRegistryService? _officeThemeRegistryService;
    private AddinServices? _addinServices;
    private Ribbon? _ribbon;

    public ThisAddIn()
    {
        Startup += ThisAddIn_Startup;
        Shutdown += ThisAddIn_Shutdown;
    }

    /// <summary>
    /// The running add-in; null before start-up and after shut-down.
    /// </summary>
    public static ThisAddIn? Instance { get; private set; }

    /// <summary>
    /// The running add-in, for callers that run only while it does.
    /// </summary>
    public static ThisAddIn GetInstance() => Instance!;

    /// <summary>
    /// The user's settings (a JSON file under the local application-data folder), loaded on the
    /// first call.
    /// </summary>
    public static ISettings GetAppSettings() => SettingsService.Instance;

    public static string GetAppVersion() => GlobalVariable.ADDIN_VERSION;

    /// <summary>
    /// True while the sign-in and the licence check have passed and the document features run.
    /// </summary>
    public bool AddinActive { get; private set; }

    /// <summary>
    /// True while an activation (sign-in, licence-key form) is under way.
    /// </summary>
    public bool ActivationInProgress { get; private set; }

    /// <summary>
    /// True when the start-up failed; the add-in can then not be activated.
    /// </summary>
    public bool StartupFailed { get; private set; }

    /// <summary>
    /// Developer switch: no update check and no token refresh go to the network while it is on.
    /// </summary>
    public bool IsOfflineMode { get; set; }

    /// <summary>
    /// Whether the decorations over the documents are shown.
    /// </summary>
    public OverlayVisibilityService OverlayVisibilityService { get; } = new();

    public bool AutoUpdateEnabled => _autoUpdateSettingService?.IsEnabled ?? false;

    public bool IsUpdateAvailable => _pendingUpdate != null;

    public bool IsOtelEnabled => GetEnabledFeatures().Contains(Feature.EnableOtel);

    public bool IsSentryEnabled => GetEnabledFeatures().Contains(Feature.EnableSentry);

    /// <summary>
    /// True when the organisation selected in the sign-in is a team's, not a one-person one.
    /// </summary>
    public bool IsTeamOrganizationSelected
    {
        get
        {
            var type = _mellatiaUserInfoService?.CurrentSelectedOrganization?.Type;
            return !string.IsNullOrEmpty(type) &&
                   !string.Equals(type, PersonalOrganizationType, StringComparison.OrdinalIgnoreCase);
        }
    }

    private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(ThisAddIn));

    public IAppAdaptor? GetAppAdaptor() => _appAdaptor;

    /// <summary>
    /// The document features' services; null while the add-in is not active, so nothing reaches
    /// them past the sign-in and licence check.
    /// </summary>
    public AddinServices? GetAddinServices() => AddinActive ? _addinServices : null;

    public IElsaServerService GetElsaServerService() => _elsaServerService;

    public IAddinDispatcherService GetAddinDispatcherService() => _addinDispatcherService;

    /// <summary>
    /// The plugins of the active window's document.
    /// </summary>
    public IEnumerable<IPlugin>? GetActivePlugins() => GetAddinServices()?.ActiveWindowRenderer?.Plugins;

    protected override object CreateRibbonExtensibilityObject()
    {
        _ribbon = new Ribbon();
        // A ribbon asked for after start-up gets the states the running services already hold.
        if (_licenseStatusMonitor != null)
            _ribbon.OnLicenseKeyStatusUpdate(_licenseStatusMonitor.LicenseStatusSubject.Value);
        if (_autoUpdateSettingService != null)
            _ribbon.OnAutoUpdateFeatureEnableChanged(_autoUpdateSettingService.IsFeatureEnabled.Value);
        return _ribbon;
    }

    /// <summary>
    /// Builds the services in the order their constructors need them, subscribes to Word's
    /// events, and activates the add-in when the user left it active.
    /// </summary>
    private void ThisAddIn_Startup(object sender, EventArgs e)
    {
        Instance = this;
        // The generated designer part keeps the add-in and its factory; it takes them once per
        // process, as the VSTO runtime sets them once per application domain.
        Globals.Instance ??= this;
        Globals.Factory ??= Factory;

        try
        {
            _settings = GetAppSettings();
            Logger.LogInformation("Elsa {Version} starting in Word {WordVersion}", GetAppVersion(), Application.Version);
            _catcher = new ExceptionCatcher();
            // On Word's UI thread: every dispatched call runs there.
            _addinDispatcherService = new AddinDispatcherService();
            _appAdaptor = new AppAdaptor(Application);
            _monitoringParameters = MonitoringParametersFactory.CreateMonitoringParameters(
                FeatureConfiguration.MellatiaAuthentication, FeatureConfiguration.IsDevMode);
            _autoUpdateClient = new AutoUpdateClient(GetAddinUpdateUrl(), GetAppVersion(), false, () => IsOfflineMode);

            StartAuthentication();
            StartLicenseCheck();
            StartTelemetry();
            StartAutoUpdateSetting();

            _elsaServerService = new ElsaServerService();
            _catcher.RunAsyncInBackground(nameof(ElsaServerService.StartAsync), () => _elsaServerService.StartAsync());

            _addinServices = CreateAddinServices();
            StartMellatiaMode();

            StartPasswordManager();
            _officeThemeRegistryService = new OfficeThemeRegistryService(Application);
            _officeThemeRegistryService.StartMonitoring();

            SubscribeWordEvents();
        }
        catch (Exception ex)
        {
            StartupFailed = true;
            Logger.LogError(ex, "Elsa failed to start");
            return;
        }

        // Activation asks for sign-in or a licence key only when the user had the add-in active.
        if (_settings.EnableAddin)
            OnAddinEnabledToggled();
    }

    /// <summary>
    /// Releases the services in the reverse order of their creation (the windows' services go with
    /// the add-in services).
    /// </summary>
    private void ThisAddIn_Shutdown(object sender, EventArgs e)
    {
        void Release(string name, Action action) => _catcher?.Run(name, action);

        Release(nameof(UnsubscribeWordEvents), UnsubscribeWordEvents);
        Release(nameof(AddinServices), () => _addinServices?.Dispose());
        Release(nameof(_notationUnifyRuleFileStore), () => _notationUnifyRuleFileStore?.Dispose());
        Release(nameof(OfficeThemeRegistryService), () => _officeThemeRegistryService?.Dispose());
        Release(nameof(PasswordManagerService), () => _passwordManagerService?.Dispose());
        Release(nameof(ElsaServerService), () => _elsaServerService?.Dispose());
        Release(nameof(IAutoUpdateMonitorManager), () => _autoUpdateMonitorManager?.Dispose());
        Release(nameof(AutoUpdateSettingService), () => _autoUpdateSettingService?.Dispose());
        Release(nameof(LicenseKeyManagementFormManager), () => _licenseKeyManagementFormManager?.Dispose());
        Release(nameof(_subscriptions), _subscriptions.Dispose);
        Release(nameof(LicenseKeyAuthenticationService), () => _licenseKeyAuthenticationService?.Dispose());
        // Disposed off Word's thread: their awaits would otherwise wait for the thread blocked here.
        Release(nameof(LicenseStatusMonitor), () => DisposeInBackground(_licenseStatusMonitor));
        Release(nameof(MellatiaUserInfoService), () => DisposeInBackground(_mellatiaUserInfoService));
        Release(nameof(IAuthenticationService), () => _authenticationService?.Dispose());
        Release(nameof(OverlayVisibilityService), OverlayVisibilityService.Dispose);
        AddinActive = false;
        Logger.LogInformation("Elsa stopped");
        if (Instance == this)
            Instance = null;
    }

    private static void DisposeInBackground(IAsyncDisposable? disposable)
    {
        if (disposable != null)
            System.Threading.Tasks.Task.Run(() => disposable.DisposeAsync().AsTask()).Wait(TimeSpan.FromSeconds(2));
    }

    /// <summary>
    /// The update server's address from the appSettings; without one, the local machine's (where
    /// no update is offered).
    /// </summary>
    private string GetAddinUpdateUrl()
    {
        var url = ConfigurationManager.AppSettings[AddinUpdateUrlSettingKey];
        if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
            return url!;
        Logger.LogWarning("No update server address is set ({Key})", AddinUpdateUrlSettingKey);
        return LocalUpdateUrl;
    }

    /// <summary>
    /// The features the licence (licence-key mode) or the selected organisation grants.
    /// </summary>
    private Feature[] GetEnabledFeatures()
    {
        if (FeatureConfiguration.UseLicenseKey)
            return _licenseKeyAuthenticationService?.GetEnabledFeatures() ?? Array.Empty<Feature>();
        return MellatiaOrganizationFeatureEvaluator.GetEnabledFeatures(_mellatiaUserInfoService?.CurrentSelectedOrganization);
    }

    /// <summary>
    /// Runs <paramref name="action"/> on Word's UI thread (the services report from the thread pool).
    /// </summary>
    private void PostToUi(string name, Action action)
    {
        _ = _addinDispatcherService.Dispatcher.PostAsync(() => _catcher.Run(name, action));
    }

    private void StartPasswordManager()
    {
        if (!_settings.PasswordAgentEnabled)
            return;
        _passwordManagerService = new PasswordManagerService(
            new Elsa.Authentication.Storage.DpapiPasswordStore(),
            new Win32PasswordDialogProbe(Application),
            new MessageBoxPasswordSavePrompt(ElsaLogger.Instance.CreateLogger(nameof(MessageBoxPasswordSavePrompt))),
            _addinDispatcherService,
            ElsaLogger.Instance.CreateLogger(nameof(PasswordManagerService)));
        _passwordManagerService.Start();
    }
}

using System;
using Elsa.AutoUpdate.Client;
using Elsa.Lib;
using Elsa.Parameters.Monitoring;
using Elsa.Services.Dispatcher;
using JetBrains.Annotations;

namespace Elsa.Authentication.Cognito;

public static class AuthenticationServiceFactory
{
    /// <summary>
    /// The caller owns the returned service and must dispose it.
    /// </summary>
    [Pure]
    [MustDisposeResource]
    public static IAuthenticationService Create(
    [LocalizationRequired(false)] string clientId, string region,
        ExceptionCatcher exceptionCatcher, AddinDispatcherService addinDispatcherService,
        IMonitoringParameters monitoringParameters, AutoUpdateClient onlineUpdateClient, Func<bool> getIsOfflineMode,
        bool mellatiaAuthentication, bool useLicenseKey, Elsa.Authentication.Cognito.Signin.ManagedLoginSettings managedLoginSettings,
        bool isDevMode, bool unsafeBypassAuthE2eOnly
    )
    {
        if (unsafeBypassAuthE2eOnly) // has to be mockable, for internal testing using e2e framework
        {
            return new MockAuthenticationService();
        }

        // Managed-login licensing is enabled only on the plain Cognito path, with neither flag
        // set, and only when the settings are both enabled and configured.
        var enableManagedLoginSettingsLicense = !mellatiaAuthentication && !useLicenseKey && managedLoginSettings.Enabled && managedLoginSettings.IsConfigured;
        // This reduces to mellatiaAuthentication || !useLicenseKey. The mock is returned only for
        // license-key use without mellatia authentication: true/true gives Cognito, false/true
        // gives the mock.
        return (mellatiaAuthentication || (!mellatiaAuthentication && !useLicenseKey))
            ? new CognitoAuthenticationService(
                clientId, region,
                exceptionCatcher, addinDispatcherService, monitoringParameters,
                onlineUpdateClient, isDevMode, getIsOfflineMode,
                managedLoginSettings, enableManagedLoginSettingsLicense
            )
            : new MockAuthenticationService();
    }
}

using System;
using System.Configuration;
using Elsa.Analytics;
using Elsa.OpenTelemetry;
using Elsa.UserId;
using Microsoft.Extensions.Logging;
using Sentry;

namespace Elsa;

/// <summary>
/// Telemetry: the instrumentation (traces and the log sink, on when the licence or organisation
/// grants EnableOtel), the error reports (Sentry, when it grants EnableSentry) and the UI events of
/// the ribbon and menus (the Measurement Protocol sender).
/// </summary>
public partial class ThisAddIn
{
    /// <summary>
    /// The appSettings key of the error reports' address (Sentry's DSN).
    /// </summary>
    private const string SentryDsnSettingKey = "SentryDsn";

    /// <summary>
    /// Runs once at start-up, after the sign-in and licence services whose features it reads.
    /// </summary>
    private void StartTelemetry()
    {
        var userId = new UserIdRepositoryService(CompanyName, AddinName, _authenticationService.GetTokenProvider())
            .GetOrCreateUserId();
        // The collector's address is the app settings' TelemetryUrl.
        Instrumentation.Instance.Configure(AddinName, GetAppVersion(), IsOtelEnabled, true, userId,
            Application.Version, _mellatiaUserInfoService);

        if (IsSentryEnabled)
        {
            SentrySdk.Init(options =>
            {
                options.Dsn = ConfigurationManager.AppSettings[SentryDsnSettingKey];
                options.Release = GetAppVersion();
            });
        }

        var gaUrl = ConfigurationManager.AppSettings[GaMeasurementProtocolSender.UrlSettingKey];
        if (!Uri.IsWellFormedUriString(gaUrl, UriKind.Absolute))
        {
            Logger.LogWarning("No analytics address is set ({Key})", GaMeasurementProtocolSender.UrlSettingKey);
            return;
        }

        Instrumentation.Instance.SetGaUiEventTracker(
            new GaMeasurementProtocolSender(new Uri(gaUrl), userId.ToString(), _catcher).Send);
    }
}

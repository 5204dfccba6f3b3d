/*
 * Supplies the update-check interval, the token-refresh interval and the expiration period, and
 * raises an event when they change.
 */
using System;

namespace Elsa.Parameters.Monitoring;

public interface IMonitoringParameters
{
    TimeSpan UpdateCheckInterval { get; }
    TimeSpan TokenRefreshInterval { get; }
    TimeSpan AuthenticationExpirationPeriod { get; }

    event EventHandler? OnParametersChanged;
}

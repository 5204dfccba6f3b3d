/*
 * Holds three monitoring intervals fixed at construction; the properties have getters only, so the
 * values cannot change afterwards.
 */
namespace Elsa.Parameters.Monitoring
{
    /// <summary>
    /// 示例实现：返回一组常量监控参数。
    /// </summary>
    public class ConstantMonitoringParameters : IMonitoringParameters
    {
        /// <summary>
        /// Defaults are an hourly update check, an hourly token refresh and a 30-day authentication
        /// period, the same starting values PersistentMonitoringParameters holds before any load.
        /// </summary>
        public ConstantMonitoringParameters()
            : this(
                updateCheckInterval: TimeSpan.FromHours(1),
                tokenRefreshInterval: TimeSpan.FromHours(1),
                authenticationExpirationPeriod: TimeSpan.FromDays(30))
        {
        }

        public ConstantMonitoringParameters(
            TimeSpan updateCheckInterval,
            TimeSpan tokenRefreshInterval,
            TimeSpan authenticationExpirationPeriod)
        {
            UpdateCheckInterval = updateCheckInterval;
            TokenRefreshInterval = tokenRefreshInterval;
            AuthenticationExpirationPeriod = authenticationExpirationPeriod;
        }

        public TimeSpan UpdateCheckInterval { get; }
        public TimeSpan TokenRefreshInterval { get; }
        public TimeSpan AuthenticationExpirationPeriod { get; }

        public event EventHandler? OnParametersChanged;
    }
}

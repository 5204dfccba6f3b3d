/*
 * Keeps the three monitoring intervals as value-and-unit pairs so the unit a user chose survives a
 * round trip, while exposing them to the rest of the program as TimeSpan. Values come in from the
 * settings service on load, are changed through the Set methods with a unit tag string, and go
 * back out on save, which also raises OnParametersChanged for subscribers. Errors while loading or
 * saving are logged, not thrown.
 */
using Elsa.Logging;
using Elsa.Models;

using Microsoft.Extensions.Logging;
using Elsa.Settings.Services;

namespace Elsa.Parameters.Monitoring
{
    /// <summary>
    /// 持久化的监控参数实现 - 从应用程序配置文件中加载和保存参数
    /// </summary>
    public class PersistentMonitoringParameters : IMonitoringParameters
    {
        /// <summary>
        /// These defaults of 1 hour, 1 hour and 30 days apply until a load succeeds.
        /// </summary>
        private DurationWithUnit _updateCheckInterval = new(1, DurationUnit.Hours);
        private DurationWithUnit _tokenRefreshInterval = new(1, DurationUnit.Hours);
        private DurationWithUnit _authenticationExpirationPeriod = new(30, DurationUnit.Days);
        private ILogger? _logger;
        private EventHandler? _onParametersChanged;


        private ILogger? GetLogger()
        {
            // The logger is created on first use and reused afterwards.
            return _logger ??= ElsaLogger.Instance.CreateLogger("MonitoringParametersSetting");
        }

        /// <summary>
        /// Each read converts the stored pair, so a Set call is visible here at once, even before
        /// saving.
        /// </summary>
        public TimeSpan UpdateCheckInterval => _updateCheckInterval.ToTimeSpan();
        public TimeSpan TokenRefreshInterval => _tokenRefreshInterval.ToTimeSpan();
        public TimeSpan AuthenticationExpirationPeriod => _authenticationExpirationPeriod.ToTimeSpan();

        public event EventHandler? OnParametersChanged
        {
            add => _onParametersChanged += value;
            remove => _onParametersChanged -= value;
        }

        /// <summary>
        /// 从设置服务加载参数
        /// </summary>
        public void LoadFromSettings()
        {
            try
            {
                // Fields are assigned one by one, so if a later read throws, the earlier fields
                // already hold new values while the rest keep their old ones.
                _updateCheckInterval = SettingsService.Instance.UpdateCheckInterval;
                _tokenRefreshInterval = SettingsService.Instance.TokenRefreshInterval;
                _authenticationExpirationPeriod = SettingsService.Instance.AuthenticationExpirationPeriod;
                GetLogger()?.LogInformation("监控参数已从设置服务加载");
            }
            catch (Exception ex)
            {
                GetLogger()?.LogError($"加载监控参数失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 从配置文件加载参数（保持向后兼容）
        /// </summary>
        public void LoadFromConfig()
        {
            // Only delegates to LoadFromSettings, so both names give the same result.
            LoadFromSettings();
        }

        /// <summary>
        /// 保存监控参数
        /// </summary>
        public void SaveToSettings()
        {
            try
            {
                SettingsService.Instance.UpdateCheckInterval = _updateCheckInterval;
                SettingsService.Instance.TokenRefreshInterval = _tokenRefreshInterval;
                SettingsService.Instance.AuthenticationExpirationPeriod = _authenticationExpirationPeriod;
                GetLogger()?.LogInformation("监控参数已保存");

                // Raised only after all three writes succeed; a throw in any write skips it.
                _onParametersChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                GetLogger()?.LogError("保存监控参数失败: {message}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// 获取显示用的更新检测频率和单位
        /// </summary>
        public DurationWithUnit GetUpdateIntervalDisplay()
        {
            // Returns the pair as it was set, so 90 seconds stays 90 seconds rather than being
            // shown as 1.5 minutes.
            return _updateCheckInterval;
        }

        /// <summary>
        /// 获取显示用的Token刷新间隔和单位
        /// </summary>
        public DurationWithUnit GetTokenRefreshDisplay()
        {
            return _tokenRefreshInterval;
        }

        /// <summary>
        /// 获取显示用的认证有效期和单位
        /// </summary>
        public DurationWithUnit GetAuthExpirationDisplay()
        {
            return _authenticationExpirationPeriod;
        }

        /// <summary>
        /// 设置更新检测频率
        /// </summary>
        public void SetUpdateInterval(double value, string unitTag)
        {
            _updateCheckInterval = CreateDuration(value, unitTag);
        }

        /// <summary>
        /// 设置Token刷新间隔
        /// </summary>
        public void SetTokenRefreshInterval(double value, string unitTag)
        {
            _tokenRefreshInterval = CreateDuration(value, unitTag);
        }

        /// <summary>
        /// 设置认证有效期
        /// </summary>
        public void SetAuthExpiration(double value, string unitTag)
        {
            _authenticationExpirationPeriod = CreateDuration(value, unitTag);
        }


        static DurationWithUnit CreateDuration(double value, string unitTag)
        {
            // Only the exact, case-sensitive tags Days, Hours and Minutes are recognised; any
            // other tag becomes seconds, so value 5 with tag "hours" means 5 seconds.
            DurationUnit unit = unitTag switch
            {
                "Days" => DurationUnit.Days,
                "Hours" => DurationUnit.Hours,
                "Minutes" => DurationUnit.Minutes,
                _ => DurationUnit.Seconds,
            };

            return new DurationWithUnit(value, unit);
        }
    }
}

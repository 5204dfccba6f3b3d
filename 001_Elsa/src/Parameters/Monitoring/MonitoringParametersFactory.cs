/*
 * Picks where monitoring intervals come from: only when both flags are true does it return a
 * persistent instance already loaded from the settings service; otherwise it returns fixed
 * defaults.
 */
namespace Elsa.Parameters.Monitoring
{
    /// <summary>
    /// 监控参数工厂
    /// </summary>
    public static class MonitoringParametersFactory
    {
        /// <summary>
        /// 创建监控参数实例
        /// </summary>
        /// <param name="isMellatiaAuthMode">是否使用 MellatiaMagic 认证</param>
        /// <param name="isDevMode">是否处于开发者模式</param>
        /// <returns>监控参数实例</returns>
        public static IMonitoringParameters CreateMonitoringParameters(bool isMellatiaAuthMode, bool isDevMode)
        {
            if (isMellatiaAuthMode && isDevMode)
            {
                var loadedMonitoringParameters = new PersistentMonitoringParameters();

                // Loading before returning means callers see stored values rather than the
                // built-in defaults.
                loadedMonitoringParameters.LoadFromConfig();

                return loadedMonitoringParameters;
            }

            return new ConstantMonitoringParameters();
        }
    }
}

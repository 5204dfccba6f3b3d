/*
 * Opens the editing window only for persistent parameters; for any other implementation, such as
 * the constant one, it returns null, so callers must check before showing it.
 */
using System.Windows;

namespace Elsa.Parameters.Monitoring
{
    /// <summary>
    /// 监控参数设置窗口工厂
    /// </summary>
    public static class MonitoringParametersSettingWindowFactory
    {
        /// <summary>
        /// 创建监控参数设置窗口
        /// </summary>
        public static MonitoringParametersSettingWindow? CreateMonitoringParametersSettingWindow(IMonitoringParameters monitoringParameters)
        {
            if (monitoringParameters is not PersistentMonitoringParameters persistentMonitoringParameters)
            {
                return null;
            }
            
            return new MonitoringParametersSettingWindow(persistentMonitoringParameters);
        }
    }
}

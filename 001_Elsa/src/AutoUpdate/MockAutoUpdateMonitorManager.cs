using System.Threading;
using System.Threading.Tasks;

namespace Elsa.AutoUpdate
{
    /// <summary>
    /// 更新の確認を行わないモック実装
    /// </summary>
    public class MockAutoUpdateMonitorManager : IAutoUpdateMonitorManager
    {
        public bool IsMonitoring { get; private set; } = false;

        public void StartMonitoring()
        {
            IsMonitoring = true;
        }

        public void StopMonitoring()
        {
            IsMonitoring = false;
        }

        /// <summary>
        /// モック実装では何もしない
        /// </summary>
        public Task<bool> CheckForUpdatesAsync(CancellationToken cancellationToken)
        {
            // Always reports that no update was found, as an already completed task.
            return Task.FromResult(false);
        }

        public void Dispose()
        {
            StopMonitoring();
        }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Parameters.Monitoring;
using Microsoft.Extensions.Logging;

namespace Elsa.AutoUpdate
{
    /// <summary>
    /// Asks the update server for a newer version at once and then every UpdateCheckInterval, while
    /// the user has auto update enabled. The first update found is handed to onUpdateAvailable and
    /// ends the checks: it stays pending until Word restarts.
    /// </summary>
    public class AutoUpdateMonitorManager : IAutoUpdateMonitorManager
    {
        private readonly AutoUpdateService _autoUpdateService;
        private readonly AutoUpdateSettingService _autoUpdateSettingService;
        private readonly IMonitoringParameters _monitoringParameters;
        private readonly Action<PendingUpdate>? _onUpdateAvailable;
        /// <summary>
        /// Guards _cancellationTokenSource, so that concurrent StartMonitoring and StopMonitoring
        /// calls start or cancel exactly one loop.
        /// </summary>
        private readonly object _sync = new();
        private readonly TimeProvider _timeProvider;
        private readonly UpdateCategory _updateCategory;
        private readonly string _updateServerAuthToken;
        private readonly VersionManager _versionManager;
        private CancellationTokenSource? _cancellationTokenSource;
        private ILogger? _logger;

        public AutoUpdateMonitorManager(
            AutoUpdateService autoUpdateService,
            string updateServerAuthToken,
            TimeProvider timeProvider,
            AutoUpdateSettingService autoUpdateSettingService,
            UpdateCategory updateCategory,
            VersionManager versionManager,
            IMonitoringParameters monitoringParameters,
            Action<PendingUpdate>? onUpdateAvailable)
        {
            _autoUpdateService = autoUpdateService;
            _updateServerAuthToken = updateServerAuthToken;
            _timeProvider = timeProvider;
            _autoUpdateSettingService = autoUpdateSettingService;
            _updateCategory = updateCategory;
            _versionManager = versionManager;
            _monitoringParameters = monitoringParameters;
            _onUpdateAvailable = onUpdateAvailable;
        }

        private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(AutoUpdateMonitorManager));

        /// <summary>
        /// Starts the checks on the thread pool; does nothing while they already run.
        /// </summary>
        public void StartMonitoring()
        {
            lock (_sync)
            {
                if (_cancellationTokenSource != null)
                    return;
                _cancellationTokenSource = new CancellationTokenSource();
                // The token is taken here so each loop keeps its own token. After a stop and a
                // restart, the old loop still sees its own cancelled token and ends.
                var token = _cancellationTokenSource.Token;
                Task.Run(() => MonitorAsync(token), token);
            }
        }

        public void StopMonitoring()
        {
            lock (_sync)
            {
                // Cancelling wakes the loop from its Delay through OperationCanceledException, and
                // the loop then returns.
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }
        }

        public void Dispose()
        {
            StopMonitoring();
            // Disposing this manager also disposes the AutoUpdateService it was given.
            _autoUpdateService.Dispose();
        }

        private async Task MonitorAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // The setting is read on every round. Turning auto update off pauses the checks
                // without ending the loop, and checks resume within one interval after it is
                // turned back on.
                if (_autoUpdateSettingService.IsEnabled)
                {
                    PendingUpdate? update = null;
                    try
                    {
                        update = await _autoUpdateService.CheckForUpdateAsync(_updateServerAuthToken, _updateCategory, _versionManager.Version).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // A failed check is only logged and is tried again after the interval; it
                        // does not end the loop.
                        Logger.LogWarning(ex, "Update check failed");
                    }

                    // An update found after StopMonitoring is dropped without a call to
                    // onUpdateAvailable.
                    if (update != null && !cancellationToken.IsCancellationRequested)
                    {
                        _onUpdateAvailable?.Invoke(update);
                        // The source stays set when the loop returns here, so StartMonitoring does
                        // nothing until StopMonitoring runs.
                        return;
                    }
                }

                try
                {
                    // The wait goes through TimeProvider, so with a fake TimeProvider the interval
                    // can be advanced without real waiting.
                    await _timeProvider.Delay(_monitoringParameters.UpdateCheckInterval, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
    }
}

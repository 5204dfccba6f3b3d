/*
 * Wires up the auto-update monitor from its dependencies. Create wraps the client in an
 * AutoUpdateService, turns the version string into a VersionManager, and adds the system clock. It
 * passes these together with the token, settings service, category, monitoring parameters and
 * optional callback straight to AutoUpdateMonitorManager. No work starts here; the caller gets the
 * manager and decides when monitoring begins.
 */
using System;

using Elsa.AutoUpdate.Client;
using Elsa.Lib;
using Elsa.Parameters.Monitoring;

namespace Elsa.AutoUpdate
{
    /// <summary>
    /// アップデートサービスのファクトリクラス
    /// </summary>
    public static class UpdateServiceFactory
    {
        /// <summary>
        /// アップデートサービスを作成する
        /// </summary>
        /// <param name="exceptionCatcher">例外キャッチャー</param>
        /// <param name="onlineUpdateClient">オンラインアップデートクライアント</param>
        /// <param name="updateServerAuthToken">認証用トークン</param>
        /// <param name="autoUpdateSettingService">自動アップデート設定サービス</param>
        /// <param name="updateCategory">更新カテゴリ</param>
        /// <param name="appVersion">アプリケーションバージョン</param>
        /// <param name="monitoringParameters">監視用パラメータ</param>
        /// <param name="onUpdateAvailable">アップデートが利用可能になったときに呼び出されるコールバック。</param>
        /// <returns>アップデートサービス</returns>
        public static IAutoUpdateMonitorManager Create(
            ExceptionCatcher exceptionCatcher,
            AutoUpdateClient onlineUpdateClient,
            string updateServerAuthToken,
            AutoUpdateSettingService autoUpdateSettingService,
            UpdateCategory updateCategory,
            string appVersion,
            IMonitoringParameters monitoringParameters,
            Action<PendingUpdate>? onUpdateAvailable = null)
        {
            // The exception catcher and update client are used only to build this service; the
            // monitor manager sees just the service.
            var autoUpdateService = new AutoUpdateService(exceptionCatcher, onlineUpdateClient);

            // TimeProvider.System supplies the real wall clock and timers to the manager.
            var timeProvider = TimeProvider.System;
            // The version string is wrapped unchanged; no parsing or validation happens here.
            var versionManager = new VersionManager(appVersion);
            return new AutoUpdateMonitorManager(
                autoUpdateService,
                updateServerAuthToken,
                timeProvider,
                autoUpdateSettingService,
                updateCategory,
                versionManager,
                monitoringParameters,
                onUpdateAvailable);
        }
    }
}

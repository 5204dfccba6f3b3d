using System;

namespace Elsa.Services.DocumentBackgroundDetectionService
{
    /// <summary>
    /// アクティブドキュメントの背景色変更を監視するサービスのインターフェース
    /// </summary>
    public interface IDocumentBackgroundDetectionService : IDisposable
    {
        /// <summary>
        /// 背景色が変更された時に発生するイベント
        /// </summary>
        event EventHandler<DocumentBackgroundChangedEventArgs> BackgroundChanged;

        /// <summary>
        /// 現在のドキュメントの背景色が暗い色かどうかを取得
        /// </summary>
        /// <returns>背景色が暗い場合はtrue</returns>
        bool IsDocumentBackgroundDark();

        /// <summary>
        /// ドキュメント背景色の監視を開始
        /// </summary>
        void StartMonitoring();

        /// <summary>
        /// ドキュメント背景色の監視を停止
        /// </summary>
        void StopMonitoring();

        /// <summary>
        /// 監視状態を取得
        /// </summary>
        bool IsMonitoring { get; }
    }
}

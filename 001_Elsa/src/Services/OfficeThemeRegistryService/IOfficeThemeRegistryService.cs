using System;

namespace Elsa.Services.OfficeThemeRegistryService;

/// <summary>
/// All three theme queries return a bool rather than a theme value, with true meaning dark. The
/// service has StopMonitoring and is also disposable.
/// </summary>
public interface IOfficeThemeRegistryService : IDisposable
{
    /// <summary>
    /// オフィステーマが変更された時に発生するイベント
    /// </summary>
    event EventHandler<OfficeThemeChangedEventArgs> OfficeThemeChanged;

    /// <summary>
    /// 現在のオフィステーマがダークテーマかどうかを取得
    /// </summary>
    /// <returns>ダークテーマの場合はtrue、ライトテーマの場合はfalse</returns>
    bool GetCurrentOfficeTheme();

    /// <summary>
    /// 現在のシステムテーマがダークテーマかどうかを取得
    /// </summary>
    /// <returns>ダークテーマの場合はtrue、ライトテーマの場合はfalse</returns>
    bool GetCurrentSystemTheme();

    /// <summary>
    /// 現在のテーマがダークかどうかを取得
    /// </summary>
    /// <returns>シンプルなdark/light判定結果</returns>
    bool IsCurrentThemeDark();

    /// <summary>
    /// テーマレジストリの監視を開始
    /// </summary>
    void StartMonitoring();

    /// <summary>
    /// テーマレジストリの監視を停止
    /// </summary>
    void StopMonitoring();

    /// <summary>
    /// 監視状態を取得
    /// </summary>
    bool IsMonitoring { get; }
}

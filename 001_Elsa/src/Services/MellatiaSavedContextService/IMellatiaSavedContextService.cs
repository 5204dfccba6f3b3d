using System;

namespace Elsa.Services.MellatiaSavedContextService;

/// <summary>
/// Mellatia Cabinet Office Saved Context の HWND 別メモリストレージサービスインターフェース
/// </summary>
public interface IMellatiaSavedContextService
{
    /// <summary>
    /// 指定された HWND に対して、Mellatia Cabinet Office Saved Context 情報を設定する
    /// </summary>
    /// <param name="hwnd">ウィンドウハンドル</param>
    /// <param name="projectId">プロジェクトID</param>
    /// <param name="documentId">ドキュメントID</param>
    void SetMellatiaSavedContext(int hwnd, string projectId, string documentId);

    /// <summary>
    /// 指定された HWND に対応する Mellatia Cabinet Office Saved Context 情報を取得する
    /// </summary>
    /// <param name="hwnd">ウィンドウハンドル</param>
    /// <returns>Mellatia Cabinet Office Saved Context 情報、存在しない場合は null</returns>
    MellatiaSavedContext? GetMellatiaSavedContext(int hwnd);

    /// <summary>
    /// 指定された HWND の Mellatia Cabinet Office Saved Context 情報をクリアする
    /// ドキュメントクローズ時などにメモリリークを防ぐため
    /// </summary>
    /// <param name="hwnd">ウィンドウハンドル</param>
    void ClearMellatiaSavedContext(int hwnd);

    /// <summary>
    /// 指定された HWND の Mellatia Cabinet Office Saved Context メタデータ変更を購読する
    /// </summary>
    /// <param name="hwnd">Word ドキュメントのウィンドウハンドル</param>
    /// <param name="callback">メタデータ変更時に呼び出されるコールバック（MellatiaSavedContext が渡される）</param>
    /// <returns>購読を解除するための IDisposable</returns>
    IDisposable SubscribeToMetadataChanges(int hwnd, Action<MellatiaSavedContext?> callback);
}

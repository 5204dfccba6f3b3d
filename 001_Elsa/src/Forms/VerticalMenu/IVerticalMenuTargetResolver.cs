using Microsoft.Office.Interop.Word;
using Elsa.Renderer;
using Elsa.Services.DocumentOperationService;

namespace Elsa.Forms.VerticalMenu;

/// <summary>
/// 垂直メニューボタンの action から、操作対象の Word ウィンドウ / MellatiaRenderer / DocumentOperationService を解決するヘルパー。
/// </summary>
public interface IVerticalMenuTargetResolver
{
    /// <summary>
    /// Renderer 必須の action ("moveCaret" / "visit" / "edit") から対象を解決する。
    /// 戻り値 false の場合は原因に応じて通知済み。
    /// </summary>
    bool TryResolveRendererTarget(string action, out Window window, out MellatiaRenderer renderer);

    /// <summary>
    /// DocumentOperationService 必須の action ("update") から対象を解決する。
    /// </summary>
    bool TryResolveDocumentTarget(string action, out Window window, out IDocumentOperationService documentOperationService);

    /// <summary>
    /// Window のみ必要な action 用の最小解決。
    /// </summary>
    bool TryResolveWindow(string action, out Window window);
}

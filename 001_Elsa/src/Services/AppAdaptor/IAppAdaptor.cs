using Microsoft.Office.Interop.Word;

namespace Elsa.Services.AppAdaptor
{
    /// <summary>
    /// Word アプリ操作の低レベルプリミティブ（Undo 履歴カウント、アクティブ Window 取得など）を
    /// 呼び出し元から隠蔽するための薄いインターフェース。
    /// </summary>
    public interface IAppAdaptor
    {
        int GetUndoHistoryCount();
        /// <summary>
        /// Returns a nullable window, so callers must handle the case where no window is active.
        /// </summary>
        Window? TryGetActiveWindow();
    }
}

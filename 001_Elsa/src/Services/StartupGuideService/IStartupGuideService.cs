using System;
namespace Elsa.Services.StartupGuideService;

/// <summary>
/// インターフェイス
/// </summary>
public interface IStartupGuideService : IDisposable
{
    /// <summary>
    /// ウィンドウが更新された
    /// </summary>
    void OnWindowActivated(Microsoft.Office.Interop.Word.Window? wn);

    /// <summary>
    /// フォームが閉じられた
    /// </summary>
    void OnWindowDestroyed(int parentHwnd);
}

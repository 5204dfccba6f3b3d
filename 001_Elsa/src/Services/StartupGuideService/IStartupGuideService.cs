using System;
using Elsa.Common;
using Elsa.Common.Models.Settings;
using Elsa.Forms.UserTab;
using Elsa.Logger;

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

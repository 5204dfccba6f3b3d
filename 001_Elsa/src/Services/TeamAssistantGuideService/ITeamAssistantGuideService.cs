using System;
using Sentry.Protocol;

namespace Elsa.Services.TeamAssistantGuideService;

/// <summary>
/// インターフェイス
/// </summary>
public interface ITeamAssistantGuideService : IDisposable
{
    /// <summary>
    /// 機能の起動時に表示する
    /// </summary>
    void ShowOnFeatureLaunch(Microsoft.Office.Interop.Word.Window? window);

    /// <summary>
    /// フォームが閉じられた
    /// </summary>
    void OnWindowDestroyed(int parentHwnd);
}

/*
 * Shows a team-invitation guide at most once per top-level Word window when a feature is launched.
 * It is gated on the Online edition flag, a personal organization and the dismissal setting. The
 * organization check is a callback, so it is evaluated on every launch. Each guide is keyed by its
 * root HWND, which goes into both a live-window dictionary and a set of roots already shown. Only
 * OnWindowDestroyed or Dispose clears a root from that set, so closing a guide does not let it
 * reopen. Clicking the guide opens an invitation URL in the default browser.
 */
using Elsa.Configuration;
using Elsa.Extensions;
using Elsa.Forms.Guide;
using Elsa.Logging;
using Elsa.Settings.Services;
using Elsa.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Application = Microsoft.Office.Interop.Word.Application;

namespace Elsa.Services.TeamAssistantGuideService;

/// <summary>
/// 「邀请好友」（Online）引导窗 service。
/// 显示条件：Online 套件（MelsanixOnline）、个人组织、没按过「不要再显示」（TeamAssistantGuideDismissed）。
/// 引导窗以 GuideShellWindow 外壳按文档根视窗显示；每个根视窗显示过一次后不再自动打开，
/// 视窗销毁或 Dispose 时关闭对应引导窗。
/// </summary>
public sealed class TeamAssistantGuideService : ITeamAssistantGuideService, IDisposable
{
    // GetAncestor 的 GA_ROOT
    private const uint GaRoot = 2;

    private readonly Application _app;
    private readonly Func<bool> _isPersonalOrganization;
    /// <summary>
    /// Live guide windows keyed by root HWND; each host removes its own entry when it is closed.
    /// </summary>
    private readonly Dictionary<int, GuideShellWindow> _guideShellWindows = new();
    // 已显示过邀请引导窗的根视窗 → 不再自动打开；视窗销毁或 Dispose 时清掉。
    private readonly HashSet<int> _dismissedRoots = new();
    private static readonly ILogger Logger = ElsaLogger.Instance.CreateLogger<TeamAssistantGuideService>();

    public TeamAssistantGuideService(Application app, Func<bool> isPersonalOrganization)
    {
        _app = app;
        _isPersonalOrganization = isPersonalOrganization;
    }

    public void ShowOnFeatureLaunch(Window? window)
    {
        if (window is null)
        {
            return;
        }

        // 仅 Online 套件显示团队邀请引导框
        if (!FeatureConfiguration.MelsanixOnline)
        {
            return;
        }

        // 仅个人组织时显示邀请引导框
        if (!_isPersonalOrganization())
        {
            return;
        }

        if (SettingsService.Instance.TeamAssistantGuideDismissed)
        {
            return;
        }

        // A root of 0 means no HWND could be read for this window, so no guide can be placed.
        var root = GetRootWordHwnd(window);
        if (root == 0)
        {
            return;
        }

        if (_dismissedRoots.Contains(root))
        {
            return;
        }

        if (_guideShellWindows.TryGetValue(root, out var existing) && existing.IsVisible)
        {
            return;
        }

        // 记住编辑器输入框的句柄，供引导窗之后切回焦点。
        var chatHost = window.GetEditorHandle();
        // The click callback opens the invitation URL, and the second callback saves the dismissal
        // setting.
        var host = new GuideShellWindow(_app, new IntPtr(root),
            new TeamInvitationGuideContent(), GuidePlacement.TeamInvitation,
            OpenTeamInvitationUrl,
            () => SettingsService.Instance.TeamAssistantGuideDismissed = true,
            chatHost);
        // 不抢窗前台
        host.ShowActivated = false;
        // 视窗层级：引导窗由根视窗拥有
        new System.Windows.Interop.WindowInteropHelper(host).Owner = new IntPtr(root);
        host.Closed += (_, _) => _guideShellWindows.Remove(root);
        // The root is recorded only after every check has passed, so a launch blocked by edition,
        // organization or setting leaves the root free to show a guide later.
        _dismissedRoots.Add(root);
        _guideShellWindows[root] = host;
        host.Show();  // Show 须先于 Reposition()
        host.Reposition();
    }

    /// <summary>根视窗销毁时关闭其邀请引导窗，并清掉该视窗的记录。</summary>
    public void OnWindowDestroyed(int parentHwnd)
    {
        DismissTeamGuideWindow(parentHwnd);
        // Forgetting the root lets a later window that reuses this handle get a guide again.
        _dismissedRoots.Remove(parentHwnd);
    }

    public void Dispose()
    {
        // ToList takes a snapshot because a synchronous Close raises Closed, whose handler removes
        // entries from the dictionary being enumerated.
        foreach (var shell in _guideShellWindows.Values.ToList())
            SafeClose(shell);
        _guideShellWindows.Clear();
        _dismissedRoots.Clear();
    }

    /// <summary>用系统默认浏览器打开 Online 邀请页面；失败时只记录日志。</summary>
    private static void OpenTeamInvitationUrl()
    {
        try
        {
            // UseShellExecute hands the URL to the shell, which picks the registered handler
            // instead of treating the string as an executable path.
            Process.Start(new ProcessStartInfo(GuideContent.ContactOnlineManagerOnlineLaunchUrl)
            {
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            // Any failure to start the browser is only logged; the guide window is left as it was.
            Logger.LogError(ex, Logic.LogMessages.TeamGuideOpenOnlineUrlFailed);
        }
    }

    private void DismissTeamGuideWindow(int rootHwnd)
    {
        if (!_guideShellWindows.TryGetValue(rootHwnd, out var host))
            return;

        SafeClose(host);
        // Remove does nothing if the Closed handler has already removed the entry.
        _guideShellWindows.Remove(rootHwnd);
    }

    /// <summary>关闭引导窗；不在 UI 线程时经 Dispatcher 关闭，忽略一切异常。</summary>
    private static void SafeClose(GuideShellWindow host)
    {
        try
        {
            if (host.Dispatcher.CheckAccess())
                host.Close();
            else
                host.Dispatcher.BeginInvoke(() => host.Close());
        }
        catch
        {
        }
    }

    private static int GetRootWordHwnd(Window window)
    {
        var rawHandle = window.TryGetHwnd();
        if (rawHandle is null)
        {
            return 0;
        }

        // Word.Window 的 HWND 可能只是子视窗，取其根视窗（GA_ROOT）；取不到时沿用原句柄。
        var rootHandle = Win32.GetAncestor(new IntPtr(rawHandle.Value), GaRoot);
        if (rootHandle == IntPtr.Zero)
        {
            rootHandle = new IntPtr(rawHandle.Value);
        }

        return rootHandle.ToInt32();
    }
}

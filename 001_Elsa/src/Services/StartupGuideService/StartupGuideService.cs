/*
 * Shows a proof-assist guide at most once per top-level Word window and opens the proof pane when
 * the guide is clicked. The constructor records the roots of windows already open, so later
 * activations count only new roots as new. The very first activation is the exception and shows a
 * guide even for one of those roots. Windows are keyed by their root HWND, found through
 * GetAncestor, and that key indexes both the set of handled roots and the dictionary of live
 * guides. OnWindowDestroyed and Dispose close guides and forget roots.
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
using System.Linq;
using Application = Microsoft.Office.Interop.Word.Application;

namespace Elsa.Services.StartupGuideService;

/// <summary>
/// AI校对引导 service：首次激活的视窗，以及启动后新出现的视窗，各显示一次 AI校对引导窗；
/// 点引导窗即打开校对面板。按过「不要再显示」（StartupGuideDismissed）或启用
/// MellatiaAuthentication 时不显示。视窗销毁或 Dispose 时关闭对应引导窗。
/// </summary>
public sealed class StartupGuideService : IStartupGuideService, IDisposable
{
    // GetAncestor 的 GA_ROOT
    private const uint GaRoot = 2;

    private readonly Application _app;
    private readonly Action<Window> _openProofPane;
    /// <summary>
    /// Live guide windows keyed by root HWND; each host removes its own entry from its Closed
    /// event.
    /// </summary>
    private readonly Dictionary<int, GuideShellWindow> _guideShellWindows = new();
    // 已处理过的根视窗（启动时已存在的视窗与已显示过引导的视窗）
    private readonly HashSet<int> _firstActivatedRoots = new();
    /// <summary>
    /// Set by the first activation after startup, which shows a guide even for a root the
    /// constructor pre-registered.
    /// </summary>
    private bool _hasActivatedInitialProofNudgeWindow;

    public StartupGuideService(Application app, Action<Window> openProofPane)
    {
        _app = app;
        _openProofPane = openProofPane;

        // 启动时已存在的视窗不当作新视窗。
        try
        {
            // A COM failure while enumerating leaves the set holding only the roots read so far,
            // and construction still completes.
            foreach (Window w in _app.Windows)
            {
                var r = GetRootWordHwnd(w);
                if (r != 0) _firstActivatedRoots.Add(r);
            }
        }
        catch
        {
        }
    }

    public void OnWindowActivated(Window? wn)
    {
        if (wn is null)
        {
            return;
        }

        var root = GetRootWordHwnd(wn);
        if (root == 0)
        {
            return;
        }

        if (!_hasActivatedInitialProofNudgeWindow)
        {
            _hasActivatedInitialProofNudgeWindow = true;
            // The root is recorded before ShowGuide, so a guide suppressed by authentication or
            // the dismissal setting still marks this window as handled, and it is not offered
            // again.
            _firstActivatedRoots.Add(root);
            ShowGuide(wn);
            return;
        }

        // 之后每个新视窗只显示一次
        if (_firstActivatedRoots.Contains(root)) return;
        _firstActivatedRoots.Add(root);
        ShowGuide(wn);
    }

    public void OnWindowDestroyed(int parentHwnd)
    {
        DismissGuideWindow(parentHwnd);
        // Forgetting the root lets a later window that reuses this handle count as new.
        _firstActivatedRoots.Remove(parentHwnd);
    }

    public void Dispose()
    {
        // ToList takes a snapshot because a synchronous Close raises Closed, whose handler removes
        // entries from the dictionary being enumerated.
        foreach (var shell in _guideShellWindows.Values.ToList())
            CloseQuietly(shell);
        _guideShellWindows.Clear();
        _firstActivatedRoots.Clear();
    }

    private void ShowGuide(Window window)
    {
        // 启用 MellatiaAuthentication 时不显示 AI校对引导。
        if (FeatureConfiguration.MellatiaAuthentication) return;

        if (SettingsService.Instance.StartupGuideDismissed)
        {
            return;
        }

        var root = GetRootWordHwnd(window);
        // A hidden host left for the same root is not reused; the new host replaces it in the
        // dictionary.
        if (_guideShellWindows.TryGetValue(root, out var existing) && existing.IsVisible)
        {
            return;
        }

        var host = new GuideShellWindow(_app, new IntPtr(root),
            new ProofAssistGuideContent(), GuidePlacement.ProofAssist,
            () =>
            {
                // The Word window is looked up again at click time, because the one seen at
                // activation may be gone; if no window has this root, the application's active
                // window is used.
                var word = FindWindowByRoot(root) ?? new Elsa.Services.AppAdaptor.AppAdaptor(_app).TryGetActiveWindow();
                if (word is not null)
                    _openProofPane(word);
            },
            () => SettingsService.Instance.StartupGuideDismissed = true);
        // 由视窗激活触发：不抢主视窗前台。
        host.ShowActivated = false;
        // 视窗层级：引导窗由根视窗拥有
        new System.Windows.Interop.WindowInteropHelper(host).Owner = new IntPtr(root);
        host.Closed += (_, _) => _guideShellWindows.Remove(root);
        _guideShellWindows[root] = host;
        host.Show();  // Show 须先于 Reposition()
        host.Reposition();
    }

    /// <summary>关闭指定根视窗的引导窗。</summary>
    private void DismissGuideWindow(int rootHwnd)
    {
        if (!_guideShellWindows.TryGetValue(rootHwnd, out var host))
            return;

        CloseQuietly(host);
        // Remove does nothing if the Closed handler has already removed the entry.
        _guideShellWindows.Remove(rootHwnd);
    }

    /// <summary>关闭引导窗；不在 UI 线程时经 Dispatcher 关闭，忽略一切异常。</summary>
    private static void CloseQuietly(GuideShellWindow host)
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

    /// <summary>取 Word 视窗所在的根视窗句柄；取不到时返回 0。</summary>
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

    private Window? FindWindowByRoot(int targetRoot)
    {
        try
        {
            foreach (Window window in _app.Windows)
            {
                // The first window with a matching root wins; the COM errors below count as no
                // match.
                if (GetRootWordHwnd(window) == targetRoot) return window;
            }
        }
        catch (System.Runtime.InteropServices.COMException) { return null; }
        catch (System.Runtime.InteropServices.InvalidComObjectException) { return null; }
        catch (ObjectDisposedException) { return null; }

        return null;
    }
}

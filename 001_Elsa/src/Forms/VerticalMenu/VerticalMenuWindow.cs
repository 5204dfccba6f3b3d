/*
 * Hosts the vertical menu in a non-activating WPF window parented to a Word window, and hides it
 * while the backstage is open or another top-level window is active. The constructor builds the
 * view model and control, then wires three triggers: DPI changes rescale the window and may
 * reposition it, while backstage and active-window changes call the private Show and Hide. Showing
 * captures the window's base size once and scales it so its physical size follows Word's DPI, then
 * fades opacity in over a few timer ticks. ShowVerticalMenuInWordEditor does the same
 * synchronously on the dispatcher, but it always resets position and notifies the layer
 * coordinator. Dispose stops the fade, disposes the control, closes the window and ends both
 * subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Elsa.Forms.VerticalMenu.RevisionHistory;
using Elsa.Forms.VerticalMenu.Search;
using Elsa.Mellatia;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Plugins.CommentPlugin;
using Elsa.Plugins.Hlink;
using Elsa.Plugins.LawNamePlugin;
using Elsa.Plugins.LintPlugin;
using Elsa.Plugins.NotationUnifyPlugin;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Plugins.YoujiyougoPlugin;
using Elsa.Services;
using Elsa.Services.AddinServices;
using Elsa.Services.Dispatcher;
using Elsa.Services.DocumentOperationService;
using Elsa.Authentication.LicenseKey;
using Elsa.Services.WebViewManager;
using Microsoft.Extensions.Logging;
using Elsa.Windows;
using R3;
using Microsoft.Office.Interop.Word;

namespace Elsa.Forms.VerticalMenu;

public class VerticalMenuWindow : IDisposable
{
  private readonly bool _enabled = true;

  private readonly IDisposable _activeWindowSubscription;
  private readonly IAddinDispatcherService _addinDispatcherService;
  private readonly IDisposable _backstageSubscription;
  private readonly ExceptionCatcher _exceptionCatcher;
  private readonly NonActivatingWindow _hostWindow;
  private readonly IMellatiaUserInfoService _mellatiaUserInfoService;

  private readonly ILogger? _logger;
  private readonly VerticalMenuControl _verticalMenuControl;
  private readonly IntPtr _wordEditorHandle;
  private readonly IntPtr _wordWindowHandle;
  /// <summary>
  /// Multiplier applied to the base DIP size, where 1.0 means no scaling; it is recomputed by
  /// UpdateDipFactor.
  /// </summary>
  private double _dipFactor = 1.0;
  private bool _disposed;
  /// <summary>
  /// With 16 ms frames and 4 frames, opacity rises 0.35, 0.5125, 0.675, 0.8375 and then snaps to 1
  /// on the fourth tick, about 64 ms in all.
  /// </summary>
  private static readonly TimeSpan FadeInFrameInterval = TimeSpan.FromMilliseconds(16);
  private const int FadeInFrameCount = 4;
  private const double FadeInInitialOpacity = 0.35;
  private int _fadeInFrame;
  private System.Windows.Threading.DispatcherTimer? _fadeInTimer;

  /// <summary>
  /// Marked volatile because both flags are touched from subscription callbacks and from dispatcher
  /// work, which need not share a thread.
  /// </summary>
  private volatile bool _isBackstageOpen;
  private volatile bool _isShowing;
  /// <summary>
  /// The factor in effect after the last DPI change or explicit show; OnLogicalDpiChanged compares
  /// against it to decide whether a reset is pending.
  /// </summary>
  private double _lastAppliedDipFactor = 1.0;
  private double _menuWpfScale = 1.0;
  /// <summary>
  /// Set when the factor changes while the window is hidden or behind the backstage, and consumed
  /// by the next show.
  /// </summary>
  private bool _needsResetPositionOnShow;
  private double _wordScale = 1.0;

  // 窗口在未缩放（100%）时的 WPF 尺寸（DIP），用于 DPI 缩放计算
  private double _baseHeightDip;
  private double _baseWidthDip;

  public VerticalMenuWindow(
    IAddinDispatcherService addinDispatcherService,
    ExceptionCatcher exceptionCatcher,
    IntPtr wordEditorHandle,
    IntPtr wordWindowHandle,
    WindowBackstageObserver backstageObserver,
    IMellatiaUserInfoService mellatiaUserInfoService,
    bool mellatiaAuth,
    bool showUserAccountMenu,
    ActiveWindowObserver activeWindowObserver,
    IWebViewManagerService webViewManagerService,
    IVerticalMenuTargetResolver targetResolver,
    Action logout,
    Microsoft.Office.Interop.Word.Window window,
    LintPlugin lintPlugin,
    DocumentOperationService documentOperationService,
    NumberingPlugin numberingPlugin,
    CommentPlugin commentPlugin,
    HlinkPlugin? hlinkPlugin,
    RgoService rgoService,
    Feature[] enabledFeatures,
    ILicenseKeyAuthenticationService licenseKeyAuthenticationService,
    Action showLicenseKeyManagement,
    YoujiyougoPlugin? youjiyougoPlugin = null,
    NotationUnifyPlugin? notationUnifyPlugin = null,
    LawNamePlugin? lawNamePlugin = null)
  {
    _addinDispatcherService = addinDispatcherService;
    _exceptionCatcher = exceptionCatcher;
    _wordEditorHandle = wordEditorHandle;
    _wordWindowHandle = wordWindowHandle;
    _mellatiaUserInfoService = mellatiaUserInfoService;

    _hostWindow = new NonActivatingWindow();
    _hostWindow.SetParentWindow(_wordWindowHandle);

    var viewModel = new VerticalMenuViewModel(mellatiaAuth,
      showUserAccountMenu,
      mellatiaUserInfoService,
      webViewManagerService,
      targetResolver,
      logout,
      window,
      _hostWindow,
      _exceptionCatcher,
      lintPlugin,
      documentOperationService,
      numberingPlugin,
      commentPlugin,
      hlinkPlugin,
      rgoService,
      enabledFeatures,
      licenseKeyAuthenticationService,
      showLicenseKeyManagement,
      youjiyougoPlugin,
      notationUnifyPlugin,
      lawNamePlugin);

    _verticalMenuControl = new VerticalMenuControl(viewModel, _hostWindow, _wordEditorHandle, _wordWindowHandle, _mellatiaUserInfoService);
    _hostWindow.Content = _verticalMenuControl;

    // 监听 DPI 变化
    _hostWindow.LogicalDpiChanged += (sender, e) =>
    {
      // Runs at Send priority, ahead of other queued work. A zero handle means the window has
      // never been shown, so there is nothing to measure yet.
      _hostWindow.Dispatcher.InvokeAsync(() =>
      {
        var hwnd = new System.Windows.Interop.WindowInteropHelper(_hostWindow).Handle;
        if (hwnd == IntPtr.Zero)
          return;

        OnLogicalDpiChanged(hwnd);

        // A visible window that is not being dragged is repositioned now; hidden or backstage
        // cases are deferred through _needsResetPositionOnShow in OnLogicalDpiChanged.
        if (_hostWindow.IsVisible && !_isBackstageOpen && !_verticalMenuControl.IsDragging)
        {
          _verticalMenuControl.ResetToDefaultPosition();
        }
      }, System.Windows.Threading.DispatcherPriority.Send);
    };

    // DistinctUntilChanged drops repeated states, so Show or Hide runs once per actual backstage
    // transition.
    _backstageSubscription = backstageObserver.BackstageOpened
      .DistinctUntilChanged()
      .Subscribe(opened =>
      {
        _isBackstageOpen = opened;
        if (opened)
        {
          Hide();
          return;
        }

        // After the backstage closes, the menu returns only if Word's top-level window is the
        // foreground window.
        if (IsThisWindowForeground())
          Show();
        else
          Hide();
      });

    // Each active handle is reduced to its root ancestor (GA_ROOT), so any Word child window
    // compares equal to Word's root; repeated roots are filtered out before the comparison.
    _activeWindowSubscription = activeWindowObserver.ActiveWindowObservable
      .Select(h => Win32.GetAncestor(new IntPtr(h), 2))
      .DistinctUntilChanged()
      .Subscribe(root =>
      {
        var wordRoot = Win32.GetAncestor(_wordWindowHandle, 2);
        if (root == wordRoot)
        {
          if (_isBackstageOpen)
            Hide();
          else
            Show();
        }
        else
        {
          Hide();
        }
      });

    _logger = ElsaLogger.Instance.CreateLogger<VerticalMenuWindow>();
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  private void OnLogicalDpiChanged(IntPtr hwnd)
  {
    // The old factor is captured before UpdateDipFactor overwrites _dipFactor; a difference above
    // 0.001 counts as a real change.
    var previousFactor = _lastAppliedDipFactor;
    UpdateDipFactor(hwnd);
    ApplyDipFactorToWindowSize();
    _verticalMenuControl.SetDipFactor(_dipFactor);

    // 仅当 DPI 缩放实际变化时，才在下次显示时重置位置
    if (Math.Abs(previousFactor - _dipFactor) > 0.001)
    {
      // 隐藏时延迟重置位置到下次 Show
      if (!_hostWindow.IsVisible || _isBackstageOpen)
        _needsResetPositionOnShow = true;
    }

    // Recorded even when no reset is queued, so the next comparison uses the factor now applied.
    _lastAppliedDipFactor = _dipFactor;
  }

  private bool IsThisWindowForeground()
  {
    // Comparing root ancestors means focus on any Word child window still counts as Word being in
    // the foreground.
    var wordRoot = Win32.GetAncestor(_wordWindowHandle, 2);
    var foreground = Win32.GetForegroundWindow();
    var foregroundRoot = Win32.GetAncestor(foreground, 2);
    return wordRoot == foregroundRoot;
  }

  /// <summary>
  /// Called by the observers. It runs on the caller directly rather than through the dispatcher,
  /// does not touch _isShowing, and resets position only when a reset is pending.
  /// </summary>
  private void Show()
  {
    try
    {
      if (!_enabled)
        return;

      if (_isBackstageOpen)
        return;

      var hwnd = IntPtr.Zero;
      var wasVisible = _hostWindow.IsVisible;

      // Opacity is set to 0 before the first Show, so the window is not seen at its unscaled size.
      if (!_hostWindow.IsVisible)
      {
        _hostWindow.Opacity = 0;
        _hostWindow.ShowInTaskbar = false;
        _hostWindow.Show();
      }

      hwnd = new System.Windows.Interop.WindowInteropHelper(_hostWindow).Handle;
      // Hidden through Win32 (SW_HIDE) while size and position are adjusted, then shown again
      // without activation below.
      Win32.ShowWindow(hwnd, 0);

      // The base size is captured once, before any scaling, so later factors multiply the unscaled
      // size instead of compounding. For example, a 40×300 base at factor 1.5 becomes 60×450.
      if (_baseWidthDip <= 0 || _baseHeightDip <= 0)
      {
        _baseWidthDip = _hostWindow.Width;
        _baseHeightDip = _hostWindow.Height;
      }

      UpdateDipFactor(hwnd);
      ApplyDipFactorToWindowSize();
      _verticalMenuControl.SetDipFactor(_dipFactor);

      // 如果之前因为拖拽未完成而没有执行位置重置，则在显示前补一次重置
      if (_needsResetPositionOnShow && !_verticalMenuControl.IsDragging)
      {
        _verticalMenuControl.ResetToDefaultPosition();
        _needsResetPositionOnShow = false;
      }

      Win32.ShowWindow(hwnd, 4 /* SW_SHOWNOACTIVATE */);

      // An already visible window keeps any running fade, or else goes straight to full opacity; a
      // newly shown window fades in.
      if (wasVisible)
      {
        if (_fadeInTimer is null)
          _hostWindow.Opacity = 1;
      }
      else
      {
        StartFadeIn();
      }
    }
    catch (Exception ex)
    {
      _logger?.LogWarning(ex, "[VerticalMenu] Show 异常");
      // The fallback makes the window visible and fully opaque, and any exception here is
      // swallowed so Show never throws into the observer.
      try
      {
        var hwnd = new System.Windows.Interop.WindowInteropHelper(_hostWindow).Handle;
        if (hwnd != IntPtr.Zero)
          Win32.ShowWindow(hwnd, 4);
        ShowImmediately();
      }
      catch
      {
      }
    }
  }

  private void Hide()
  {
    // The timer is stopped first so it does not keep ticking against the hidden window.
    StopFadeIn();
    _hostWindow.Hide();
  }

  private void StartFadeIn()
  {
    // Any earlier fade is cancelled first, so only one timer drives opacity.
    StopFadeIn();
    _fadeInFrame = 0;
    _hostWindow.Opacity = FadeInInitialOpacity;
    _fadeInTimer = new System.Windows.Threading.DispatcherTimer(
      System.Windows.Threading.DispatcherPriority.Background,
      _hostWindow.Dispatcher)
    {
      Interval = FadeInFrameInterval
    };
    _fadeInTimer.Tick += OnFadeInTimerTick;
    _fadeInTimer.Start();
  }

  private void OnFadeInTimerTick(object? sender, EventArgs e)
  {
    _fadeInFrame++;
    // Ends the fade on the last frame, or early if the window was hidden meanwhile, by snapping
    // opacity to 1.
    if (_fadeInFrame >= FadeInFrameCount || !_hostWindow.IsVisible)
    {
      ShowImmediately();
      return;
    }

    // Here t takes the values 0.25, 0.5 and 0.75, scaling the remaining 0.65 of opacity linearly.
    var t = (double)_fadeInFrame / FadeInFrameCount;
    _hostWindow.Opacity = FadeInInitialOpacity + (1.0 - FadeInInitialOpacity) * t;
  }

  private void ShowImmediately()
  {
    StopFadeIn();
    _hostWindow.Opacity = 1;
  }

  private void StopFadeIn()
  {
    if (_fadeInTimer is null)
      return;

    _fadeInTimer.Stop();
    _fadeInTimer.Tick -= OnFadeInTimerTick;
    // A null timer signals that no fade is running, which both show paths check before forcing
    // opacity to 1.
    _fadeInTimer = null;
  }

  public void ShowVerticalMenuInWordEditor()
  {
    _exceptionCatcher.Run("显示竖向菜单", () =>
    {
      if (!_enabled)
        return;

      if (_isBackstageOpen)
        return;

      // _isShowing is set before the synchronous Invoke and cleared in its finally block, so a
      // call made during a show returns early.
      if (_isShowing)
        return;

      _isShowing = true;
      _hostWindow.Dispatcher.Invoke(() =>
      {
        var hwnd = IntPtr.Zero;
        var wasVisible = _hostWindow.IsVisible;
        try
        {
          // 确保窗口已打开（Handle 已创建），才能 SetWindowPos
          if (!_hostWindow.IsVisible)
          {
            _hostWindow.Opacity = 0;
            _hostWindow.ShowInTaskbar = false;
            _hostWindow.Show();
          }

          hwnd = new System.Windows.Interop.WindowInteropHelper(_hostWindow).Handle;
          Win32.ShowWindow(hwnd, 0);

          // 第一次捕获原始 DPI 尺寸（必须在应用任何缩放之前）
          if (_baseWidthDip <= 0 || _baseHeightDip <= 0)
          {
            _baseWidthDip = _hostWindow.Width;
            _baseHeightDip = _hostWindow.Height;
          }

          UpdateDipFactor(hwnd);
          ApplyDipFactorToWindowSize();
          _verticalMenuControl.SetDipFactor(_dipFactor);

          // 显示强制执行位置重置，确保使用最终尺寸重新定位
          _verticalMenuControl.ResetToDefaultPosition();
          Win32.ShowWindow(hwnd, 4 /* SW_SHOWNOACTIVATE */);

          if (wasVisible)
          {
            if (_fadeInTimer is null)
              _hostWindow.Opacity = 1;
          }
          else
          {
            StartFadeIn();
          }

          // 通知 LayerCoordinator 浮动窗口已显示/更新位置
          var wordRootHwnd = Win32.GetAncestor(_wordWindowHandle, 2);
          // Uses the Word window itself when it has no root ancestor.
          if (wordRootHwnd == IntPtr.Zero)
            wordRootHwnd = _wordWindowHandle;

          Services.WindowLayer.WindowLayerCoordinator.NotifyFloatingUiChanged(wordRootHwnd, hwnd);

          // Records the applied factor and clears any pending reset, because the position was just
          // reset.
          _lastAppliedDipFactor = _dipFactor;
          _needsResetPositionOnShow = false;
        }
        catch (Exception ex)
        {
          _logger?.LogWarning(ex, "[VerticalMenu] ShowVerticalMenuInWordEditor 异常");
          if (hwnd != IntPtr.Zero)
            Win32.ShowWindow(hwnd, 4);
          ShowImmediately();
        }
        finally
        {
          _isShowing = false;
        }
      }, System.Windows.Threading.DispatcherPriority.Send);
    }, true, true);
  }

  /// <summary>
  ///   计算 DIP 缩放因子，使窗口在 Word 当前显示器上保持物理像素大小一致。
  ///   公式：dipFactor = (wordDpi / 96) / menuWpfScale
  /// </summary>
  private void UpdateDipFactor(IntPtr hwnd)
  {
    // A non-positive result is treated as 96 DPI, which gives a scale of 1.0.
    var wordDpi = Win32.GetDpiForWindow(hwnd);
    if (wordDpi <= 0)
      wordDpi = 96;

    _wordScale = wordDpi / 96.0;

    // 读取 MenuWindow 当前 WPF 实际 DPI，每次调用时实时查询。
    try
    {
      var currentDpi = VisualTreeHelper.GetDpi(_hostWindow);
      _menuWpfScale = currentDpi.DpiScaleX;
      if (_menuWpfScale <= 0)
        _menuWpfScale = 1.0;
    }
    catch
    {
      _menuWpfScale = 1.0;
    }

    // Example: Word at 144 DPI gives wordScale 1.5. If WPF already renders the menu at DpiScaleX
    // 1.5, the factor is 1.0. If WPF reports 1.0, the factor is 1.5, so the menu grows to match.
    _dipFactor = _wordScale / _menuWpfScale;

    if (_dipFactor <= 0)
      _dipFactor = 1.0;
  }

  /// <summary>
  ///   按照当前 dipFactor 缩放窗口 DIP 尺寸及内部内容容器。
  /// </summary>
  private void ApplyDipFactorToWindowSize()
  {
    // Always computed from the base size, so repeated calls with the same factor give the same
    // size.
    _hostWindow.Width = _baseWidthDip * _dipFactor;
    _hostWindow.Height = _baseHeightDip * _dipFactor;

    if (_hostWindow.Content is FrameworkElement fe)
    {
      // A LayoutTransform scales the content by the same factor, so layout fills the resized
      // window instead of staying at 100% size.
      fe.LayoutTransform = new ScaleTransform(_dipFactor, _dipFactor);
      fe.SnapsToDevicePixels = true;
      fe.UseLayoutRounding = true;
    }
  }

  protected virtual void Dispose(bool disposing)
  {
    // This guard makes repeated Dispose calls do nothing.
    if (!_disposed)
    {
      if (disposing)
      {
        // The fade stops before the window closes so no tick runs against a closing window; the
        // subscriptions are ended last.
        StopFadeIn();
        _verticalMenuControl?.Dispose();
        TryCloseHostWindow();
        _backstageSubscription.Dispose();
        _activeWindowSubscription.Dispose();
      }

      _disposed = true;
    }
  }

  private void TryCloseHostWindow()
  {
    try
    {
      // On the owning thread the window closes directly; from other threads the close is queued
      // without waiting, and exceptions are swallowed so Dispose still ends the subscriptions.
      if (_hostWindow.Dispatcher.CheckAccess())
      {
        _hostWindow.Close();
      }
      else
      {
        // 避免在 UI 线程上使用 Dispatcher.Invoke(() => Dispose()) 可能出现的死锁
        _hostWindow.Dispatcher.BeginInvoke(new Action(() => { _hostWindow.Close(); }));
      }
    }
    catch
    {
    }
  }
}

using System;
using System.Windows.Interop;
using System.Windows.Media;
using Elsa.Forms.VerticalMenu;
using Elsa.Services.AddinServices;
using Elsa.Services.WindowLayer;
using Elsa.Windows;
using R3;

namespace Elsa.Forms.HorizontalMenu;

/// <summary>
/// Host of the quick bar (HorizontalMenuControl) for one Word window, in a non-activating panel
/// owned by that window. Like the vertical menu, it shows while Word's window is the active one and
/// hides while backstage is open or another top-level window is active. The four callbacks are the
/// quick bar's refresh, overlay toggle and save actions.
/// </summary>
public class HorizontalMenuWindow : IDisposable
{
    private const uint GaRoot = 2;
    private const int SwShowNoActivate = 4;

    private readonly IDisposable _activeWindowSubscription;
    private readonly IDisposable _backstageSubscription;
    private readonly HorizontalMenuControl _control;
    private readonly NonActivatingWindow _hostWindow;
    private readonly IntPtr _wordWindowHandle;
    private volatile bool _isBackstageOpen;
    private bool _disposed;

    public HorizontalMenuWindow(
        IntPtr wordEditorHandle,
        IntPtr wordWindowHandle,
        WindowBackstageObserver backstageObserver,
        ActiveWindowObserver activeWindowObserver,
        Action onRefresh,
        Action onToggleOverlay,
        Action onSaveMain,
        Action onSaveMenu)
    {
        _wordWindowHandle = wordWindowHandle;
        _hostWindow = new NonActivatingWindow();
        _hostWindow.SetParentWindow(wordWindowHandle);

        var viewModel = new HorizontalMenuViewModel(new HorizontalMenuModel(onRefresh, onToggleOverlay, onSaveMain, onSaveMenu));
        _control = new HorizontalMenuControl(viewModel, _hostWindow, wordEditorHandle, wordWindowHandle);
        _hostWindow.Content = _control;

        // When backstage closes, the bar returns only if Word's root window is in the foreground.
        _backstageSubscription = backstageObserver.BackstageOpened
            .DistinctUntilChanged()
            .Subscribe(opened =>
            {
                _isBackstageOpen = opened;
                if (!opened && Win32.GetAncestor(Win32.GetForegroundWindow(), GaRoot) == WordRoot())
                    Show();
                else
                    Hide();
            });

        // Handles are reduced to their root window, so focus moving inside Word does not toggle the
        // bar.
        _activeWindowSubscription = activeWindowObserver.ActiveWindowObservable
            .Select(h => Win32.GetAncestor(new IntPtr(h), GaRoot))
            .DistinctUntilChanged()
            .Subscribe(root =>
            {
                if (root == WordRoot() && !_isBackstageOpen)
                    Show();
                else
                    Hide();
            });
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;

        _backstageSubscription.Dispose();
        _activeWindowSubscription.Dispose();
        _control.Dispose();
        // Close must run on the window's thread; from another thread it is posted.
        try
        {
            if (_hostWindow.Dispatcher.CheckAccess())
                _hostWindow.Close();
            else
                _hostWindow.Dispatcher.BeginInvoke(new Action(_hostWindow.Close));
        }
        catch
        {
        }
    }

    private IntPtr WordRoot() => Win32.GetAncestor(_wordWindowHandle, GaRoot);

    /// <summary>
    /// Shows the bar without activation, scaled to the DPI of Word's monitor (dip factor = Word's
    /// scale / this window's WPF scale), at its default place in the editor's top-right corner.
    /// </summary>
    private void Show()
    {
        if (_disposed || _isBackstageOpen)
            return;

        if (!_hostWindow.IsVisible)
        {
            _hostWindow.ShowInTaskbar = false;
            _hostWindow.Show();
        }

        var hwnd = new WindowInteropHelper(_hostWindow).Handle;
        var dpi = Win32.GetDpiForWindow(hwnd);
        var wordScale = (dpi > 0 ? dpi : 96) / 96.0;
        var wpfScale = VisualTreeHelper.GetDpi(_hostWindow).DpiScaleX;
        var dipFactor = wpfScale > 0 ? wordScale / wpfScale : wordScale;

        _control.SetDipFactor(dipFactor);
        _control.LayoutTransform = new ScaleTransform(dipFactor, dipFactor);
        _control.ResetToDefaultPosition();
        Win32.ShowWindow(hwnd, SwShowNoActivate);

        var root = WordRoot();
        WindowLayerCoordinator.NotifyFloatingUiChanged(root == IntPtr.Zero ? _wordWindowHandle : root, hwnd);
    }

    private void Hide()
    {
        if (!_disposed)
            _hostWindow.Hide();
    }
}

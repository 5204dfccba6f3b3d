using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Elsa.Windows;

namespace Elsa.Forms.Toast;

/// <summary>
/// Short notice over a Word window: centred under the window's top edge, below the toasts still
/// shown (the stack offset ToastService gives), closing by itself after a few seconds. It is shown
/// without activation and owned by Word's root window, so focus stays in the document.
/// </summary>
public partial class Toast : Window
{
    private const uint GaRoot = 2;
    private const int TopMarginPx = 10;
    private static readonly TimeSpan DisplayDuration = TimeSpan.FromSeconds(3);

    private DispatcherTimer? _closeTimer;

    public Toast()
    {
        InitializeComponent();
        Closed += (_, _) => _closeTimer?.Stop();
    }

    /// <summary>
    /// Word's DPI scale (1.0 at 96 DPI), read from its root window when the toast is shown.
    /// ToastService scales the gap between stacked toasts by it.
    /// </summary>
    public double WordScale { get; private set; } = 1.0;

    /// <summary>
    /// Height on screen in physical pixels, rounded up; the next toast is stacked below it.
    /// </summary>
    public int StackHeight { get; private set; }

    public static Toast ShowOnWord(IntPtr wordHwnd, string message, ToastKind kind, int stackOffsetPx)
    {
        var toast = new Toast();
        // GetAncestor can return zero; the given handle then serves as the root.
        var ownerRoot = Win32.GetAncestor(wordHwnd, GaRoot);
        if (ownerRoot == IntPtr.Zero)
            ownerRoot = wordHwnd;

        toast.MessageText.Text = message;
        if (kind == ToastKind.Error)
            toast.MessageText.Foreground = Brushes.Firebrick;

        var dpi = Win32.GetDpiForWindow(ownerRoot);
        toast.WordScale = dpi > 0 ? dpi / 96.0 : 1.0;

        toast.SourceInitialized += (_, _) =>
        {
            // A failure to set the owner is ignored; the toast then shows unowned.
            try { new WindowInteropHelper(toast) { Owner = ownerRoot }; } catch (Exception) { }
            toast.PlaceOver(wordHwnd, stackOffsetPx);
        };

        // Show raises SourceInitialized before it returns, so the toast is placed before it is
        // returned.
        toast.Show();
        toast.StartCloseTimer();
        return toast;
    }

    /// <summary>
    /// Positions are computed in physical pixels, like the Word window's rectangle, and converted
    /// to WPF units by this window's own monitor scale at the end.
    /// </summary>
    private void PlaceOver(IntPtr wordHwnd, int stackOffsetPx)
    {
        var monitorScale = VisualTreeHelper.GetDpi(this).DpiScaleX;
        if (monitorScale <= 0)
            monitorScale = 1.0;

        Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var widthPx = DesiredSize.Width * monitorScale;
        StackHeight = (int)Math.Ceiling(DesiredSize.Height * monitorScale);

        if (!Win32.GetWindowRect(wordHwnd, out var rect))
        {
            var area = System.Windows.Forms.Screen.PrimaryScreen!.WorkingArea;
            rect = new Win32.RECT { Left = area.Left, Top = area.Top, Right = area.Right, Bottom = area.Bottom };
        }

        var leftPx = rect.Left + (rect.Right - rect.Left - widthPx) / 2;
        var topPx = rect.Top + TopMarginPx + stackOffsetPx;
        Left = leftPx / monitorScale;
        Top = topPx / monitorScale;
    }

    private void StartCloseTimer()
    {
        _closeTimer = new DispatcherTimer { Interval = DisplayDuration };
        _closeTimer.Tick += (_, _) =>
        {
            _closeTimer.Stop();
            Close();
        };
        _closeTimer.Start();
    }
}

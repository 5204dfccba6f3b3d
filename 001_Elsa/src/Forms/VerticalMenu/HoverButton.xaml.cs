/*
 * Drives a button with a dropdown popup that stays open while the pointer is over either the
 * button or the popup content. Mouse enter and leave handlers push true or false into two hover
 * subjects. UpdateHoverSubscription combines them with a logical OR, republishes the result on
 * HoverSubject, and then opens the popup at once or closes it after a 200 ms delay. Popup content
 * that implements IHoverButtonPopupContent supplies its own hover stream in place of the popup's
 * mouse events. Changing PopupContent tears down and rebuilds the subscriptions, and change
 * callbacks copy the Button* properties onto MenuButton.
 */
using R3;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elsa.Extensions;

namespace Elsa.Forms.VerticalMenu;

/// <summary>
/// HoverButton.xaml 的交互逻辑
/// </summary>
public partial class HoverButton : UserControl, IDisposable, IHoverButtonPopupContent
{
    public static readonly DependencyProperty ButtonContentProperty =
        DependencyProperty.Register(
            nameof(ButtonContent),
            typeof(FrameworkElement),
            typeof(HoverButton),
            new PropertyMetadata(null));

    public static readonly DependencyProperty PopupContentProperty =
        DependencyProperty.Register(
            nameof(PopupContent),
            typeof(FrameworkElement),
            typeof(HoverButton),
            new PropertyMetadata(null, OnPopupContentChanged));

    public static readonly DependencyProperty ButtonWidthProperty =
        DependencyProperty.Register(
            nameof(ButtonWidth),
            typeof(double),
            typeof(HoverButton),
            new PropertyMetadata(double.NaN, OnButtonWidthChanged));

    public static readonly DependencyProperty ButtonHeightProperty =
        DependencyProperty.Register(
            nameof(ButtonHeight),
            typeof(double),
            typeof(HoverButton),
            new PropertyMetadata(double.NaN, OnButtonHeightChanged));

    public static readonly DependencyProperty ButtonMarginProperty =
        DependencyProperty.Register(
            nameof(ButtonMargin),
            typeof(Thickness),
            typeof(HoverButton),
            new PropertyMetadata(new Thickness(0), OnButtonMarginChanged));

    public static readonly DependencyProperty ButtonCommandProperty =
        DependencyProperty.Register(
            nameof(ButtonCommand),
            typeof(ICommand),
            typeof(HoverButton),
            new PropertyMetadata(null, OnButtonCommandChanged));

    public static readonly DependencyProperty ButtonHorizontalAlignmentProperty =
        DependencyProperty.Register(
            nameof(ButtonHorizontalAlignment),
            typeof(HorizontalAlignment),
            typeof(HoverButton),
            new PropertyMetadata(HorizontalAlignment.Left));

    public static readonly DependencyProperty ButtonVerticalAlignmentProperty =
        DependencyProperty.Register(
            nameof(ButtonVerticalAlignment),
            typeof(VerticalAlignment),
            typeof(HoverButton),
            new PropertyMetadata(VerticalAlignment.Top));

    /// <summary>
    /// This is the popup-side hover stream fed into the combination: either the popup's own
    /// mouse-driven subject or a HoverSubject taken from IHoverButtonPopupContent content. It must
    /// be set before UpdateHoverSubscription runs, because the combination captures it at that
    /// point.
    /// </summary>
    private BehaviorSubject<bool> _isPopupContentHovered;

    private readonly BehaviorSubject<bool> _isButtonHoveredSubject = new(false);

    private readonly BehaviorSubject<bool> _isPopupContentHoveredSubject = new(false);

    /// <summary>
    /// Holds both subscriptions made by UpdateHoverSubscription. OnPopupContentChanged disposes it
    /// and swaps in a new instance before resubscribing.
    /// </summary>
    private CompositeDisposable _subscriptions = new();

    public HoverButton()
    {
        // Starts with the popup's mouse-driven subject so that the first UpdateHoverSubscription
        // has a non-null stream to combine.
        _isPopupContentHovered = _isPopupContentHoveredSubject;

        InitializeComponent();
        UpdateHoverSubscription();
    }

    public FrameworkElement ButtonContent
    {
        get => (FrameworkElement)GetValue(ButtonContentProperty);
        set => SetValue(ButtonContentProperty, value);
    }

    public FrameworkElement PopupContent
    {
        get => (FrameworkElement)GetValue(PopupContentProperty);
        set => SetValue(PopupContentProperty, value);
    }

    public double ButtonWidth
    {
        get => (double)GetValue(ButtonWidthProperty);
        set => SetValue(ButtonWidthProperty, value);
    }

    public double ButtonHeight
    {
        get => (double)GetValue(ButtonHeightProperty);
        set => SetValue(ButtonHeightProperty, value);
    }

    public Thickness ButtonMargin
    {
        get => (Thickness)GetValue(ButtonMarginProperty);
        set => SetValue(ButtonMarginProperty, value);
    }

    public ICommand ButtonCommand
    {
        get => (ICommand)GetValue(ButtonCommandProperty);
        set => SetValue(ButtonCommandProperty, value);
    }

    public HorizontalAlignment ButtonHorizontalAlignment
    {
        get => (HorizontalAlignment)GetValue(ButtonHorizontalAlignmentProperty);
        set => SetValue(ButtonHorizontalAlignmentProperty, value);
    }

    public VerticalAlignment ButtonVerticalAlignment
    {
        get => (VerticalAlignment)GetValue(ButtonVerticalAlignmentProperty);
        set => SetValue(ButtonVerticalAlignmentProperty, value);
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
        HoverSubject?.Dispose();
    }

    /// <summary>
    /// Publishes the combined hover state, starting at false. Other controls read it through
    /// IHoverButtonPopupContent to chain their own hover logic to this button.
    /// </summary>
    public BehaviorSubject<bool> HoverSubject { get; } = new(false);

    private void UpdateHoverSubscription()
    {
        // CombineLatest emits on each input change once both inputs have a value, which the
        // BehaviorSubjects supply at once. DistinctUntilChanged then drops repeated values, so a
        // run of true results is passed on only once.
        var combined = _isButtonHoveredSubject
            .CombineLatest(_isPopupContentHovered, (x, y) => x || y)
            .DistinctUntilChanged();

        var s1 = combined.Subscribe(x => HoverSubject.OnNext(x));

        // SubscribeAwaitWithSwitch cancels the running handler when a new value arrives. Example:
        // the pointer leaves the button at 0 ms and enters the popup at 100 ms. The false starts a
        // 200 ms delay, the true at 100 ms cancels it, and the popup never closes.
        var s2 = combined.SubscribeAwaitWithSwitch(async (hovered, token) =>
        {
            if (hovered)
            {
                // The popup is touched directly only when the current thread owns its dispatcher;
                // otherwise the change is marshalled through InvokeAsync.
                if (MenuDropdownPopup.Dispatcher.CheckAccess())
                {
                    MenuDropdownPopup.IsOpen = true;
                }
                else
                {
                    await MenuDropdownPopup.Dispatcher.InvokeAsync(() => MenuDropdownPopup.IsOpen = true);
                }
            }
            else
            {
                // A cancelled delay throws TaskCanceledException, which is caught below so that a
                // resumed hover ends the pending close quietly.
                try
                {
                    await Task.Delay(200, token);
                    if (MenuDropdownPopup.Dispatcher.CheckAccess())
                    {
                        MenuDropdownPopup.IsOpen = false;
                    }
                    else
                    {
                        await MenuDropdownPopup.Dispatcher.InvokeAsync(() => MenuDropdownPopup.IsOpen = false);
                    }
                }
                catch (TaskCanceledException)
                {
                }
            }
        });
        _subscriptions.Add(s1);
        _subscriptions.Add(s2);
    }

    private static void OnButtonWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Changes that arrive while MenuButton is still null are not copied to it.
        if (d is HoverButton control && control.MenuButton != null)
        {
            control.MenuButton.Width = (double)e.NewValue;
        }
    }

    private static void OnButtonHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HoverButton control && control.MenuButton != null)
        {
            control.MenuButton.Height = (double)e.NewValue;
        }
    }

    private static void OnButtonMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HoverButton control && control.MenuButton != null)
        {
            control.MenuButton.Margin = (Thickness)e.NewValue;
        }
    }

    private static void OnButtonCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HoverButton control && control.MenuButton != null)
        {
            control.MenuButton.Command = (ICommand)e.NewValue;
        }
    }

    private static void OnPopupContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HoverButton control)
        {
            // Disposing the old subscriptions first means the previous popup stream no longer
            // drives HoverSubject or the popup once the new one is combined.
            control._subscriptions?.Dispose();
            control._subscriptions = new CompositeDisposable();

            if (e.NewValue is IHoverButtonPopupContent checkDropdownMenu)
            {
                // Content of this kind reports its own combined hover state, so hovering inside
                // that content's popup keeps this popup open too.
                control._isPopupContentHovered = checkDropdownMenu.HoverSubject;
            }
            else
            {
                control._isPopupContentHovered = control._isPopupContentHoveredSubject;
            }

            control.UpdateHoverSubscription();
        }
    }

    private void OnMenuButtonMouseEnter(object sender, MouseEventArgs e)
    {
        _isButtonHoveredSubject.OnNext(true);
    }

    private void OnMenuButtonMouseLeave(object sender, MouseEventArgs e)
    {
        _isButtonHoveredSubject.OnNext(false);
    }

    /// <summary>
    /// These handlers feed the local popup subject. After PopupContent swaps in another stream they
    /// still update it, but the combination no longer reads it.
    /// </summary>
    private void OnPopupMouseEnter(object sender, MouseEventArgs e)
    {
        _isPopupContentHoveredSubject.OnNext(true);
    }

    private void OnPopupMouseLeave(object sender, MouseEventArgs e)
    {
        _isPopupContentHoveredSubject.OnNext(false);
    }
}

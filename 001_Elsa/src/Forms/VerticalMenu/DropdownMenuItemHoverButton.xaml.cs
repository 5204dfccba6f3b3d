/*
 * Wraps an inner HoverButton named HoverButton so that a dropdown menu item can expose its own
 * content, popup content and hover state. HoverSubject is forwarded from that inner button, so
 * callers see the button-or-popup hover state it computes. When the popup content is set to a
 * CheckDropdownMenu, that menu's HoverSubject is copied into PopupContentHoverSubject, which gives
 * bindings a way to pass the menu's hover stream onward.
 */
using R3;
using System.Windows;
using System.Windows.Controls;

namespace Elsa.Forms.VerticalMenu;

/// <summary>
/// Interaction logic for DropdownMenuItemHoverButton.xaml
/// </summary>
public partial class DropdownMenuItemHoverButton : UserControl, IHoverButtonPopupContent
{
    public DropdownMenuItemHoverButton()
    {
        InitializeComponent();
    }

    public object Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public FrameworkElement PopupContent
    {
        get => (FrameworkElement)GetValue(PopupContentProperty);
        set => SetValue(PopupContentProperty, value);
    }

    public Subject<bool> PopupContentHoverSubject
    {
        get => (Subject<bool>)GetValue(PopupContentHoverSubjectProperty);
        set => SetValue(PopupContentHoverSubjectProperty, value);
    }

    /// <summary>
    /// This is read from the inner control on each access, so it has a value only after
    /// InitializeComponent has created HoverButton.
    /// </summary>
    public BehaviorSubject<bool> HoverSubject => HoverButton.HoverSubject;

    public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register(
            nameof(Content),
            typeof(object),
            typeof(DropdownMenuItemHoverButton),
            new PropertyMetadata(null));

    public static readonly DependencyProperty PopupContentProperty =
        DependencyProperty.Register(
            nameof(PopupContent),
            typeof(FrameworkElement),
            typeof(DropdownMenuItemHoverButton),
            new PropertyMetadata(null, OnPopupContentChanged));

    public static readonly DependencyProperty PopupContentHoverSubjectProperty =
        DependencyProperty.Register(
            nameof(PopupContentHoverSubject),
            typeof(Subject<bool>),
            typeof(DropdownMenuItemHoverButton),
            new PropertyMetadata(null));

    private static void OnPopupContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Any other popup content, including null, leaves PopupContentHoverSubject at its previous
        // value.
        if (d is DropdownMenuItemHoverButton control && e.NewValue is CheckDropdownMenu checkDropdownMenu)
        {
            control.PopupContentHoverSubject = checkDropdownMenu.HoverSubject;
        }
    }
}

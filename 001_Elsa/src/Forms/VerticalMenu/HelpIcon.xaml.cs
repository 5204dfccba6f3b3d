/*
 * Shows an icon whose tooltip mirrors the HelpText property, copying the text onto the HelpImage
 * element whenever it changes and again once the control has loaded.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace Elsa.Forms.VerticalMenu;

/// <summary>
///     Interaction logic for HelpIcon.xaml
/// </summary>
public partial class HelpIcon : UserControl
{
    public static readonly DependencyProperty HelpTextProperty =
        DependencyProperty.Register(nameof(HelpText), typeof(string), typeof(HelpIcon),
            new PropertyMetadata(string.Empty, OnHelpTextPropertyChanged));

    public HelpIcon()
    {
        InitializeComponent();
        // Covers text assigned before HelpImage existed, because UpdateToolTip skips the copy
        // while HelpImage is null. With no text set, the tooltip becomes the empty default.
        Loaded += (s, e) => UpdateToolTip();
    }

    public string HelpText
    {
        get => (string)GetValue(HelpTextProperty);
        set
        {
            SetValue(HelpTextProperty, value);
            UpdateToolTip();
        }
    }

    private static void OnHelpTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HelpIcon helpIcon)
        {
            helpIcon.UpdateToolTip();
        }
    }

    private void UpdateToolTip()
    {
        if (HelpImage != null)
        {
            HelpImage.ToolTip = HelpText;
        }
    }
}

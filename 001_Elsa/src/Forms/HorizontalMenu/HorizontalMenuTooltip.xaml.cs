/*
 * User control whose code-behind only loads its XAML and exposes a TooltipText string dependency
 * property, so the markup and its callers can bind to or set the text shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elsa.Forms.HorizontalMenu
{
    /// <summary>
    /// Interaction logic for HorizontalMenuTooltip.xaml
    /// </summary>
    public partial class HorizontalMenuTooltip : UserControl
    {
        public HorizontalMenuTooltip()
        {
            InitializeComponent();
        }

        // Tooltip text dependency property
        public string TooltipText
        {
            get { return (string)GetValue(TooltipTextProperty); }
            set { SetValue(TooltipTextProperty, value); }
        }

        /// <summary>
        /// The property is registered with an empty-string default, so an unset tooltip reads as
        /// empty rather than null.
        /// </summary>
        public static readonly DependencyProperty TooltipTextProperty =
            DependencyProperty.Register(
                nameof(TooltipText),
                typeof(string),
                typeof(HorizontalMenuTooltip),
                new PropertyMetadata(string.Empty));
    }
}

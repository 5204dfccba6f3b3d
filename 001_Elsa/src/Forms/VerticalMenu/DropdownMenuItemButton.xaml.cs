/*
 * Handles a click on one item of a dropdown menu. When the control is enabled and its bound
 * command can run, it sends a menu-click analytics event and then runs the command. The event's
 * label and element id come from a MenuSubItemViewModel data context first, and from the displayed
 * content second.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elsa.Analytics;

namespace Elsa.Forms.VerticalMenu
{
    public partial class DropdownMenuItemButton : UserControl
    {
        public DropdownMenuItemButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tracking comes before Execute, so the click is recorded even if the command throws.
        /// </summary>
        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            // A null command makes this condition false through `?? false`, so the click is
            // ignored and nothing is tracked.
            if (OnClicked?.CanExecute(OnClickedParameter) ?? false)
            {
                string label = ResolveLabel();
                string elementId = ResolveElementId(label);
                GaUiEventTracker.TrackMenuClick(
                    GaElementIds.ActionMenu, label, elementId);
                OnClicked.Execute(OnClickedParameter);
            }
        }

        private string ResolveElementId(string label)
        {
            if (DataContext is MenuSubItemViewModel subItem
                && !string.IsNullOrWhiteSpace(subItem.ActionId))
            {
                return subItem.ActionId;
            }
            // This runs when the data context is not a sub-item view model or its ActionId is
            // blank, and the id is built from the label, which may be empty.
            return GaUiEventTracker.BuildElementId(GaElementIds.VerticalMenuActionItemPrefix, label);
        }

        /// <summary>
        /// The label falls back in this order: view-model Text, then the text of a TextBlock
        /// content, then Content.ToString(). Blank text is skipped at the first two steps, and null
        /// content gives an empty string.
        /// </summary>
        private string ResolveLabel()
        {
            if (DataContext is MenuSubItemViewModel subItem
                && !string.IsNullOrWhiteSpace(subItem.Text))
            {
                return subItem.Text;
            }
            if (Content is TextBlock textBlock
                && !string.IsNullOrWhiteSpace(textBlock.Text))
            {
                return textBlock.Text;
            }
            return Content?.ToString() ?? string.Empty;
        }

        public static readonly DependencyProperty OnClickedProperty = DependencyProperty.Register(
            nameof(OnClicked), typeof(ICommand), typeof(DropdownMenuItemButton), new PropertyMetadata(null));

        public ICommand OnClicked
        {
            get => (ICommand)GetValue(OnClickedProperty);
            set => SetValue(OnClickedProperty, value);
        }

        public static readonly DependencyProperty OnClickedParameterProperty = DependencyProperty.Register(
            nameof(OnClickedParameter), typeof(object), typeof(DropdownMenuItemButton), new PropertyMetadata(null));

        public object OnClickedParameter
        {
            get => GetValue(OnClickedParameterProperty);
            set => SetValue(OnClickedParameterProperty, value);
        }

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(DropdownMenuItemButton), new PropertyMetadata(null));

        /// <summary>
        /// This is declared with `new`, so it hides the inherited Content. Code that holds this
        /// control as a UserControl or ContentControl reads and writes the base property, not this
        /// one.
        /// </summary>
        public new object? Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }
}

/*
 * Code-behind for a submenu item. When a Border in the item's template loads, the code hooks that
 * Border's left-button-up event. On release, it reads the Border's DataContext at that moment as a
 * MenuSubItemViewModel, records the click through GaUiEventTracker for the vertical-menu screen,
 * and then runs the item's ClickCommand. Nothing is recorded or run when the DataContext is
 * another type, the command is null, or CanExecute returns false.
 */
namespace Elsa.Forms.VerticalMenu
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Elsa.Analytics;

    /// <summary>
    /// サブメニュー項目のUserControl。
    /// DataTemplate内のBorderクリックでClickCommandを実行し、GA4送信を行う。
    /// </summary>
    public partial class VerticalMenuItem : UserControl
    {
        public VerticalMenuItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// サブメニュー項目の Border が読み込まれたときに、クリック処理を配線する。
        /// </summary>
        private void OnSubItemLoaded(object sender, RoutedEventArgs e)
        {
            // 再読み込み時に重複しないよう、一度外してから登録する。
            if (sender is Border border)
            {
                // Removing a handler that was never attached does nothing, so this pair also works
                // on the first load and leaves exactly one subscription.
                border.MouseLeftButtonUp -= OnSubItemMouseLeftButtonUp;
                border.MouseLeftButtonUp += OnSubItemMouseLeftButtonUp;
            }
        }

        private void OnSubItemMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // クリック時点の DataContext を参照する。
            if (sender is Border border && border.DataContext is MenuSubItemViewModel subItem)
            {
                if (subItem.ClickCommand?.CanExecute(null) == true)
                {
                    // CanExecute が true のケースのみ発火させる。
                    // Border には IsEnabled バインドがないため明示的にガードする。
                    GaUiEventTracker.TrackMenuClick(
                        GaScreenName.VerticalMenu,
                        subItem.Text,
                        subItem.ActionId);
                    // The click is recorded before Execute runs, so it is tracked even if the
                    // command then throws.
                    subItem.ClickCommand.Execute(null);
                }
            }
        }
    }
}

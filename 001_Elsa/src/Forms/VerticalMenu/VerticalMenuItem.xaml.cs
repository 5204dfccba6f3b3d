namespace Elsa.Forms.VerticalMenu
{
    using System.Windows;
    using System.Windows.Controls;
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
            // Loaded 時点で DataContext は解決済みのため、その値を closure で束縛する。
            if (sender is Border border && border.DataContext is MenuSubItemViewModel subItem)
            {
                border.MouseLeftButtonUp += (s, args) =>
                {
                    // Guarding with CanExecute means a click on a disabled item neither records
                    // analytics nor runs the command.
                    if (subItem.ClickCommand?.CanExecute(null) == true)
                    {
                        // CanExecute が true のケースのみ発火させる。
                        // Border には IsEnabled バインドがないため明示的にガードする。
                        GaUiEventTracker.TrackMenuClick(
                            GaScreenName.VerticalMenu,
                            subItem.Text,
                            subItem.ActionId);
                        // The click is tracked before Execute, so it is recorded even if the
                        // command then throws.
                        subItem.ClickCommand.Execute(null);
                    }
                };
            }
        }
    }
}

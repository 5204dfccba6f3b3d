using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Elsa.Popover.Forms
{
    /// <summary>
    /// The floating window of one popover: a title row with a close button, the content the
    /// popover's parameters render, and their "open the list" button when they have one. It does
    /// not take the focus from Word.
    /// </summary>
    public class PopoverWindow : Window
    {
        public PopoverWindow(string key, IPopoverParams popoverParams, UserControl content, PopoverPlacement placement)
        {
            Key = key;
            Params = popoverParams;
            Placement = placement;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            Background = Brushes.White;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);

            var close = new Button { Content = "×", Width = 20, Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
            close.Click += (_, _) => Close();
            var header = new DockPanel { Margin = new Thickness(8, 4, 4, 0) };
            DockPanel.SetDock(close, Dock.Right);
            header.Children.Add(close);
            header.Children.Add(new TextBlock { Text = popoverParams.Title, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center });

            var root = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            if (popoverParams.OpenListButtonConfig is { } buttonConfig)
            {
                var openList = new Button { Content = buttonConfig.LabelText, Margin = new Thickness(8, 0, 8, 8), HorizontalAlignment = HorizontalAlignment.Right };
                openList.Click += (_, _) => buttonConfig.OnClick();
                DockPanel.SetDock(openList, Dock.Bottom);
                root.Children.Add(openList);
            }

            root.Children.Add(new ScrollViewer { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(8, 4, 8, 4) });
            Content = root;

            var size = (popoverParams.SizeOptions ?? FixedSizeOptions.Default).CalculateSize(this);
            Width = size.Width;
            Height = size.Height;
        }

        /// <summary>
        /// The key the popover was rendered under.
        /// </summary>
        public string Key { get; }

        public IPopoverParams Params { get; }

        /// <summary>
        /// The side of its anchor the popover opened on; popovers opened from its links keep it.
        /// </summary>
        public PopoverPlacement Placement { get; }
    }
}

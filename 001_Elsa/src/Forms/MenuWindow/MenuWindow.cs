using System;
using System.Linq;
using System.Windows.Controls;
using Elsa.Forms.VerticalMenu;
using Elsa.Mvvm;

namespace Elsa.Forms.MenuWindow;

/// <summary>
/// Floating panel over one Word window listing the add-in's own menu (VerticalMenuModel: version
/// check, fixing problems, diagnostics, community, help, configuration), one VerticalMenuItem per
/// entry with its sub-entries. The panel never takes activation; it stays hidden until Show.
/// </summary>
public class MenuWindow : IDisposable
{
    private readonly NonActivatingWindow _hostWindow;
    private bool _disposed;

    public MenuWindow(IntPtr wordWindowHandle)
    {
        _hostWindow = new NonActivatingWindow();
        _hostWindow.SetParentWindow(wordWindowHandle);

        var panel = new StackPanel();
        foreach (var item in new VerticalMenuModel().MenuItems.Select(ToViewModel))
            panel.Children.Add(new VerticalMenuItem { DataContext = item });
        _hostWindow.Content = panel;
    }

    public void Show()
    {
        if (_disposed || _hostWindow.IsVisible)
            return;

        _hostWindow.ShowInTaskbar = false;
        _hostWindow.Show();
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;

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

    /// <summary>
    /// A click on an entry or sub-entry runs its handler; an entry without one does nothing.
    /// </summary>
    private static MenuItemViewModel ToViewModel(MenuItemData data)
    {
        var item = new MenuItemViewModel
        {
            Title = data.Title,
            IconKey = data.IconKey,
            ActionId = data.ActionId,
            ClickCommand = new RelayCommand(_ => data.ActionHandler?.Invoke()),
        };
        foreach (var sub in data.SubItems)
        {
            item.SubItems.Add(new MenuSubItemViewModel
            {
                Text = sub.Text,
                ActionId = sub.ActionId,
                ClickCommand = new RelayCommand(_ => sub.ActionHandler?.Invoke()),
            });
        }

        return item;
    }
}

/*
 * Holds bindable state for one top-level menu entry: title, icon, enabled flag, action identifier,
 * click command and a list of sub-items. Every setter stores the value and raises PropertyChanged
 * for its own property, even when the value is unchanged.
 */
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;

namespace Elsa.Forms.VerticalMenu;

public class MenuItemViewModel : INotifyPropertyChanged
{
    private string _actionId = string.Empty;
    private ICommand? _clickCommand;
    private bool _hasTitle;
    private string _iconKey = string.Empty;
    private ImageSource? _iconSource;
    private bool _isEnabled = true;
    private string _title = string.Empty;
    /// <summary>
    /// This field is nullable only so that SubItems can recreate it; the constructor and the getter
    /// both make sure a non-null collection is returned.
    /// </summary>
    private ObservableCollection<MenuSubItemViewModel>? _subItems;

    public MenuItemViewModel()
    {
        _subItems = new ObservableCollection<MenuSubItemViewModel>();
    }

    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            OnPropertyChanged();
            // HasTitle is derived here and has no public setter, so it tracks Title. "Edit" sets
            // it true, while null or "" sets it false, and each case raises a second
            // PropertyChanged after the one for Title.
            HasTitle = !string.IsNullOrEmpty(value);
        }
    }

    public ImageSource? IconSource
    {
        get => _iconSource;
        set
        {
            _iconSource = value;
            OnPropertyChanged();
        }
    }

    public string IconKey
    {
        get => _iconKey;
        set
        {
            _iconKey = value;
            OnPropertyChanged();
        }
    }

    public bool HasTitle
    {
        get => _hasTitle;
        private set
        {
            _hasTitle = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<MenuSubItemViewModel> SubItems
    {
        // Assigning null is allowed. The next read creates and keeps a new empty collection
        // without raising PropertyChanged for it.
        get => _subItems ?? (_subItems = new ObservableCollection<MenuSubItemViewModel>());
        set
        {
            _subItems = value;
            OnPropertyChanged();
        }
    }

    public ICommand? ClickCommand
    {
        get => _clickCommand;
        set
        {
            _clickCommand = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            OnPropertyChanged();
        }
    }

    public string ActionId
    {
        get => _actionId;
        set
        {
            _actionId = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/*
 * Holds bindable state for one sub-item of a menu entry: its text, click command and action
 * identifier. Each setter stores the value and notifies listeners without comparing it to the old
 * value.
 */
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace Elsa.Forms.VerticalMenu;

public class MenuSubItemViewModel : INotifyPropertyChanged
{
    private string _actionId = string.Empty;
    private ICommand? _clickCommand;
    private string _text = string.Empty;

    public string Text
    {
        get => _text;
        set
        {
            _text = value;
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

    /// <summary>
    /// The property name comes from the calling setter through CallerMemberName, so setters pass no
    /// argument.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

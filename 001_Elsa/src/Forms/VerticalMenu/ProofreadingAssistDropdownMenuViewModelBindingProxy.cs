/*
 * Holds a dropdown menu view model in a Freezable dependency property, so XAML bindings can reach
 * it through a resource from elements that don't inherit the DataContext.
 */
using System.Windows;

namespace Elsa.Forms.VerticalMenu;

public sealed class ProofreadingAssistDropdownMenuViewModelBindingProxy : Freezable
{
    /// <summary>
    /// Registered without metadata, so Data reads as null until set.
    /// </summary>
    public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(ProofreadingAssistDropdownMenuViewModel), typeof(ProofreadingAssistDropdownMenuViewModelBindingProxy));

    public ProofreadingAssistDropdownMenuViewModel Data
    {
        get => (ProofreadingAssistDropdownMenuViewModel)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Freezable calls this when it clones or freezes.
    /// </summary>
    protected override Freezable CreateInstanceCore() => new ProofreadingAssistDropdownMenuViewModelBindingProxy();
}

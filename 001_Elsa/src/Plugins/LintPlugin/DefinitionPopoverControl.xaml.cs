namespace Elsa.Plugins.LintPlugin;

/// <summary>
/// A definition popover's content, bound to its DefinitionPopoverContentViewModel.
/// </summary>
public partial class DefinitionPopoverContent
{
    public DefinitionPopoverContent(DefinitionPopoverContentViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}

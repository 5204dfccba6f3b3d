/*
 * Reports a chosen organization to hosts in two ways: a .NET event and a bindable command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elsa.Models;

namespace Elsa.Forms.VerticalMenu
{
    /// <summary>
    /// Interaction logic for OrganizationMenu.xaml
    /// </summary>
    public partial class OrganizationMenu : UserControl
    {
        public OrganizationMenu()
        {
            InitializeComponent();
        }

        public event Action<MellatiaOrganization> OrganizationClicked;

        /// <summary>
        /// Defaults to null, so a selection only raises OrganizationClicked until a host binds a
        /// command.
        /// </summary>
        public static readonly DependencyProperty OrganizationSelectedProperty =
            DependencyProperty.Register(nameof(OrganizationSelected), typeof(ICommand), typeof(OrganizationMenu), new PropertyMetadata(default(ICommand))!);

        /// <summary>
        /// Command executed with the organization that was selected
        /// </summary>
        public ICommand OrganizationSelected
        {
            get => (ICommand)GetValue(OrganizationSelectedProperty);
            set => SetValue(OrganizationSelectedProperty, value);
        }

        /// <summary>
        /// Event subscribers run before the command, and a subscriber that throws stops the command
        /// from running. The command is executed without consulting CanExecute, and a null command
        /// is skipped.
        /// </summary>
        private void OnOrganizationSelected(MellatiaOrganization organization)
        {
            OrganizationClicked?.Invoke(organization);
            OrganizationSelected?.Execute(organization);
        }
    }
}

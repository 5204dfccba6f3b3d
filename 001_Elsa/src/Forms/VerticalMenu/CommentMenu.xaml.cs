/*
 * Offers a bindable command for the comment list and a plain .NET event that a click handler
 * raises. With no subscribers the ?. call makes a click a no-op.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elsa.Forms.VerticalMenu
{
    /// <summary>
    /// Interaction logic for CommentMenu.xaml
    /// </summary>
    public partial class CommentMenu : UserControl
    {
        public CommentMenu()
        {
            InitializeComponent();
        }

        public event Action<string> CommentListClicked;

        public static readonly DependencyProperty CommentListHandlerProperty =
            DependencyProperty.Register(nameof(CommentListHandler), typeof(ICommand), typeof(CommentMenu), new PropertyMetadata(default(ICommand))!);

        public ICommand CommentListHandler
        {
            get => (ICommand)GetValue(CommentListHandlerProperty);
            set => SetValue(CommentListHandlerProperty, value);
        }

        private void OnCommentListClick(object sender, RoutedEventArgs e)
        {
            // The event carries a null string argument, so subscribers must not dereference it.
            // CommentListHandler is not executed here.
            CommentListClicked?.Invoke(null);
        }
    }
}

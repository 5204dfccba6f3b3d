/*
 * Exposes four command slots as WPF dependency properties so a host can bind the actions of this
 * article menu. Beyond building its XAML the control runs no logic of its own, and each command
 * stays null until a host sets or binds it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elsa.Forms.VerticalMenu
{
    /// <summary>
    /// Interaction logic for ArticleMenu.xaml
    /// </summary>
    public partial class ArticleMenu : UserControl
    {
        public ArticleMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a null default, so anything bound to this command does nothing until the
        /// owner supplies one. The three properties below follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty SimilarArticleHandlerProperty =
            DependencyProperty.Register(nameof(SimilarArticleHandler), typeof(ICommand), typeof(ArticleMenu), new PropertyMetadata(default(ICommand))!);

        public static readonly DependencyProperty ArticleBookmarkHandlerProperty =
            DependencyProperty.Register(nameof(ArticleBookmarkHandler), typeof(ICommand), typeof(ArticleMenu), new PropertyMetadata(default(ICommand))!);

        public static readonly DependencyProperty CopyArticleLinkHandlerProperty =
            DependencyProperty.Register(nameof(CopyArticleLinkHandler), typeof(ICommand), typeof(ArticleMenu), new PropertyMetadata(default(ICommand))!);

        public static readonly DependencyProperty DeleteArticleHandlerProperty =
            DependencyProperty.Register(nameof(DeleteArticleHandler), typeof(ICommand), typeof(ArticleMenu), new PropertyMetadata(default(ICommand))!);

        /// <summary>
        /// WPF bindings and styles call SetValue on the registered property directly, not this
        /// wrapper, so logic added to these accessors would be skipped. Keep them as plain
        /// GetValue/SetValue pass-throughs.
        /// </summary>
        public ICommand SimilarArticleHandler
        {
            get => (ICommand)GetValue(SimilarArticleHandlerProperty);
            set => SetValue(SimilarArticleHandlerProperty, value);
        }

        public ICommand ArticleBookmarkHandler
        {
            get => (ICommand)GetValue(ArticleBookmarkHandlerProperty);
            set => SetValue(ArticleBookmarkHandlerProperty, value);
        }

        public ICommand CopyArticleLinkHandler
        {
            get => (ICommand)GetValue(CopyArticleLinkHandlerProperty);
            set => SetValue(CopyArticleLinkHandlerProperty, value);
        }

        public ICommand DeleteArticleHandler
        {
            get => (ICommand)GetValue(DeleteArticleHandlerProperty);
            set => SetValue(DeleteArticleHandlerProperty, value);
        }

    }
}

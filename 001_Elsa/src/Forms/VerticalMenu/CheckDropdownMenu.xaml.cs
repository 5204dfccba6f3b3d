/*
 * Hosts five bindable check-action commands and a view model for a dropdown menu, and reports
 * pointer hover as a stream of booleans. Setting ViewModel pushes it into DataContext through the
 * property-changed callback, so the XAML bindings follow whichever view model is current. The
 * mouse enter and leave overrides feed HoverSubject with true and false. Other code can then react
 * to hover without handling routed mouse events itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using R3;

namespace Elsa.Forms.VerticalMenu
{
    /// <summary>
    /// Interaction logic for CheckDropdownMenu.xaml
    /// </summary>
    public partial class CheckDropdownMenu
    {
        /// <summary>
        /// The change callback runs for every distinct assignment, bindings included, so
        /// DataContext stays in step with this property. The default is null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(CheckDropdownMenuViewModel), typeof(CheckDropdownMenu), new PropertyMetadata(default, OnViewModelChanged));
        public CheckDropdownMenuViewModel? ViewModel
        {
            get => (CheckDropdownMenuViewModel?)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Each command defaults to null. Unlike the view model these have no change callback, so
        /// changing them never touches DataContext.
        /// </summary>
        public static readonly DependencyProperty NotationVariationHandlerProperty =
            DependencyProperty.Register(nameof(NotationVariationHandler), typeof(ICommand), typeof(CheckDropdownMenu), new PropertyMetadata(default(ICommand))!);

        public static readonly DependencyProperty TerminologyErrorHandlerProperty =
            DependencyProperty.Register(nameof(TerminologyErrorHandler), typeof(ICommand), typeof(CheckDropdownMenu), new PropertyMetadata(default(ICommand))!);

        public static readonly DependencyProperty CorrectionMissHandlerProperty =
            DependencyProperty.Register(nameof(CorrectionMissHandler), typeof(ICommand), typeof(CheckDropdownMenu), new PropertyMetadata(default(ICommand))!);

        public static readonly DependencyProperty LegalNameErrorHandlerProperty =
            DependencyProperty.Register(nameof(LegalNameErrorHandler), typeof(ICommand), typeof(CheckDropdownMenu), new PropertyMetadata(default(ICommand))!);

        public static readonly DependencyProperty TypoHandlerProperty =
            DependencyProperty.Register(nameof(TypoHandler), typeof(ICommand), typeof(CheckDropdownMenu), new PropertyMetadata(default(ICommand))!);

        /// <summary>
        /// A plain Subject keeps no current value. A subscriber added while the pointer is already
        /// over the control sees nothing until the next leave emits false.
        /// </summary>
        private readonly Subject<bool> _hoverSubject = new Subject<bool>();

        public CheckDropdownMenu()
        {
            InitializeComponent();
        }

        public Subject<bool> HoverSubject
        {
            get => _hoverSubject;
        }

        /// <summary>
        /// Setting ViewModel to null writes null as a local DataContext value. That stops the
        /// control from inheriting its parent's DataContext; it does not restore the inherited one.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CheckDropdownMenu menu)
            {
                menu.DataContext = e.NewValue;
            }
        }

        public ICommand? NotationVariationHandler
        {
            get => (ICommand?)GetValue(NotationVariationHandlerProperty);
            set => SetValue(NotationVariationHandlerProperty, value);
        }

        public ICommand? TerminologyErrorHandler
        {
            get => (ICommand?)GetValue(TerminologyErrorHandlerProperty);
            set => SetValue(TerminologyErrorHandlerProperty, value);
        }

        public ICommand? CorrectionMissHandler
        {
            get => (ICommand?)GetValue(CorrectionMissHandlerProperty);
            set => SetValue(CorrectionMissHandlerProperty, value);
        }

        public ICommand? LegalNameErrorHandler
        {
            get => (ICommand?)GetValue(LegalNameErrorHandlerProperty);
            set => SetValue(LegalNameErrorHandlerProperty, value);
        }

        public ICommand? TypoHandler
        {
            get => (ICommand?)GetValue(TypoHandlerProperty);
            set => SetValue(TypoHandlerProperty, value);
        }

        /// <inheritdoc />
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Base handling runs first, so routed MouseEnter listeners fire before hover
            // subscribers are told true.
            _hoverSubject.OnNext(true);
        }

        /// <inheritdoc />
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Emits false after base handling, mirroring the enter order; values alternate only as
            // WPF raises enter and leave.
            _hoverSubject.OnNext(false);
        }
    }
}

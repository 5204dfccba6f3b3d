/*
 * Combines the control's own mouse-over state with the hover streams of three child hover buttons
 * into one boolean and republishes it through HoverSubject, so a host can tell whether the pointer
 * is over the menu or any of those buttons. The combined subscription is built in OnLoaded,
 * replaced on each later Loaded and released by Dispose. Setting ViewModel copies it into
 * DataContext, and the click handlers raise public events carrying either a fixed Japanese label
 * or the check type they receive.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using R3;

namespace Elsa.Forms.VerticalMenu;

using Elsa.Analytics;

/// <summary>
/// ProofreadingAssistWindow.xaml に対する相互作用ロジック
/// </summary>
public partial class ProofreadingAssistWindow : UserControl, IDisposable, IHoverButtonPopupContent
{
    /// <summary>
    /// Hover state of this control alone; starts false and is fed only by OnMouseEnter and
    /// OnMouseLeave.
    /// </summary>
    private readonly BehaviorSubject<bool> _isMouseHover = new(false);
    public BehaviorSubject<bool> HoverSubject { get; } = new(false);
    private IDisposable? _subscription = null;

    public static readonly DependencyProperty IsPopupHoveredProperty =
        DependencyProperty.Register(nameof(IsPopupHovered), typeof(bool), typeof(ProofreadingAssistWindow),
            new PropertyMetadata(false)
        );

    public ProofreadingAssistWindow()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    public bool IsPopupHovered
    {
        get => (bool)GetValue(IsPopupHoveredProperty);
        set => SetValue(IsPopupHoveredProperty, value);
    }

    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(ProofreadingAssistDropdownMenuViewModel), typeof(ProofreadingAssistWindow),
            new PropertyMetadata(null, OnViewModelChanged));

    public ProofreadingAssistDropdownMenuViewModel? ViewModel
    {
        get => (ProofreadingAssistDropdownMenuViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    public void Dispose()
    {
        _subscription?.Dispose();
    }

    private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a non-null view model of this type updates DataContext, so assigning null leaves
        // the previous DataContext in place.
        if (d is ProofreadingAssistWindow window && e.NewValue is ProofreadingAssistDropdownMenuViewModel viewModel)
        {
            window.DataContext = viewModel;
        }
    }

    /// <summary>
    /// Folds the streams into one with OR, skipping null entries; with an empty list the result is
    /// just this control's own hover stream. CombineLatest emits only after each combined stream
    /// has produced a value, so a child stream that has not yet emitted keeps the result silent.
    /// For example, self false and the check button true gives true.
    /// </summary>
    Observable<bool> AnyHoveredOn(List<Observable<bool>?> observables)
    {
        Observable<bool> observable = _isMouseHover;
        foreach (var obs in observables)
        {
            if (obs is null) continue;
            observable = observable.CombineLatest(obs, (h1, h2) => h1 || h2);
        }

        return observable;
    }

    public event Action<string>? DashboardClicked;
    public event Action<string>? CheckItemClicked;
    public event Action<string>? DefinedTermsClicked;
    public event Action<string>? ReferenceSectionsClicked;

    void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the control is re-added to the visual tree, so the earlier
        // subscription is released first to avoid two forwarders writing to HoverSubject.
        _subscription?.Dispose();
        var observable = AnyHoveredOn([
            CheckHoverButton.HoverSubject,
            DefinitionButton.HoverSubject,
            NumberingButton.HoverSubject
        ]);

        // DistinctUntilChanged drops repeats, so HoverSubject receives only changes such as false
        // to true, not every combined update.
        _subscription = observable.DistinctUntilChanged().Subscribe(h =>
        {
            HoverSubject.OnNext(h);
        });
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        _isMouseHover.OnNext(false);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        _isMouseHover.OnNext(true);
    }

    /// <summary>
    /// The argument is ignored and the event always carries the fixed label.
    /// </summary>
    private void OnDashboardClick(string text)
    {
        DashboardClicked?.Invoke("ダッシュボード");
    }

    private void OnCheckItemClicked(string checkType)
    {
        CheckItemClicked?.Invoke(checkType);
    }

    private void OnDefinedTermsClick(object sender, MouseButtonEventArgs e)
    {
        DefinedTermsClicked?.Invoke("定義語");
    }

    private void OnReferenceSectionsClick(object sender, MouseButtonEventArgs e)
    {
        ReferenceSectionsClicked?.Invoke("参照項目");
    }
}

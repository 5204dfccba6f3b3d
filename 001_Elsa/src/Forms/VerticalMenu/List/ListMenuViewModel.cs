using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Elsa.Mellatia;
using Elsa.Models;
using Elsa.Mvvm;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.WebViewManager;
using R3;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Forms.VerticalMenu.List;

/// <summary>
/// View model of the list section: the indent formatter and the outline of the menu's document.
/// An entry is shown when its feature is licensed or enabled for the selected organisation.
/// </summary>
public sealed class ListMenuViewModel : INotifyPropertyChanged, IDisposable
{
  private readonly IWebViewManagerService _webViewManagerService;
  private readonly Window _window;
  private readonly IDocumentOperationService _documentOperationService;
  private readonly NonActivatingWindow _hostWindow;
  private readonly HashSet<Feature> _enabledFeatureSet;
  private readonly CompositeDisposable _disposables = new();
  private HashSet<Feature> _currentOrganizationFeatureSet = new();

  public ListMenuViewModel(IWebViewManagerService webViewManagerService,
    Window window,
    IDocumentOperationService documentOperationService,
    NonActivatingWindow hostWindow,
    IMellatiaUserInfoService mellatiaUserInfoService,
    Feature[] enabledFeatures)
  {
    _webViewManagerService = webViewManagerService;
    _window = window;
    _documentOperationService = documentOperationService;
    _hostWindow = hostWindow;
    // The array is copied into a set, so later changes to the caller's array do not change
    // visibility.
    _enabledFeatureSet = new HashSet<Feature>(enabledFeatures);

    // Both commands ignore their parameter and open their pane for this menu's document window.
    IndentHandler = new RelayCommand(_ =>
      _webViewManagerService.OpenIndentTaskPane(_window, _documentOperationService));
    OutlineHandler = new RelayCommand(_ =>
      _webViewManagerService.OpenReferenceOutlineTaskPane(_window, _documentOperationService));

    // Organisation changes arrive on any thread; they are applied on the menu window's thread.
    mellatiaUserInfoService.SelectedOrganization
      .Subscribe(org => _hostWindow.Dispatcher.InvokeAsync(() => UpdateOrganizationScopedFeatures(org)))
      .AddTo(_disposables);
    // Applied once directly so both flags reflect the current organisation from construction on,
    // without waiting for the dispatcher.
    UpdateOrganizationScopedFeatures(mellatiaUserInfoService.CurrentSelectedOrganization);
  }

  public ICommand IndentHandler { get; }

  public ICommand OutlineHandler { get; }

  public bool IsIndentVisible => IsFeatureEnabled(Feature.IndentFormatter);

  public bool IsOutlineVisible => IsFeatureEnabled(Feature.Outline);

  public event PropertyChangedEventHandler? PropertyChanged;

  /// <summary>
  /// This ends the organisation subscription, so visibility stops following later changes. A call
  /// already queued on the dispatcher may still run once.
  /// </summary>
  public void Dispose()
  {
    _disposables.Dispose();
  }

  /// <summary>
  /// A feature is visible when it is in either set, so an organisation change can add visibility
  /// but never hide a feature given in enabledFeatures.
  /// </summary>
  private bool IsFeatureEnabled(Feature feature)
  {
    return _enabledFeatureSet.Contains(feature) || _currentOrganizationFeatureSet.Contains(feature);
  }

  private void UpdateOrganizationScopedFeatures(MellatiaOrganization? organization)
  {
    // The set is replaced, not mutated, so a reader sees either the old set or the new one.
    _currentOrganizationFeatureSet = MellatiaOrganizationFeatureEvaluator.GetEnabledFeatureSet(organization);
    // Both are raised on every organisation change, whether or not their values changed.
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsIndentVisible)));
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOutlineVisible)));
  }
}

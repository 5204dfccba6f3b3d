/*
 * Backs the search menu with four commands, each asking the web view manager service to open a
 * different search task pane for the same Word window and document service. It also exposes
 * visibility flags for the bindings. The constructor subscribes to the current user and the
 * selected organisation and posts each update to a dispatcher. It then seeds both values
 * synchronously, so the flags are correct before any notification arrives. Each organisation
 * change rebuilds the organisation-scoped feature set and raises a change for document-search
 * visibility, and Dispose ends both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Elsa.Logging;
using Elsa.Mellatia;
using Elsa.Models;
using Elsa.Mvvm;
using Elsa.Services;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.WebViewManager;
using Elsa.Forms.VerticalMenu;
using Microsoft.Extensions.Logging;
using R3;

namespace Elsa.Forms.VerticalMenu.Search;

/// <summary>
///   在线搜索菜单业务逻辑中的方法
/// </summary>
public class SearchMenuViewModel : INotifyPropertyChanged, IDisposable
{
  private readonly IDocumentOperationService _documentOperationService;
  /// <summary>
  /// Features enabled at construction; this set never changes and is combined with the organisation
  /// set in IsFeatureEnabled.
  /// </summary>
  private readonly HashSet<Feature> _enabledFeatureSet;
  private readonly IMellatiaUserInfoService _mellatiaUserInfoService;
  private readonly RgoService _rgoService;
  private readonly CompositeDisposable _disposables = new();
  /// <summary>
  /// Replaced with a new set on each organisation change rather than mutated in place.
  /// </summary>
  private HashSet<Feature> _currentOrganizationFeatureSet = new();
  private readonly IWebViewManagerService _webviewService;
  private readonly Microsoft.Office.Interop.Word.Window _window;
  private bool _isUserLoaded;
  private ILogger? _logger;

  public SearchMenuViewModel(IWebViewManagerService webviewService,
    Microsoft.Office.Interop.Word.Window window,
    IDocumentOperationService documentOperationService,
    IMellatiaUserInfoService mellatiaUserInfoService,
    RgoService rgoService,
    Feature[] enabledFeatures,
    bool mellatiaAuth)
  {
    _webviewService = webviewService;
    _window = window;
    _documentOperationService = documentOperationService;
    _mellatiaUserInfoService = mellatiaUserInfoService;
    _rgoService = rgoService;
    _enabledFeatureSet = new HashSet<Feature>(enabledFeatures);

    IsMellatiaSearchVisible = mellatiaAuth;
    ArticleSearchHandler = new RelayCommand(OpenArticleSearch, null);
    SimilarArticleSearchHandler = new RelayCommand(OpenSimilarArticleSearch, null);
    SimilarDocumentSearchHandler = new RelayCommand(OpenSimilarDocumentSearch, null);
    DocumentSearchHandler = new RelayCommand(OpenDocumentSearch, null);
    // Falls back to the constructing thread's dispatcher when Application.Current is null, so
    // subscription callbacks are posted to a dispatcher instead of running inline on the
    // observable's thread.
    var dispatcher = Application.Current?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher;
    _mellatiaUserInfoService.CurrentUser
      .Subscribe(user =>
      {
        dispatcher.InvokeAsync(() =>
        {
          IsUserLoaded = user != null;
        });
      })
      .AddTo(_disposables);
    _mellatiaUserInfoService.SelectedOrganization
      .Subscribe(org =>
      {
        dispatcher.InvokeAsync(() =>
        {
          UpdateOrganizationScopedFeatures(org);
        });
      })
      .AddTo(_disposables);
    // Seeds state from the current values directly; posted callbacks may apply the same values
    // again later, which the IsUserLoaded setter ignores because it skips equal values.
    IsUserLoaded = _mellatiaUserInfoService.CurrentUser.Value != null;
    UpdateOrganizationScopedFeatures(_mellatiaUserInfoService.CurrentSelectedOrganization);
  }

  public ICommand ArticleSearchHandler { get; }
  public ICommand SimilarArticleSearchHandler { get; }
  public ICommand SimilarDocumentSearchHandler { get; }
  public ICommand DocumentSearchHandler { get; }

  public bool IsMellatiaSearchVisible { get; }

  /// <summary>
  /// Document search shows when Mellatia auth is on, or when LocalSearch is enabled statically or by
  /// the selected organisation.
  /// </summary>
  public bool IsDocumentSearchVisible => IsMellatiaSearchVisible || IsFeatureEnabled(Feature.LocalSearch);

  /// <summary>
  ///   用户是否已登录
  /// </summary>
  public bool IsUserLoaded
  {
    get => _isUserLoaded;
    set
    {
      // Returning early on equal values means repeated user emissions raise no PropertyChanged.
      if (_isUserLoaded == value) return;
      _isUserLoaded = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Created on first use and cached for later calls.
  /// </summary>
  private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger<SearchMenuViewModel>();

  public void Dispose()
  {
    // Ends both subscriptions; afterwards, user and organisation changes no longer update this
    // view model.
    _disposables.Dispose();
  }

  public event PropertyChangedEventHandler? PropertyChanged;

  /// <summary>
  ///   打开高相似度搜索栏！
  /// </summary>
  private void OpenSimilarDocumentSearch(object obj)
  {
    _webviewService.OpenMellatiaSimilarDocumentTaskpane(_window, _documentOperationService);
  }

  private void OpenSimilarArticleSearch(object obj)
  {
    _webviewService.OpenSimilarArticleTaskPane(_window, _documentOperationService, "SearchMenu");
  }

  /// <summary>
  ///   打开法条相似度搜索栏！
  /// </summary>
  private void OpenArticleSearch(object obj)
  {
    _webviewService.OpenMellatiaArticleSearchTaskpane(_window, _documentOperationService);
  }

  private void OpenDocumentSearch(object obj)
  {
    _webviewService.OpenDocumentSearchTaskPane(_window, _documentOperationService, _rgoService);
  }

  protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }

  private bool IsFeatureEnabled(Feature feature)
  {
    // A feature counts as on if either source lists it; for example, LocalSearch absent from the
    // static list but present for the selected organisation still makes document search visible.
    return _enabledFeatureSet.Contains(feature) || _currentOrganizationFeatureSet.Contains(feature);
  }

  private void UpdateOrganizationScopedFeatures(MellatiaOrganization? organization)
  {
    // A null organisation is passed to the evaluator as is; the log then shows the placeholder
    // name below instead of an organisation name.
    _currentOrganizationFeatureSet = MellatiaOrganizationFeatureEvaluator.GetEnabledFeatureSet(organization);
    var organizationName = organization?.Name ?? "未选择机构";
    Logger?.LogInformation("本地搜索入口特性已按 {Organization} 重新评估：{Features}",
      organizationName,
      string.Join(",", _currentOrganizationFeatureSet));
    // IsDocumentSearchVisible is the only property that depends on the organisation set, so it is
    // the only one notified.
    OnPropertyChanged(nameof(IsDocumentSearchVisible));
  }
}

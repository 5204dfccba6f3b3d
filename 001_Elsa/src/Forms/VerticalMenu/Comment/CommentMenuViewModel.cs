using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Elsa.Lib;
using Elsa.Mellatia;
using Elsa.Models;
using Elsa.Mvvm;
using Elsa.Plugins.CommentPlugin;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.WebViewManager;
using R3;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Forms.VerticalMenu.Comment;

/// <summary>
/// View model of the comment section (CommentMenu): the comment list of the menu's document and
/// the revision-author changer of the document the user works in now. An entry is shown when its
/// feature is licensed or enabled for the selected organisation.
/// </summary>
public sealed class CommentMenuViewModel : INotifyPropertyChanged, IDisposable
{
  private readonly IWebViewManagerService _webViewManagerService;
  private readonly Window _window;
  private readonly CommentPlugin _commentPlugin;
  private readonly IDocumentOperationService _documentOperationService;
  private readonly IVerticalMenuTargetResolver _targetResolver;
  private readonly NonActivatingWindow _hostWindow;
  private readonly ExceptionCatcher _exceptionCatcher;
  private readonly HashSet<Feature> _enabledFeatureSet;
  private readonly CompositeDisposable _disposables = new();
  private HashSet<Feature> _currentOrganizationFeatureSet = new();

  public CommentMenuViewModel(IWebViewManagerService webViewManagerService,
    Window window,
    CommentPlugin commentPlugin,
    IDocumentOperationService documentOperationService,
    IVerticalMenuTargetResolver targetResolver,
    NonActivatingWindow hostWindow,
    ExceptionCatcher exceptionCatcher,
    IMellatiaUserInfoService mellatiaUserInfoService,
    Feature[] enabledFeatures)
  {
    _webViewManagerService = webViewManagerService;
    _window = window;
    _commentPlugin = commentPlugin;
    _documentOperationService = documentOperationService;
    _targetResolver = targetResolver;
    _hostWindow = hostWindow;
    _exceptionCatcher = exceptionCatcher;
    _enabledFeatureSet = new HashSet<Feature>(enabledFeatures);

    CommentListHandler = new RelayCommand(_ =>
      _webViewManagerService.OpenCommentForm(_window, _commentPlugin, _documentOperationService));
    AuthorChangerHandler = new RelayCommand(_ => OpenAuthorChanger());

    // Organisation changes arrive on any thread; they are applied on the menu window's thread.
    mellatiaUserInfoService.SelectedOrganization
      .Subscribe(org => _hostWindow.Dispatcher.InvokeAsync(() => UpdateOrganizationScopedFeatures(org)))
      .AddTo(_disposables);
    UpdateOrganizationScopedFeatures(mellatiaUserInfoService.CurrentSelectedOrganization);
  }

  public ICommand CommentListHandler { get; }

  public ICommand AuthorChangerHandler { get; }

  public bool IsCommentListVisible => IsFeatureEnabled(Feature.InlineComment);

  public bool IsAuthorChangerVisible => IsFeatureEnabled(Feature.AuthorChanger);

  public event PropertyChangedEventHandler? PropertyChanged;

  public void Dispose()
  {
    _disposables.Dispose();
  }

  /// <summary>
  /// Posted to the menu window's dispatcher, so the click returns first. The pane opens on the
  /// window and document resolved when it runs; when none resolves, nothing opens (the resolver
  /// logs why).
  /// </summary>
  private void OpenAuthorChanger()
  {
    _hostWindow.Dispatcher.InvokeAsync(() =>
    {
      _exceptionCatcher.Run("作成者変更", () =>
      {
        if (!_targetResolver.TryResolveDocumentTarget(VerticalMenuMenuActions.OpenAuthorChangerTaskPane,
              out var window, out var documentOperationService))
          return;

        _webViewManagerService.OpenAuthorChangerTaskPane(window, documentOperationService.GetDocument());
      }, true, false);
    });
  }

  private bool IsFeatureEnabled(Feature feature)
  {
    return _enabledFeatureSet.Contains(feature) || _currentOrganizationFeatureSet.Contains(feature);
  }

  private void UpdateOrganizationScopedFeatures(MellatiaOrganization? organization)
  {
    _currentOrganizationFeatureSet = MellatiaOrganizationFeatureEvaluator.GetEnabledFeatureSet(organization);
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCommentListVisible)));
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAuthorChangerVisible)));
  }
}

/*
 * Backs the vertical side menu. The constructor builds one child view model for each section
 * (proofreading assist, comment, revision history, search, list, macro) from shared services, and,
 * depending on flags, also an organisation menu and a license account menu. Each Visibility
 * property is computed on read from the constructor's feature list combined with the selected
 * organisation's features, together with flags such as mellatiaAuth and FeatureConfiguration.
 * User, organisation and license changes arrive on R3 subscriptions and are posted to the host
 * window's dispatcher before view-model state changes. The Open methods forward to the web view
 * manager using the stored window and document service.
 */
namespace Elsa.Forms.VerticalMenu
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Elsa.Authentication.LicenseKey;
    using Elsa.Configuration;
    using Elsa.Mellatia;
    using Elsa.Lib;
    using Elsa.Logging;
    using Elsa.Models;
    using Elsa.Plugins.CommentPlugin;
    using Elsa.Plugins.Hlink;
    using Elsa.Plugins.LawNamePlugin;
    using Elsa.Plugins.LintPlugin;
    using Elsa.Plugins.NotationUnifyPlugin;
    using Elsa.Plugins.NumberingPlugin;
    using Elsa.Plugins.YoujiyougoPlugin;
    using Elsa.Services;
    using Elsa.Services.DocumentOperationService;
    using Elsa.Services.WebViewManager;
    using Microsoft.Extensions.Logging;
    using Microsoft.Office.Interop.Word;
    using R3;
    using Visibility = System.Windows.Visibility;

    public class VerticalMenuViewModel : INotifyPropertyChanged, IDisposable
    {
        private static readonly ILogger? _logger = ElsaLogger.Instance.CreateLogger(nameof(VerticalMenuViewModel));

        private readonly CommentPlugin _commentPlugin;

        private readonly IDocumentOperationService _documentOperationService;

        /// <summary>
        /// Filled once from the constructor's enabledFeatures and never replaced, unlike
        /// _currentOrganizationFeatureSet, which changes with the selected organisation.
        /// </summary>
        private readonly HashSet<Feature> _enabledFeatureSet;

        private readonly ExceptionCatcher _exceptionCatcher;

        private readonly HlinkPlugin? _hlinkPlugin;

        /// <summary>
        /// Its Dispatcher is where every subscription callback in the constructor posts its work.
        /// </summary>
        private readonly NonActivatingWindow _hostWindow;

        /// <summary>
        /// Drives TopLogoVisibility, SearchMenuVisibility and DocumentHistoryMenuVisibility, and is
        /// passed on to the search child view model.
        /// </summary>
        private readonly bool _mellatiaAuth;

        /// <summary>
        /// Decides whether OrganizationSettingVisible is shown and whether the organisation menu
        /// and its user and organisation subscriptions are created at all.
        /// </summary>
        private readonly bool _showUserAccountMenu;

        private readonly IWebViewManagerService _webViewManagerService;

        private readonly Window _window;

        private Elsa.Forms.VerticalMenu.Comment.CommentMenuViewModel _commentMenuViewModel;

        private MellatiaViewer? _currentUser;

        private Elsa.Forms.VerticalMenu.List.ListMenuViewModel _listMenuViewModel;

        private Elsa.Forms.VerticalMenu.Macro.MacroMenuViewModel _macroMenuViewModel;

        private OrganizationMenuViewModel? _organizationMenuViewModel;

        private ProofreadingAssistDropdownMenuViewModel _proofreadingAssistViewModel;

        private Elsa.Forms.VerticalMenu.RevisionHistory.RevisionHistoryMenuViewModel _revisionHistoryMenuViewModel;

        private Elsa.Forms.VerticalMenu.Search.SearchMenuViewModel _searchMenuViewModel;

        /// <summary>
        /// Holds every R3 subscription made in the constructor; disposing it stops further
        /// callbacks, but work already posted to the dispatcher is not cancelled by it.
        /// </summary>
        private readonly R3.CompositeDisposable _disposables = new R3.CompositeDisposable();

        // ログイン中組織のプランで有効な機能セット
        private HashSet<Feature> _currentOrganizationFeatureSet = new HashSet<Feature>();

        /// <summary>
        /// All six section view models are created before any subscription is made, so a callback
        /// that reaches UpdateOrganizationScopedFeatures always finds _proofreadingAssistViewModel
        /// assigned. The optional plugins default to null and are passed to the proofreading assist
        /// view model unchanged.
        /// </summary>
        public VerticalMenuViewModel(
            bool mellatiaAuth,
            bool showUserAccountMenu,
            IMellatiaUserInfoService mellatiaUserInfoService,
            IWebViewManagerService webViewManagerService,
            IVerticalMenuTargetResolver targetResolver,
            Action logout,
            Window window,
            NonActivatingWindow nonActivatingWindow,
            ExceptionCatcher exceptionCatcher,
            LintPlugin lintPlugin,
            IDocumentOperationService documentOperationService,
            NumberingPlugin numberingPlugin,
            CommentPlugin commentPlugin,
            HlinkPlugin? hlinkPlugin,
            RgoService rgoService,
            Feature[] enabledFeatures,
            Elsa.Authentication.LicenseKey.ILicenseKeyAuthenticationService licenseKeyAuthenticationService,
            Action showLicenseKeyManagement,
            YoujiyougoPlugin? youjiyougoPlugin = null,
            NotationUnifyPlugin? notationUnifyPlugin = null,
            LawNamePlugin? lawNamePlugin = null)
        {
            _mellatiaAuth = mellatiaAuth;
            _showUserAccountMenu = showUserAccountMenu;
            _webViewManagerService = webViewManagerService;
            _window = window;
            _hostWindow = nonActivatingWindow;
            _exceptionCatcher = exceptionCatcher;
            _documentOperationService = documentOperationService;
            _commentPlugin = commentPlugin;
            _hlinkPlugin = hlinkPlugin;
            // Copying the array into a set turns the many IsFeatureEnabled checks into hash
            // lookups and merges any duplicate entries.
            _enabledFeatureSet = new HashSet<Feature>(enabledFeatures);

            // Fixed for the object's lifetime, which is why this property is get-only and never
            // raised.
            OrganizationSettingVisible = _showUserAccountMenu ? Visibility.Visible : Visibility.Collapsed;

            _proofreadingAssistViewModel = new ProofreadingAssistDropdownMenuViewModel(
                webViewManagerService,
                window,
                lintPlugin,
                documentOperationService,
                numberingPlugin,
                enabledFeatures,
                youjiyougoPlugin,
                notationUnifyPlugin,
                lawNamePlugin);
            OnPropertyChanged(nameof(ProofreadingAssistViewModel));

            _commentMenuViewModel = new Elsa.Forms.VerticalMenu.Comment.CommentMenuViewModel(
                webViewManagerService,
                window,
                commentPlugin,
                documentOperationService,
                targetResolver,
                _hostWindow,
                _exceptionCatcher,
                mellatiaUserInfoService,
                enabledFeatures);
            OnPropertyChanged(nameof(CommentMenuViewModel));

            _revisionHistoryMenuViewModel = new Elsa.Forms.VerticalMenu.RevisionHistory.RevisionHistoryMenuViewModel(
                _hostWindow,
                targetResolver,
                _exceptionCatcher);
            OnPropertyChanged(nameof(RevisionHistoryMenuViewModel));

            _searchMenuViewModel = new Elsa.Forms.VerticalMenu.Search.SearchMenuViewModel(
                webViewManagerService,
                window,
                documentOperationService,
                mellatiaUserInfoService,
                rgoService,
                enabledFeatures,
                mellatiaAuth);
            OnPropertyChanged(nameof(SearchMenuViewModel));

            _listMenuViewModel = new Elsa.Forms.VerticalMenu.List.ListMenuViewModel(
                webViewManagerService,
                window,
                documentOperationService,
                _hostWindow,
                mellatiaUserInfoService,
                enabledFeatures);
            OnPropertyChanged(nameof(ListMenuViewModel));

            _macroMenuViewModel = new Elsa.Forms.VerticalMenu.Macro.MacroMenuViewModel(webViewManagerService, window);
            OnPropertyChanged(nameof(MacroMenuViewModel));

            // When this is false, OrganizationMenuViewModel stays null and
            // _currentOrganizationFeatureSet stays empty, so every visibility then depends only on
            // enabledFeatures and the configuration flags.
            if (_showUserAccountMenu)
            {
                var showDocumentCompareInOrgMenu = FeatureConfiguration.MellatiaAuthentication
                    || (_enabledFeatureSet.Contains(Feature.DocumentCompare));

                _organizationMenuViewModel = new OrganizationMenuViewModel(
                    mellatiaUserInfoService,
                    logout,
                    openSettings: OpenSettingForm);
                // Selection only forwards the Id to the user info service; the visibilities are
                // not updated here, because only the SelectedOrganization subscription calls
                // UpdateOrganizationScopedFeatures.
                _organizationMenuViewModel.OrganizationSelected += organization =>
                {
                    mellatiaUserInfoService.SetSelectedOrganizationId(organization.Id);
                };

                mellatiaUserInfoService.CurrentUser
                    .Subscribe(user =>
                    {
                        // Posted with InvokeAsync and not awaited, so the setter and its
                        // PropertyChanged run later on the host window's dispatcher thread,
                        // whatever thread emitted the user.
                        _hostWindow.Dispatcher.InvokeAsync(() =>
                        {
                            CurrentUser = user;
                        });
                    })
                    .AddTo(_disposables);

                mellatiaUserInfoService.SelectedOrganization
                    .Subscribe(org =>
                    {
                        _hostWindow.Dispatcher.InvokeAsync(() =>
                        {
                            // Each emitted organisation, including null, replaces the organisation
                            // feature set and refreshes the visibilities on the dispatcher thread.
                            UpdateOrganizationScopedFeatures(org);
                        });
                    })
                    .AddTo(_disposables);

                // Seeded synchronously so that CurrentUser already holds a value when the
                // constructor returns, rather than only after a posted callback runs.
                CurrentUser = mellatiaUserInfoService.CurrentUser.Value;
                // 初回起動時の組織は既に取得済みのためここで即時反映する
                UpdateOrganizationScopedFeatures(mellatiaUserInfoService.CurrentSelectedOrganization);
                OnPropertyChanged(nameof(OrganizationMenuViewModel));
            }

            // This branch is independent of showUserAccountMenu, so the organisation menu and the
            // license menu can both be set up.
            if (FeatureConfiguration.UseLicenseKey)
            {
                _logger?.LogDebug("License account menu VM initialized (UseLicenseKey detected)");
                // Unlike the organisation menu, this branch ignores MellatiaAuthentication, so
                // DocumentCompare alone decides whether the compare entry is shown here.
                var showDocumentCompareInOrgMenu = _enabledFeatureSet.Contains(Feature.DocumentCompare);
                // Expiration is read through the delegate each time it is requested; the ?. chain
                // yields null when GetLicenseKeyInfo or GetLicenseKeyClaimInfo returns null.
                _licenseAccountMenuViewModel = new LicenseAccountMenuViewModel(
                    () => licenseKeyAuthenticationService.GetLicenseKeyProvider().GetLicenseKeyInfo()
                        ?.GetLicenseKeyClaimInfo()?.Expiration,
                    showLicenseKeyManagement,
                    openSettings: OpenSettingForm,
                    isSettingsAvailable: true);
                // ライセンス状態の変化時に表示も追従させる。
                licenseKeyAuthenticationService.LicenseStatusSubject
                    .Subscribe(_ =>
                    {
                        // The emitted status value is ignored; every emission only triggers
                        // Refresh on the dispatcher thread.
                        _hostWindow.Dispatcher.InvokeAsync(() =>
                        {
                            this.LicenseAccountMenuViewModel?.Refresh();
                        });
                    })
                    .AddTo(_disposables);
                OnPropertyChanged(nameof(LicenseAccountMenuViewModel));
            }
        }

        public Visibility OrganizationSettingVisible { get; }

        /// <summary>
        /// Exactly the inverse of mellatiaAuth; no feature set affects it.
        /// </summary>
        public Visibility TopLogoVisibility
        {
            get
            {
                if (_mellatiaAuth)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility ProofreadingAssistMenuVisibility
        {
            get
            {
                // 以下のいずれかの機能が有効の場合は表示
                if (IsFeatureEnabled(Feature.ProofingAssist)
                    || IsFeatureEnabled(Feature.VariantDetect)
                    || IsFeatureEnabled(Feature.MissedChangeDetect)
                    || IsFeatureEnabled(Feature.DefinedTerm)
                    || IsFeatureEnabled(Feature.ReferenceArticle))
                {
                    // For example, a feature set holding only DefinedTerm, from either the
                    // constructor list or the organisation, is enough to show the menu.
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility CommentMenuVisibility
        {
            get
            {
                // コメント編集 または 創作者一括変更 のどちらかが有効な場合は表示
                if (!IsFeatureEnabled(Feature.InlineComment) && !IsFeatureEnabled(Feature.AuthorChanger))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        // ログインしているなら検索機能を表示
        public Visibility SearchMenuVisibility
        {
            get
            {
                // With mellatiaAuth the search section is always visible; otherwise it requires
                // LocalSearch.
                if (!_mellatiaAuth)
                {
                    if (!IsFeatureEnabled(Feature.LocalSearch))
                    {
                        return Visibility.Collapsed;
                    }
                }

                return Visibility.Visible;
            }
        }

        // ドキュメント比較タブの表示制御
        public Visibility CompareMenuVisibility
        {
            get
            {
                // 認証基盤がLawguePortalの場合は常に表示
                // （契約に関係なく誰でも無料で使うことが出来る）
                if (FeatureConfiguration.MellatiaAuthentication)
                {
                    return Visibility.Visible;
                }

                // 認証基盤がLicenseKeyの場合はライセンスに含まれる機能から以下の機能が有効の場合は表示
                if (!IsFeatureEnabled(Feature.DocumentCompare))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        // ドキュメント履歴タブの表示制御
        public Visibility DocumentHistoryMenuVisibility
        {
            get
            {
                // ドキュメント履歴参照機能はLawgueのユーザー管理にて
                // 直接有効にした組織のみ使えるようになっているため、
                // 常に有効にしておいて画面内での権限チェックに任せる
                if (!_mellatiaAuth)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility HlinkMenuVisibility
        {
            get
            {
                // Only the feature is checked here; whether an HlinkPlugin was supplied does not
                // affect visibility.
                if (!IsFeatureEnabled(Feature.Hlink))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility ListMenuVisibility
        {
            get
            {
                // インデント整形機能またはアウトライン表示が有効な場合は表示
                if (!IsFeatureEnabled(Feature.IndentFormatter) && !IsFeatureEnabled(Feature.Outline))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility MacroMenuVisibility
        {
            get
            {
                // Depends only on IsDevMode, so the notification raised for it in
                // UpdateOrganizationScopedFeatures never changes its value.
                return FeatureConfiguration.IsDevMode ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public OrganizationMenuViewModel? OrganizationMenuViewModel
        {
            get => _organizationMenuViewModel;
            private set
            {
                _organizationMenuViewModel = value;
                OnPropertyChanged(nameof(OrganizationMenuViewModel));
            }
        }

        /// <summary>
        /// Assigned only in the constructor, and only when UseLicenseKey is on; otherwise it stays
        /// null and the license menu stays collapsed.
        /// </summary>
        private readonly LicenseAccountMenuViewModel? _licenseAccountMenuViewModel;

        public LicenseAccountMenuViewModel? LicenseAccountMenuViewModel => _licenseAccountMenuViewModel;

        /// <summary>
        /// ライセンスキー利用時の「ライセンス」メニューの表示可否。
        /// </summary>
        public Visibility LicenseAccountMenuVisible =>
            !FeatureConfiguration.UseLicenseKey
            || _licenseAccountMenuViewModel == null
                ? Visibility.Collapsed
                : Visibility.Visible;

        public ProofreadingAssistDropdownMenuViewModel ProofreadingAssistViewModel
        {
            get => _proofreadingAssistViewModel;
            private set
            {
                _proofreadingAssistViewModel = value;
                OnPropertyChanged(nameof(ProofreadingAssistViewModel));
            }
        }

        public Elsa.Forms.VerticalMenu.Comment.CommentMenuViewModel CommentMenuViewModel
        {
            get => _commentMenuViewModel;
            private set
            {
                _commentMenuViewModel = value;
                OnPropertyChanged(nameof(CommentMenuViewModel));
            }
        }

        public Elsa.Forms.VerticalMenu.RevisionHistory.RevisionHistoryMenuViewModel RevisionHistoryMenuViewModel
        {
            get => _revisionHistoryMenuViewModel;
            private set
            {
                _revisionHistoryMenuViewModel = value;
                OnPropertyChanged(nameof(RevisionHistoryMenuViewModel));
            }
        }

        public Elsa.Forms.VerticalMenu.Search.SearchMenuViewModel SearchMenuViewModel
        {
            get => _searchMenuViewModel;
            private set
            {
                _searchMenuViewModel = value;
                OnPropertyChanged(nameof(SearchMenuViewModel));
            }
        }

        public Elsa.Forms.VerticalMenu.List.ListMenuViewModel ListMenuViewModel
        {
            get => _listMenuViewModel;
            private set
            {
                _listMenuViewModel = value;
                OnPropertyChanged(nameof(ListMenuViewModel));
            }
        }

        public Elsa.Forms.VerticalMenu.Macro.MacroMenuViewModel MacroMenuViewModel
        {
            get => _macroMenuViewModel;
            private set
            {
                _macroMenuViewModel = value;
                OnPropertyChanged(nameof(MacroMenuViewModel));
            }
        }

        /// <summary>
        /// Written by the constructor and by dispatcher callbacks; every write raises
        /// PropertyChanged, even when the value is the same.
        /// </summary>
        public MellatiaViewer? CurrentUser
        {
            get => _currentUser;
            private set
            {
                _currentUser = value;
                OnPropertyChanged(nameof(CurrentUser));
            }
        }

        public void Dispose()
        {
            // Subscriptions are disposed first so that no new callbacks are posted while the child
            // view models are torn down.
            _disposables.Dispose();
            _commentMenuViewModel.Dispose();
            _listMenuViewModel?.Dispose();
            _macroMenuViewModel?.Dispose();
            _organizationMenuViewModel?.Dispose();
            _proofreadingAssistViewModel.Dispose();
            _searchMenuViewModel?.Dispose();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void OpenCommentTaskPane()
        {
            // Each Open method uses the window and document service captured at construction, not
            // ones looked up through the target resolver.
            _webViewManagerService.OpenCommentTaskPane(_window, _commentPlugin, _documentOperationService);
        }

        public void OpenDiffTaskPane()
        {
            _webViewManagerService.OpenDiffViewerForm(_window, _documentOperationService);
        }

        public void OpenSettingForm()
        {
            _webViewManagerService.OpenSettingForm(_window, _documentOperationService);
        }

        public void OpenDocumentHistoryTaskPane()
        {
            _webViewManagerService.OpenDocumentHistoryTaskPane(_window, _documentOperationService);
        }

        public void OpenHlinkTaskPane()
        {
            // Does nothing when the view model was built without an HlinkPlugin.
            if (_hlinkPlugin == null)
            {
                return;
            }

            _webViewManagerService.OpenHlinkTaskPane(_window, _hlinkPlugin, _documentOperationService);
        }

        private bool IsFeatureEnabled(Feature feature)
        {
            // A feature counts when either set has it. For example, enabledFeatures {Outline} with
            // an organisation giving {Hlink} makes both ListMenuVisibility and HlinkMenuVisibility
            // return Visible.
            return _enabledFeatureSet.Contains(feature) || _currentOrganizationFeatureSet.Contains(feature);
        }

        private void UpdateOrganizationScopedFeatures(MellatiaOrganization? organization)
        {
            // The set is replaced rather than merged, so features of a previously selected
            // organisation stop counting; a null organisation is handed to the evaluator as is.
            _currentOrganizationFeatureSet = MellatiaOrganizationFeatureEvaluator.GetEnabledFeatureSet(organization);
            // The proofreading child receives the organisation itself and applies its own scoping,
            // so it stays in step with this view model's set.
            _proofreadingAssistViewModel.SetOrganizationScopedFeatures(organization);
            // Raising these names makes bindings re-read the computed getters.
            // OrganizationSettingVisible, TopLogoVisibility and LicenseAccountMenuVisible are left
            // out because none of them reads the organisation set.
            OnPropertyChanged(nameof(ProofreadingAssistMenuVisibility));
            OnPropertyChanged(nameof(SearchMenuVisibility));
            OnPropertyChanged(nameof(MacroMenuVisibility));
            OnPropertyChanged(nameof(CompareMenuVisibility));
            OnPropertyChanged(nameof(DocumentHistoryMenuVisibility));
            OnPropertyChanged(nameof(CommentMenuVisibility));
            OnPropertyChanged(nameof(HlinkMenuVisibility));
            OnPropertyChanged(nameof(ListMenuVisibility));
        }

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // Every call in this class passes nameof explicitly, so CallerMemberName only matters
            // when it is called without an argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

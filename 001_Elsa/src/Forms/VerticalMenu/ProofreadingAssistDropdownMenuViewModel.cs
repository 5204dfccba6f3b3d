using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Elsa.Models;
using Elsa.Mvvm;
using Elsa.Plugins.LawNamePlugin;
using Elsa.Plugins.LintPlugin;
using Elsa.Plugins.NotationUnifyPlugin;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Plugins.YoujiyougoPlugin;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.WebViewManager;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Forms.VerticalMenu
{
    /// <summary>
    /// View model of the proofreading-assist popup (ProofreadingAssistWindow). Each command opens
    /// one route of the check pane (Forms/CheckForm/RouteType) on the menu's Word window through the
    /// web view manager; each flag says whether an entry is shown. A feature counts as enabled when
    /// it is in the licensed set given at construction or in the selected organisation's set, which
    /// SetOrganizationScopedFeatures replaces.
    /// </summary>
    public sealed class ProofreadingAssistDropdownMenuViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IWebViewManagerService _webViewManagerService;
        private readonly Window _window;
        private readonly LintPlugin _lintPlugin;
        private readonly IDocumentOperationService _documentOperationService;
        private readonly NumberingPlugin _numberingPlugin;
        private readonly YoujiyougoPlugin? _youjiyougoPlugin;
        private readonly NotationUnifyPlugin? _notationUnifyPlugin;
        private readonly LawNamePlugin? _lawNamePlugin;
        private readonly HashSet<Feature> _enabledFeatureSet;
        private HashSet<Feature> _currentOrganizationFeatureSet = new();

        public ProofreadingAssistDropdownMenuViewModel(
            IWebViewManagerService webViewManagerService,
            Window window,
            LintPlugin lintPlugin,
            IDocumentOperationService documentOperationService,
            NumberingPlugin numberingPlugin,
            Feature[] enabledFeatures,
            YoujiyougoPlugin? youjiyougoPlugin = null,
            NotationUnifyPlugin? notationUnifyPlugin = null,
            LawNamePlugin? lawNamePlugin = null)
        {
            _webViewManagerService = webViewManagerService;
            _window = window;
            _lintPlugin = lintPlugin;
            _documentOperationService = documentOperationService;
            _numberingPlugin = numberingPlugin;
            _youjiyougoPlugin = youjiyougoPlugin;
            _notationUnifyPlugin = notationUnifyPlugin;
            _lawNamePlugin = lawNamePlugin;
            _enabledFeatureSet = new HashSet<Feature>(enabledFeatures);

            CheckDropdownMenuViewModel = new CheckDropdownMenuViewModel(
                IsFeatureEnabled,
                youjiyougoPlugin != null,
                notationUnifyPlugin != null,
                lawNamePlugin != null);

            // The dashboard is the combined pane, given every optional plugin this menu has.
            DashboardHandler = new RelayCommand(_ => _webViewManagerService.OpenCheckTaskPane(
                _window, _lintPlugin, _documentOperationService, _numberingPlugin,
                _youjiyougoPlugin, _notationUnifyPlugin, _lawNamePlugin));
            NotationVariationHandler = new RelayCommand(_ => _webViewManagerService.OpenOrthographicVariationTaskPane(
                _window, _lintPlugin, _documentOperationService, _numberingPlugin));
            CorrectionMissHandler = new RelayCommand(_ => _webViewManagerService.OpenMissedCorrectionTaskPane(
                _window, _lintPlugin, _documentOperationService, _numberingPlugin));
            // A check whose plugin this menu was not given does nothing.
            TerminologyErrorHandler = new RelayCommand(_ =>
            {
                if (_youjiyougoPlugin != null)
                    _webViewManagerService.OpenYoujiyougoCheckTaskPane(
                        _window, _lintPlugin, _documentOperationService, _numberingPlugin, _youjiyougoPlugin);
            });
            TypoHandler = new RelayCommand(_ =>
            {
                if (_notationUnifyPlugin != null)
                    _webViewManagerService.OpenNotationUnifyCheckTaskPane(
                        _window, _lintPlugin, _documentOperationService, _numberingPlugin, _notationUnifyPlugin);
            });
            LegalNameErrorHandler = new RelayCommand(_ =>
            {
                if (_lawNamePlugin != null)
                    _webViewManagerService.OpenLawNameCheckTaskPane(
                        _window, _lintPlugin, _documentOperationService, _numberingPlugin, _lawNamePlugin);
            });
            DefinedTermsHandler = new RelayCommand(_ => _webViewManagerService.OpenDefinitionTaskPane(
                _window, _lintPlugin, _documentOperationService, _numberingPlugin));
            UnusedDefinitionHandler = new RelayCommand(_ => _webViewManagerService.OpenUnusedDefinitionTaskPane(
                _window, _lintPlugin, _documentOperationService, _numberingPlugin));
            ReferenceSectionsHandler = new RelayCommand(_ => _webViewManagerService.OpenUnlinkedNumberingAnchorsTaskPane(
                _window, _lintPlugin, _documentOperationService, _numberingPlugin));
        }

        public CheckDropdownMenuViewModel CheckDropdownMenuViewModel { get; }

        public ICommand DashboardHandler { get; }
        public ICommand NotationVariationHandler { get; }
        public ICommand CorrectionMissHandler { get; }
        public ICommand TerminologyErrorHandler { get; }
        public ICommand TypoHandler { get; }
        public ICommand LegalNameErrorHandler { get; }
        public ICommand DefinedTermsHandler { get; }
        public ICommand UnusedDefinitionHandler { get; }
        public ICommand ReferenceSectionsHandler { get; }

        public bool IsCheckMenuVisible => CheckDropdownMenuViewModel.HasVisibleItems;

        /// <summary>
        /// 定義語: defined-term detection.
        /// </summary>
        public bool IsDefinedTermsVisible => IsFeatureEnabled(Feature.DefinedTerm);

        /// <summary>
        /// 未使用定義: part of proofing assist.
        /// </summary>
        public bool IsUnusedDefinitionVisible => IsFeatureEnabled(Feature.ProofingAssist);

        public bool IsDefinitionMenuVisible => IsDefinedTermsVisible || IsUnusedDefinitionVisible;

        /// <summary>
        /// 参照項目: reference-article candidates.
        /// </summary>
        public bool IsReferenceSectionsVisible => IsFeatureEnabled(Feature.ReferenceArticle);

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Replaces the organisation's feature set, so features of a previously selected
        /// organisation no longer count, and announces every flag here and in the check drop-down
        /// as changed.
        /// </summary>
        public void SetOrganizationScopedFeatures(MellatiaOrganization? organization)
        {
            _currentOrganizationFeatureSet = MellatiaOrganizationFeatureEvaluator.GetEnabledFeatureSet(organization);
            CheckDropdownMenuViewModel.Refresh();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Holds no subscription; the plugins and services belong to the document, not to the menu.
        /// </summary>
        public void Dispose()
        {
        }

        private bool IsFeatureEnabled(Feature feature)
        {
            return _enabledFeatureSet.Contains(feature) || _currentOrganizationFeatureSet.Contains(feature);
        }
    }
}

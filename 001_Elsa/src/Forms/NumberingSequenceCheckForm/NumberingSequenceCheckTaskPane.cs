/*
 * Shows the numbering check form as an overlay window inside a Word task pane. The constructor
 * stores the services, records the host window handle and then builds the overlay, which receives
 * CreateOverlayForm as its form factory together with that handle. CreateOverlayForm passes every
 * stored dependency, plus the user id, exception catcher and message dispatcher held by the base
 * class, to a new NumberingSequenceCheckForm. When the overlay is activated in a fixed pane, the
 * window layer coordinator is told which top-level window it belongs to. Disposal releases the
 * overlay host.
 */
using System;
using Elsa.Lib;
using Elsa.Renderer;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.NumberingSequenceCheckService;
using Elsa.Services.OOXmlParsedDocumentProvider;
using Elsa.Services.SelectionHistoryService;
using Elsa.Services.VirtualDocumentService;
using Elsa.Services.WindowLayer;
using Elsa.UserId;
using Elsa.Windows;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;

namespace Elsa.Forms.NumberingSequenceCheckForm
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Некорректная нумерация — TaskPane-формат.
    /// </summary>
    public sealed class NumberingSequenceCheckTaskPane : BaseTaskPane.BaseTaskPane
    {
        private readonly IDocumentOperationService _documentOperationService;
        private readonly VirtualDocumentService _documentDataService;
        private readonly FormSettings _settings;
        private readonly INumberingSequenceCheckService _service;
        private readonly IOOXmlParsedDocumentProvider _ooxmlParsedDocumentProvider;
        private readonly ISelectionHistoryService _selectionHistoryService;
        /// <summary>
        /// These three hooks are optional and may be null. Each is stored as given and handed
        /// unchanged to every form that CreateOverlayForm creates.
        /// </summary>
        private readonly Func<IDocumentOperationService, IOOXmlParsedDocumentProvider>? _parsedDocumentProviderFactory;
        private readonly Func<MellatiaRenderer>? _rendererResolver;
        private readonly Func<Word.Window>? _hostWindowResolver;

        public NumberingSequenceCheckTaskPane(
            UserId.UserId userId,
            IDocumentOperationService documentOperationService,
            VirtualDocumentService documentDataService,
            IOOXmlParsedDocumentProvider ooxmlParsedDocumentProvider,
            INumberingSequenceCheckService numberingSequenceCheckService,
            ISelectionHistoryService selectionHistoryService,
            FormSettings settings,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            int hostWindowHwnd,
            Func<MellatiaRenderer>? rendererResolver = null,
            Func<Word.Window>? hostWindowResolver = null,
            Func<IDocumentOperationService, IOOXmlParsedDocumentProvider>? parsedDocumentProviderFactory = null)
            : base(userId, exceptionCatcher, messageDispatcher)
        {
            _documentOperationService = documentOperationService;
            _documentDataService = documentDataService;
            _ooxmlParsedDocumentProvider = ooxmlParsedDocumentProvider;
            _service = numberingSequenceCheckService;
            _selectionHistoryService = selectionHistoryService;
            _settings = settings;
            _rendererResolver = rendererResolver;
            _hostWindowResolver = hostWindowResolver;
            _parsedDocumentProviderFactory = parsedDocumentProviderFactory;

            Name = "NumberingSequenceCheckTaskPane";

            // The handle must be set before InitializeTaskPaneComponent runs, because that call
            // reads HostWindowHandle to initialize the overlay.
            SetHostWindowHandle(hostWindowHwnd);
            InitializeTaskPaneComponent();
        }

        protected override void InitializeTaskPaneComponent()
        {
            // CreateOverlayForm is passed as a method group and is not called here, so the form is
            // created only when InitializeOverlay invokes it.
            InitializeOverlay(CreateOverlayForm, HostWindowHandle);
        }

        protected override void DisposeTaskPaneResources()
        {
            // Only the overlay host is released here; the injected services are left for their
            // owners to dispose.
            DisposeOverlayHost();
        }

        protected override void OnOverlayActivatedInFixedPane()
        {
            // Any exception from the ancestor lookup or the coordinator call is swallowed, so it
            // cannot break overlay activation.
            try
            {
                var host = HostWindowHandle;
                // GA_ROOT asks for the root window in the host's parent chain. If the lookup
                // returns zero, the host handle itself becomes the target.
                var shadowTarget = Win32.GetAncestor(host, 2 /* GA_ROOT */);
                if (shadowTarget == IntPtr.Zero)
                    shadowTarget = host;
                WindowLayerCoordinator.NotifyTaskPaneOverlayChanged(shadowTarget);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each call returns a new form wired to the same shared service instances held by this
        /// pane.
        /// </summary>
        private TaskPaneWebViewForm CreateOverlayForm()
        {
            return new NumberingSequenceCheckForm(
                UserId,
                _documentOperationService,
                _documentDataService,
                _ooxmlParsedDocumentProvider,
                _service,
                _selectionHistoryService,
                _settings,
                ExceptionCatcher,
                MessageDispatcher,
                _rendererResolver,
                _hostWindowResolver,
                _parsedDocumentProviderFactory);
        }
    }
}

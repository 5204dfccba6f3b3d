/*
 * Wraps the style proofreading form in a task pane that is shown as an overlay over a host window.
 * It follows the same pattern as the passive voice pane, but it also passes the form a parsed
 * OOXML document provider, the style proofreading service and a selection history service. The
 * constructor stores the services, sets the pane title, records the host window handle and builds
 * the overlay, in that order. Overlay activation in a fixed pane notifies the window layer
 * coordinator about the owning top-level window.
 */
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.OOXmlParsedDocumentProvider;
using Elsa.Services.SelectionHistoryService;
using Elsa.Services.StyleProofreading;
using Elsa.Services.VirtualDocumentService;

using Elsa.UserId;
using Elsa.Windows;
using Elsa.Services.WindowLayer;

namespace Elsa.Forms.StyleProofreadingForm;

public sealed class StyleProofreadingTaskPane : BaseTaskPane.BaseTaskPane
{
  private readonly VirtualDocumentService _virtualDocumentService;
  private readonly IDocumentOperationService _documentOperationService;
  private readonly FormSettings _settings;
  private readonly IOOXmlParsedDocumentProvider _ooxmlParsedDocumentProvider;
  private readonly ISelectionHistoryService _selectionHistoryService;
  private readonly IStyleProofreadingService _styleProofreadingService;

  public StyleProofreadingTaskPane(
    UserId.UserId userId,
    IDocumentOperationService documentOperationService,
    VirtualDocumentService documentDataService,
    IOOXmlParsedDocumentProvider ooxmlParsedDocumentProvider,
    IStyleProofreadingService styleProofreadingService,
    ISelectionHistoryService selectionHistoryService,
    FormSettings settings,
    ExceptionCatcher exceptionCatcher,
    IMessageDispatcher messageDispatcher,
    int hostWindowHwnd
  )
    : base(userId, exceptionCatcher, messageDispatcher)
  {
    _documentOperationService = documentOperationService;
    _virtualDocumentService = documentDataService;
    _ooxmlParsedDocumentProvider = ooxmlParsedDocumentProvider;
    _styleProofreadingService = styleProofreadingService;
    _selectionHistoryService = selectionHistoryService;
    _settings = settings;
    Name = "Стилевая вычитка";

    // The handle must be set first, because the overlay factory call below passes
    // HostWindowHandle.
    SetHostWindowHandle(hostWindowHwnd);
    InitializeTaskPaneComponent();
  }

  protected override void InitializeTaskPaneComponent()
  {
    // The base class decides when the factory runs; the form receives the user id, exception
    // catcher and dispatcher held by the base class.
    InitializeOverlay(() => new StyleProofreadingForm(
      UserId,
      _documentOperationService,
      _virtualDocumentService,
      _ooxmlParsedDocumentProvider,
      _styleProofreadingService,
      _selectionHistoryService,
      _settings,
      ExceptionCatcher,
      MessageDispatcher
    ), HostWindowHandle);
  }

  protected override void DisposeTaskPaneResources()
  {
    // All pane-specific cleanup is delegated to the overlay host.
    DisposeOverlayHost();
  }

  protected override void OnOverlayActivatedInFixedPane()
  {
    try
    {
      var appWindow = HostWindowHandle;
      // GA_ROOT gives the top-level ancestor; if it returns zero, the host handle itself is
      // reported.
      var topLevelWindow = Win32.GetAncestor(appWindow, Win32.GA_ROOT);
      if (topLevelWindow == IntPtr.Zero)
      {
        topLevelWindow = appWindow;
      }

      // Any exception from the lookup or the notification is discarded, so activation goes on
      // without the notification.
      WindowLayerCoordinator.NotifyTaskPaneOverlayChanged(topLevelWindow);
    }
    catch
    {
    }
  }
}

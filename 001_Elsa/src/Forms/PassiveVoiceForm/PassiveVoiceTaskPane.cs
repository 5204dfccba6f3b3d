/*
 * Wraps the passive voice form in a task pane that is shown as an overlay over a host window. The
 * constructor stores the services, sets the pane title, records the host window handle and then
 * builds the overlay. The base class receives a factory that creates the form. When the overlay is
 * activated in a fixed pane, the window layer coordinator is told about the top-level window that
 * owns the host.
 */
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.LintService;
using Elsa.Services.VirtualDocumentService;
using Elsa.UserId;
using Elsa.Windows;
using Elsa.Services.WindowLayer;

namespace Elsa.Forms.PassiveVoiceForm;

public class PassiveVoiceTaskPane : BaseTaskPane.BaseTaskPane
{
  private readonly VirtualDocumentService _virtualDocumentService;
  private readonly IDocumentOperationService _documentOperationService;
  private readonly FormSettings _settings;
  private readonly INorsadexLintService _linter;

  public PassiveVoiceTaskPane(
    UserId.UserId userId,
    INorsadexLintService linter,
    VirtualDocumentService documentDataService,
    IDocumentOperationService documentOperationService,
    FormSettings settings,
    ExceptionCatcher exceptionCatcher,
    IMessageDispatcher messageDispatcher,
    int hostWindowHwnd
  )
    : base(userId, exceptionCatcher, messageDispatcher)
  {
    _linter = linter;
    _virtualDocumentService = documentDataService;
    _documentOperationService = documentOperationService;
    _settings = settings;
    Name = "Пассивный залог";

    // This must come before InitializeTaskPaneComponent, because the overlay setup reads
    // HostWindowHandle.
    SetHostWindowHandle(hostWindowHwnd);
    InitializeTaskPaneComponent();
  }

  protected override void InitializeTaskPaneComponent()
  {
    // The form receives the user id, exception catcher and message dispatcher that the base class
    // holds.
    InitializeOverlay(() => new PassiveVoiceForm(
      UserId,
      _linter,
      _virtualDocumentService,
      _documentOperationService,
      _settings,
      ExceptionCatcher,
      MessageDispatcher
    ), HostWindowHandle);
  }

  protected override void DisposeTaskPaneResources()
  {
    DisposeOverlayHost();
  }

  protected override void OnOverlayActivatedInFixedPane()
  {
    try
    {
      var appWindow = HostWindowHandle;
      // GA_ROOT gives the top-level ancestor; a zero result falls back to the host handle itself.
      var topLevelWindow = Win32.GetAncestor(appWindow, Win32.GA_ROOT);
      if (topLevelWindow == IntPtr.Zero)
      {
        topLevelWindow = appWindow;
      }

      WindowLayerCoordinator.NotifyTaskPaneOverlayChanged(topLevelWindow);
    }
    catch
    {
    }
  }
}

/*
 * Creates the Box task pane, which shows a BoxForm as a web-view overlay on a host window
 * identified by a handle. The constructor stores the integration service and the host handle
 * before it initializes the component, because initialization passes HostWindowHandle and the
 * CreateOverlay factory to InitializeOverlay. Disposal releases the overlay host.
 */
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Core.Resources;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.BoxIntegrationService;
using Elsa.UserId;
using Task = System.Threading.Tasks.Task;

namespace Elsa.Forms.BoxForm;

public sealed class BoxTaskPane : BaseTaskPane.BaseTaskPane
{
	private readonly IBoxIntegrationService _boxIntegrationService;

	/// <summary>
	/// Only the second settings value is given; all the others are null.
	/// </summary>
	private readonly TaskPaneSettings _taskPaneSettings = new(null, 400, null, null, null);

	public BoxTaskPane(
		UserId.UserId userId,
		ExceptionCatcher exceptionCatcher,
		IMessageDispatcher messageDispatcher,
		IBoxIntegrationService boxIntegrationService,
		int hostWindowHwnd)
		: base(userId, exceptionCatcher, messageDispatcher)
	{
		Name = Resources.box_task_pane_title;
		_boxIntegrationService = boxIntegrationService;
		// This must come before InitializeTaskPaneComponent, which reads HostWindowHandle.
		SetHostWindowHandle(hostWindowHwnd);
		InitializeTaskPaneComponent();
	}

	public override TaskPaneSettings TaskPaneSettings => _taskPaneSettings;

	protected override void InitializeTaskPaneComponent()
	{
		InitializeOverlay(CreateOverlay, HostWindowHandle);
	}

	/// <summary>
	/// Each call builds a new BoxForm that shares this pane's integration service.
	/// </summary>
	private TaskPaneWebViewForm CreateOverlay()
	{
		return new BoxForm(ExceptionCatcher, _boxIntegrationService);
	}

	protected override void DisposeTaskPaneResources()
	{
		DisposeOverlayHost();
	}
}

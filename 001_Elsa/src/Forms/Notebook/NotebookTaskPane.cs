/*
 * Shows a NotebookForm web view as an overlay on a given host window. The constructor keeps the
 * server service, creates the settings, names the pane and records the host handle, then builds
 * the overlay. The overlay's factory passes that service and the pane's ExceptionCatcher to each
 * new form.
 */
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.ElsaServer;
using Elsa.UserId;

namespace Elsa.Forms.Notebook
{
    public sealed class NotebookTaskPane : BaseTaskPane.BaseTaskPane
    {
        private readonly IElsaServerService _elsaServerService;
        private readonly TaskPaneSettings _taskPaneSettings;
        
        public NotebookTaskPane(
            UserId.UserId userId,
            IElsaServerService server,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            int hostWindowHwnd) : base(userId, exceptionCatcher, messageDispatcher)
        {
            // Assigned before InitializeTaskPaneComponent, so it is set whenever the overlay
            // factory runs.
            _elsaServerService = server;
            
            // The second argument is 500 here, against 400 and 420 in the other panes.
            _taskPaneSettings = new TaskPaneSettings(null, 500);

            Name = nameof(NotebookTaskPane);
            // Must precede InitializeTaskPaneComponent, which reads HostWindowHandle.
            SetHostWindowHandle(hostWindowHwnd);
            InitializeTaskPaneComponent();
        }

        public override TaskPaneSettings TaskPaneSettings => _taskPaneSettings;

        protected override void InitializeTaskPaneComponent()
        {
            InitializeOverlay(CreateWebViewForm, HostWindowHandle);
        }

        protected override void DisposeTaskPaneResources()
        {
            DisposeOverlayHost();
        }

        private TaskPaneWebViewForm CreateWebViewForm()
        {
            // Each call builds a fresh form, which starts its own initialization and nonce request
            // in its constructor.
            return new NotebookForm(_elsaServerService, ExceptionCatcher);
        }
    }
}

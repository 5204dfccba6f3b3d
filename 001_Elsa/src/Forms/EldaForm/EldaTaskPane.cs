/*
 * Shows an EldaForm web view as an overlay on a given host window. The constructor sets up the
 * settings, the name and the host handle, then builds the overlay, whose factory makes a new form
 * with the pane's ExceptionCatcher.
 */
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.UserId;

namespace Elsa.Forms.EldaForm
{
    public sealed class EldaTaskPane : BaseTaskPane.BaseTaskPane
    {
        private readonly TaskPaneSettings _taskPaneSettings;

        public EldaTaskPane(UserId.UserId userId, ExceptionCatcher exceptionCatcher, IMessageDispatcher messageDispatcher, int hostWindowHwnd) : base(userId, exceptionCatcher, messageDispatcher)
        {
            // The second argument is 400 here, against 420 and 500 in the other panes.
            _taskPaneSettings = new TaskPaneSettings(null, 400);

            Name = nameof(EldaTaskPane);
            // Set before InitializeTaskPaneComponent, which hands HostWindowHandle to
            // InitializeOverlay.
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
            // Releases the overlay host made in InitializeTaskPaneComponent.
            DisposeOverlayHost();
        }

        private TaskPaneWebViewForm CreateWebViewForm()
        {
            return new EldaForm(ExceptionCatcher);
        }
    }
}

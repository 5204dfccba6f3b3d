/*
 * Shows a D1LawForm web view as an overlay on a given host window. The constructor creates the
 * settings, names the pane and records the host handle, then builds the overlay. The overlay's
 * factory makes a new form that uses the pane's ExceptionCatcher.
 */
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.UserId;

namespace Elsa.Forms.D1LawForm
{
    public sealed class D1LawTaskPane : BaseTaskPane.BaseTaskPane
    {
        private readonly TaskPaneSettings _taskPaneSettings;

        public D1LawTaskPane(
            UserId.UserId userId,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            int hostWindowHwnd) : base(userId, exceptionCatcher, messageDispatcher)
        {
            // The second argument differs from pane to pane: 420 here, 400 for EldaTaskPane and
            // 500 for NotebookTaskPane.
            _taskPaneSettings = new TaskPaneSettings(null, 420);

            Name = nameof(D1LawTaskPane);
            // Must come before InitializeTaskPaneComponent, which passes HostWindowHandle to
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
            // Releases the overlay host set up in InitializeTaskPaneComponent.
            DisposeOverlayHost();
        }

        private TaskPaneWebViewForm CreateWebViewForm()
        {
            return new D1LawForm(ExceptionCatcher);
        }
    }
}

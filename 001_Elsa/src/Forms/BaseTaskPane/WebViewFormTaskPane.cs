using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using System;

namespace Elsa.Forms.BaseTaskPane
{
    /// <summary>
    /// Task pane for a web-view form that has no pane class of its own (the check, outline, comment
    /// and Hlink list forms, document search, similarity search): it keeps the form its factory
    /// makes in an overlay over the Word window whose handle it is given.
    /// </summary>
    public sealed class WebViewFormTaskPane : BaseTaskPane
    {
        private readonly Func<TaskPaneWebViewForm> _createForm;
        private readonly TaskPaneSettings _taskPaneSettings;

        public WebViewFormTaskPane(
            UserId.UserId userId,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            int hostWindowHwnd,
            string name,
            TaskPaneSettings taskPaneSettings,
            Func<TaskPaneWebViewForm> createForm) : base(userId, exceptionCatcher, messageDispatcher)
        {
            _createForm = createForm;
            _taskPaneSettings = taskPaneSettings;
            Name = name;
            // Set before InitializeTaskPaneComponent, which passes HostWindowHandle to the overlay.
            SetHostWindowHandle(hostWindowHwnd);
            InitializeTaskPaneComponent();
        }

        public override TaskPaneSettings TaskPaneSettings => _taskPaneSettings;

        /// <summary>
        /// The form the overlay shows now; the pane makes a new one when the page closed the last.
        /// </summary>
        public TaskPaneWebViewForm? Form { get; private set; }

        protected override void InitializeTaskPaneComponent()
        {
            InitializeOverlay(CreateForm, HostWindowHandle);
        }

        protected override void DisposeTaskPaneResources()
        {
            DisposeOverlayHost();
            Form = null;
        }

        private TaskPaneWebViewForm CreateForm()
        {
            Form = _createForm();
            return Form;
        }
    }
}

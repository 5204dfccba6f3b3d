using System.Windows.Forms;
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.UserId;
using Microsoft.Office.Core;

namespace Elsa.Forms.DiffForm
{
    /// <summary>
    /// Hosts a DiffViewerForm inside an Office custom task pane that starts floating at 1280 by
    /// 720.
    /// </summary>
    public class DiffViewerTaskPane : BaseTaskPane.BaseTaskPane
    {
        // services / dependencies
        private readonly Services.DocumentOperationService.IDocumentOperationService _documentOperationService;

        private readonly FormSettings _settings;

        private DiffViewerForm? _taskPaneForm;

        private readonly TaskPaneSettings _taskPaneSettings;


        /// <summary>
        /// Constructor - accepts services as dependencies
        /// </summary>
        public DiffViewerTaskPane(
            UserId.UserId userId,
            Services.DocumentOperationService.IDocumentOperationService documentOperationService,
            FormSettings settings,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher) : base(userId, exceptionCatcher, messageDispatcher)
        {
            // This must be assigned before InitializeTaskPaneComponent runs, because that method
            // writes to TaskPaneSettings, which returns this field.
            _taskPaneSettings = new TaskPaneSettings(MsoCTPDockPosition.msoCTPDockPositionFloating, 1280, 720);
            _documentOperationService = documentOperationService;
            _settings = settings;
            Name = DiffViewerResources.TaskPaneTitle;
            InitializeTaskPaneComponent();
        }

        /// <summary>
        /// Task pane settings to be used when creating the task pane
        /// </summary>
        public override TaskPaneSettings TaskPaneSettings => _taskPaneSettings;


        /// <summary>
        /// Overrides BaseTaskPane's abstract InitializeTaskPaneComponent method.
        /// Called from the constructor to initialize the task pane components.
        /// </summary>
        protected override void InitializeTaskPaneComponent()
        {
            // Stops the user from moving the pane out of its floating position.
            TaskPaneSettings.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;

            _taskPaneForm = new DiffViewerForm(UserId, _documentOperationService, _settings, ExceptionCatcher, MessageDispatcher);
            // A Form can only be added as a child control when it is not top-level. It is shown
            // after being added, and its web view is started last.
            _taskPaneForm.TopLevel = false;
            _taskPaneForm.FormBorderStyle = FormBorderStyle.None;
            _taskPaneForm.Dock = DockStyle.Fill;
            Controls.Add(_taskPaneForm);
            _taskPaneForm.Show();
            _taskPaneForm.EnsureWebViewInitialized();
        }

        /// <summary>
        /// Programmatically triggers the DIFF
        /// </summary>
        public void ShowDiff()
        {
            _taskPaneForm?.ShowDiff();
        }

        /// <summary>
        /// Disposes the hosted form
        /// </summary>
        protected override void DisposeTaskPaneResources() => _taskPaneForm?.Dispose();
    }
}

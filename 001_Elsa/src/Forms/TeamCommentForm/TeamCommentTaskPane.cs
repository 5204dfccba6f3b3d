/*
 * Provides the task pane that hosts the team comment list for one Word document. The constructor
 * stores the document and host window handle, fixes the pane width at 380, and registers the
 * handle before starting the overlay. The overlay gets CreateForm as its factory, and CreateForm
 * builds the list form from the stored values.
 */
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.UserId;
using Microsoft.Office.Interop.Word;

namespace Elsa.Forms.TeamCommentForm
{
    /// <summary>
    ///     Team コメント一覧のタスクペイン。
    /// </summary>
    public sealed class TeamCommentTaskPane : BaseTaskPane.BaseTaskPane
    {
        private readonly Document teamCommentTaskPaneDocument;
        private readonly int teamCommentTaskPaneHostWindowHwnd;
        private readonly TaskPaneSettings teamCommentTaskPaneTaskPaneSettings;

        public TeamCommentTaskPane(
            UserId.UserId userId,
            Document document,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            int hostWindowHwnd)
            : base(userId, exceptionCatcher, messageDispatcher)
        {
            this.teamCommentTaskPaneTaskPaneSettings = new TaskPaneSettings(
                width: 380);

            // These fields are assigned before InitializeTaskPaneComponent because CreateForm, the
            // factory given to the overlay, reads them.
            this.teamCommentTaskPaneDocument = document;
            this.teamCommentTaskPaneHostWindowHwnd = hostWindowHwnd;
            Name = TeamCommentsPresentation.BrandList;
            // Called before InitializeTaskPaneComponent, which passes HostWindowHandle on to the
            // overlay.
            SetHostWindowHandle(hostWindowHwnd);
            InitializeTaskPaneComponent();
        }

        /// <summary>
        /// Returns the settings built once in the constructor, so every read reports the same 380
        /// width.
        /// </summary>
        public override TaskPaneSettings TaskPaneSettings => this.teamCommentTaskPaneTaskPaneSettings;

        protected override void InitializeTaskPaneComponent()
        {
            InitializeOverlay(CreateForm, HostWindowHandle);
        }

        protected override void DisposeTaskPaneResources()
        {
            DisposeOverlayHost();
        }

        /// <summary>
        /// Hands the list form the same document and window handle this pane was built with, plus
        /// the inherited ExceptionCatcher.
        /// </summary>
        private TaskPaneWebViewForm CreateForm()
        {
            return new TeamCommentListForm(this.teamCommentTaskPaneDocument, this.teamCommentTaskPaneHostWindowHwnd, ExceptionCatcher);
        }
    }
}

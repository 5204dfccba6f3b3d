using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Plugins.CommentPlugin;
using Elsa.Services.DocumentOperationService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elsa.Forms.CommentForm
{
    /// <summary>
    /// The inline comment list: the page is sent the document's inline comments (each with its
    /// paragraph index and its start and end in that paragraph) when it has loaded and whenever the
    /// comment plugin finds them again; a comment is selected in the document through the shared
    /// "select_range" message.
    /// </summary>
    public sealed class CommentListForm : PageTaskPaneForm
    {
        public const string InlineCommentsMessageType = "inline_comments";

        private const string PageEntry = "comment/index.html";

        private readonly IDisposable _subscription;
        private List<InlineComment> _comments = new();

        public CommentListForm(
            CommentPlugin commentPlugin,
            UserId.UserId userId,
            FormSettings settings,
            IDocumentOperationService documentOperationService,
            IMessageDispatcher messageDispatcher,
            ExceptionCatcher exceptionCatcher)
            : base(userId, settings, documentOperationService, messageDispatcher, exceptionCatcher, PageEntry)
        {
            _subscription = commentPlugin.Subscribe(OnCommentsUpdated);
        }

        protected override void OnPageLoaded()
        {
            SendComments();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _subscription.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The plugin publishes from the thread it ran on; the list goes to the page from the UI
        /// thread.
        /// </summary>
        private void OnCommentsUpdated(List<InlineComment> comments)
        {
            _comments = comments;
            RunOnWinFormsSc(SendComments);
        }

        private void SendComments()
        {
            if (IsDisposed)
            {
                return;
            }

            var comments = _comments.Select(comment => new
            {
                paragraphIndex = comment.ParagraphIndex,
                comment = comment.Comment,
                start = comment.Start,
                end = comment.End
            });
            Send(InlineCommentsMessageType, new { comments });
        }
    }
}

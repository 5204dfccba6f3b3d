/*
 * Team comment list pane for one Word document and its window. Page messages come in through
 * HandleMessage, which reads an optional id from the payload and passes it on to list, select or
 * delete handlers. Each handler builds a team-comment service for the document, so nothing is
 * cached between messages. Forms are linked through the static TeamCommentChangeNotifier. This
 * form subscribes in its constructor and unsubscribes in Dispose, and it reacts only to notices
 * carrying its own window handle, including the one its own delete sends.
 */
using System;
using System.Linq;
using System.Threading;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.TeamComments;
using Newtonsoft.Json.Linq;

namespace Elsa.Forms.TeamCommentForm
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// The team comment list of one document: sends the page its comments (in clear where this
    /// user holds the key) when it asks and whenever the comments of the window change, selects the
    /// passage a comment is anchored to, and deletes a comment, telling the window's other views.
    /// </summary>
    public sealed class TeamCommentListForm : PageTaskPaneForm
    {
        /// <summary>
        /// The page, relative to the add-in's folder.
        /// </summary>
        private const string PageEntry = "team-comments/index.html";

        // Message types: from the page, then to the page.
        private const string RequestTeamCommentsMessageType = "requestTeamComments";
        private const string SelectTeamCommentMessageType = "selectTeamComment";
        private const string DeleteTeamCommentMessageType = "deleteTeamComment";
        private const string TeamCommentsMessageType = "teamComments";

        private readonly Word.Document _document;
        private readonly int _hostWindowHwnd;
        /// <summary>
        /// Kept in a field so Dispose removes the same delegate the constructor added; the static
        /// event would otherwise keep holding this form and calling it.
        /// </summary>
        private readonly Action<int> _changedHandler;

        public TeamCommentListForm(Word.Document document, int hostWindowHwnd, ExceptionCatcher exceptionCatcher)
            : base(exceptionCatcher, PageEntry)
        {
            Text = TeamCommentsPresentation.BrandList;
            _document = document;
            _hostWindowHwnd = hostWindowHwnd;
            _changedHandler = OnCommentsChanged;
            TeamCommentChangeNotifier.Changed += _changedHandler;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TeamCommentChangeNotifier.Changed -= _changedHandler;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The page asks for the list once it is ready.
        /// </summary>
        protected override void HandleMessage(string type, string jsonString)
        {
            // Parsed before the switch for every type; a missing payload or id leaves id null, and
            // the when guards then ignore select and delete, so only the request works without an
            // id. Unknown types do nothing.
            var payload = JObject.Parse(jsonString).GetValue("payload", StringComparison.OrdinalIgnoreCase) as JObject;
            var id = (string?)payload?.GetValue("id", StringComparison.OrdinalIgnoreCase);

            switch (type)
            {
                case RequestTeamCommentsMessageType:
                    SendList();
                    break;
                case SelectTeamCommentMessageType when id != null:
                    SelectComment(id);
                    break;
                case DeleteTeamCommentMessageType when id != null:
                    DeleteComment(id);
                    break;
            }
        }

        private void OnCommentsChanged(int hwnd)
        {
            // Every window's changes go through the same notifier, so the handle filter keeps this
            // list to its own window, and a form already disposed sends nothing.
            if (hwnd == _hostWindowHwnd && !IsDisposed)
            {
                SendList();
            }
        }

        /// <summary>
        /// Async void, so the message handler does not wait; failures of listing or sending are
        /// left to ExceptionCatcher.RunAsync under this method's name.
        /// </summary>
        private async void SendList()
        {
            await ExceptionCatcher.RunAsync(nameof(SendList), async () =>
            {
                var comments = await TeamCommentServiceFactory.CreateForDocument(_document).ListAsync(CancellationToken.None);
                var items = comments.Select(ToItem).ToList();
                Send(TeamCommentsMessageType, new { items });
            });
        }

        private async void SelectComment(string id)
        {
            await ExceptionCatcher.RunAsync(nameof(SelectComment), async () =>
            {
                var comments = await TeamCommentServiceFactory.CreateForDocument(_document).ListAsync(CancellationToken.None);
                // An id no longer listed, for example one already deleted in another view, selects
                // nothing.
                var comment = comments.FirstOrDefault(c => c.Id == id);
                if (comment != null)
                {
                    TeamCommentAnchorService.TrySelectBookmark(_document, comment.BookmarkName);
                }
            });
        }

        private async void DeleteComment(string id)
        {
            await ExceptionCatcher.RunAsync(nameof(DeleteComment), async () =>
            {
                // The notice makes this list (and the window's highlights) read the comments again.
                if (await TeamCommentServiceFactory.CreateForDocument(_document).DeleteAsync(id, CancellationToken.None))
                {
                    // Only a delete that returns true sends the notice; a false result leaves
                    // every list as it is.
                    TeamCommentChangeNotifier.Notify(_hostWindowHwnd);
                }
            });
        }

        private TeamCommentListItem ToItem(TeamComment comment)
        {
            // Checked for each comment on every send, so a comment whose bookmark no longer
            // resolves is listed with AnchorAlive false instead of being dropped.
            var anchorAlive = TeamCommentAnchorService.TryGetBookmarkRange(_document, comment.BookmarkName) != null;
            return new TeamCommentListItem
            {
                Id = comment.Id,
                AuthorName = comment.AuthorName,
                Text = comment.Text,
                AnchorText = comment.AnchorText,
                UpdatedAt = comment.UpdatedAtUtc,
                CanDecrypt = comment.CanDecrypt,
                AnchorAlive = anchorAlive,
                FailureReason = comment.DecryptFailureReason,
            };
        }
    }
}

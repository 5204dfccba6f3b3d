/*
 * Shows team comments anchored to Word bookmarks as translucent highlights and as hover popovers.
 * Comments load lazily: reloadPending starts true, and GetDecorationRanges fetches the list
 * synchronously when the flag is set. The change notifier sets the flag again for this window's
 * handle and then asks for a re-render, so the next render reloads. On mouse-move selection
 * changes, the cached list is scanned on the add-in dispatcher, and a popover opens for the first
 * comment whose bookmark contains the caret. Dispose sets a flag that the selection, decoration
 * and notifier paths check, and it unsubscribes from the static notifier.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Popover;
using Elsa.Services.Dispatcher;
using Elsa.Services.HTMLRenderer;
using Elsa.Services.TeamComments;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;
using Task = System.Threading.Tasks.Task;

namespace Elsa.Plugins.TeamCommentPlugin
{
    public class TeamCommentPlugin : IPlugin, IDisposable
    {
        private readonly ILogger logger = ElsaLogger.Instance.CreateLogger<TeamCommentPlugin>();

        /// <summary>
        /// Color.FromArgb takes alpha first, so 0x3F makes the highlight partly transparent over
        /// the text.
        /// </summary>
        private static readonly Color TeamCommentHighlight = Color.FromArgb(0x3F, 0x2E, 0xB8, 0x5C);
        private readonly IAddinDispatcherService dispatcher;
        private readonly Document document;
        /// <summary>
        /// Holds the exact delegate subscribed in the constructor, so that Dispose removes the same
        /// one.
        /// </summary>
        private readonly Action<int> hwndChangedHandler;
        private readonly int ownerWordWindowHwnd;
        private readonly PopoverButtonConfig popoverButtonConfig;
        private readonly PopoverManager popoverManager;
        private readonly PopoverTextBlockRendererService popoverTextBlockRendererService;
        private readonly Action requestRenderAction;
        private bool disposed;
        /// <summary>
        /// Always replaced as a whole, never changed in place. This lets OnSelectionChanged
        /// enumerate a captured reference while a reload swaps in a new list.
        /// </summary>
        private List<TeamComment> loadedComments = new List<TeamComment>();
        /// <summary>
        /// Starts true so that the first GetDecorationRanges call loads the comments.
        /// </summary>
        private bool reloadPending = true;

        public TeamCommentPlugin(
            Document document,
            int windowHwnd,
            PopoverManager popoverManager,
            PopoverTextBlockRendererService popoverTextBlockRendererService,
            IAddinDispatcherService addinDispatcherService,
            Action openListAction,
            Action requestRender)
        {
            this.document = document;
            ownerWordWindowHwnd = windowHwnd;
            this.popoverManager = popoverManager;
            this.popoverTextBlockRendererService = popoverTextBlockRendererService;
            dispatcher = addinDispatcherService;
            requestRenderAction = requestRender;
            // One button config is shared by every popover this plugin creates.
            popoverButtonConfig = new PopoverButtonConfig("コメント一覧", openListAction, "comment_one");
            hwndChangedHandler = OnAnyDocumentHandleChanged;
            // The notifier's event is static, so this subscription keeps the plugin reachable
            // until Dispose removes it.
            TeamCommentChangeNotifier.Changed += hwndChangedHandler;
        }

        public bool IsSlowPlugin
        {
            get { return false; }
        }

        /// <summary>
        /// Nothing is done per update, because comments are loaded from GetDecorationRanges
        /// instead.
        /// </summary>
        public Task OnUpdate(CancellationToken token)
        {
            return Task.CompletedTask;
        }

        public void OnSelectionChanged(SelectionSnapshot selection, bool mouseMove)
        {
            // Only mouse-driven selection changes open popovers, and keyboard moves are ignored.
            if (disposed || !mouseMove)
            {
                return;
            }

            // Captures the current list before dispatching, so the lambda works on a fixed
            // snapshot.
            var comments = loadedComments;
            if (comments.Count == 0)
            {
                return;
            }

            var selStart = selection.Start;
            var selEnd = selection.End;

            // Word のオブジェクトは STA スレッドからのみ安全にアクセスできるため、
            // selStart/selEnd は OnSelectionChanged が別スレッドから呼ぶタイミングの値が
            // 実際の選択位置とズレている可能性がある。dispatcher 上で現在の Selection を
            // 引き直して一致を確認したうえでだけポップオーバーを表示する。
            dispatcher.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    if (disposed || document == null)
                    {
                        return Task.CompletedTask;
                    }

                    var currentSelection = document.Application?.Selection;
                    if (currentSelection == null || currentSelection.Start != selStart || currentSelection.End != selEnd)
                    {
                        return Task.CompletedTask;
                    }

                    foreach (var comment in comments)
                    {
                        // Comments whose bookmark is missing or unreadable are skipped rather than
                        // ending the scan.
                        if (!TryGetCommentRange(comment, out var rangeStart, out var rangeEnd))
                        {
                            continue;
                        }

                        // Both ends are inclusive, so a caret exactly at rangeEnd still matches.
                        // The first matching comment in list order wins.
                        if (selStart >= rangeStart && selStart <= rangeEnd)
                        {
                            // アンカーの Range の End は Document.Content.End を超えることがあり、
                            // そのまま Range() に渡すと COMException になるため、
                            // Document.Content.End でクランプする。
                            var contentEnd = document.Content.End;
                            // A start past the end of the content cannot be shown, so the scan
                            // ends without a popover and later comments are not tried.
                            if (rangeStart > contentEnd)
                            {
                                return Task.CompletedTask;
                            }

                            // For example, rangeStart 90, rangeEnd 120 and contentEnd 100 give
                            // Range(90, 100).
                            var displayRange = document.Range(rangeStart, Math.Min(rangeEnd, contentEnd));
                            popoverManager.NewPopover(
                                GetCommentParams(comment),
                                popoverTextBlockRendererService,
                                new Popover.SingleRangePopoverPlacement(displayRange, null)
                            );
                            return Task.CompletedTask;
                        }
                    }
                }
                catch (COMException e)
                {
                    logger?.LogDebug(e, "OnSelectionChanged: failed to resolve selection range");
                }

                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Returns one decoration per loaded comment whose bookmark range intersects the visible
        /// range. When disposed, it returns an empty list.
        /// </summary>
        public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange)
        {
            var result = new List<DecorationRange>();
            if (disposed)
            {
                return result;
            }

            if (reloadPending)
            {
                // Runs on the calling thread and blocks until the service's list returns.
                LoadCommentsSafe();
            }

            var visibleAsRange = visibleOffsetRange;
            foreach (var comment in loadedComments)
            {
                var bookmarkRange = TeamCommentAnchorService.TryGetBookmarkRange(document, comment.BookmarkName);
                if (bookmarkRange == null)
                {
                    continue;
                }

                int start;
                int end;
                // Any failure while reading the bookmark positions skips that comment instead of
                // failing the whole render.
                try
                {
                    start = bookmarkRange.Start;
                    end = bookmarkRange.End;
                }
                catch
                {
                    continue;
                }

                var bookmarkOffsetRange = new OffsetRange(start, end);
                if (!bookmarkOffsetRange.Intersects(visibleAsRange))
                {
                    continue;
                }

                var renderParams = new List<RenderParam>
                {
                    new RenderParam(OverlayStyle.Highlight, TeamCommentHighlight)
                };

                // Each decoration is identified by the bookmark name prefix followed by the
                // comment Id.
                result.Add(new DecorationRange(
                    bookmarkRange,
                    GetCommentParams(comment),
                    renderParams,
                    $"{TeamCommentAnchorService.BookmarkNamePrefix}{comment.Id}",
                    false
                ));
            }

            return result;
        }

        public void Dispose()
        {
            // Set before unsubscribing, so a notification already in flight returns early.
            disposed = true;
            TeamCommentChangeNotifier.Changed -= hwndChangedHandler;
        }

        /// <summary>
        /// On any failure, both out values are left at zero and false is returned. The positions
        /// are copied to ints before the COM range is released in the finally block, so callers
        /// never touch the released object.
        /// </summary>
        private bool TryGetCommentRange(TeamComment comment, out int start, out int end)
        {
            start = 0;
            end = 0;
            var range = TeamCommentAnchorService.TryGetBookmarkRange(document, comment.BookmarkName);
            if (range == null)
            {
                return false;
            }

            try
            {
                start = range.Start;
                end = range.End;
                return true;
            }
            catch (COMException)
            {
                return false;
            }
            finally
            {
                Marshal.ReleaseComObject(range);
            }
        }

        private void LoadCommentsSafe()
        {
            try
            {
                var service = TeamCommentServiceFactory.CreateForDocument(document);
                // Blocks synchronously on the async call. reloadPending is cleared only on
                // success.
                loadedComments = service.ListAsync(CancellationToken.None).GetAwaiter().GetResult();
                reloadPending = false;
            }
            catch (Exception e)
            {
                // After a failure, the list is empty but reloadPending stays true, so the next
                // render tries again.
                logger?.LogWarning(e, "failed to load team comments, falling back to empty list");
                loadedComments = new List<TeamComment>();
            }
        }

        private IPopoverParams GetCommentParams(TeamComment comment)
        {
            var block = new PopoverTextBlock();

            // An undecryptable comment shows only its failure reason, or a fixed fallback message
            // when the reason is null.
            if (!comment.CanDecrypt)
            {
                block.AddLine(new PopoverLine(new PopoverPlainText(comment.DecryptFailureReason ?? "(このコメントは復号できませんでした)")));
            }
            else
            {
                var header = new PopoverLine(new PopoverPlainText($"{comment.AuthorName} ・ {FormatTimestamp(comment.UpdatedAtUtc)}"));
                block.AddLine(header);

                var text = comment.Text ?? string.Empty;
                // CRLF is turned into LF before splitting, so "a\r\nb" gives two lines "a" and "b"
                // with no stray carriage return. A null Text gives a single empty line.
                foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
                {
                    block.AddLine(new PopoverLine(new PopoverPlainText(line)));
                }
            }

            // The title is passed as an empty string, so the popover shows only the block and the
            // list button.
            return new TeamCommentPopoverParams("", popoverButtonConfig, block);
        }

        /// <summary>
        /// Parses with the invariant culture and round-trip handling, then shows the value in local
        /// time. Unparseable input gives an empty string, so the header then ends with the
        /// separator.
        /// </summary>
        private static string FormatTimestamp(string iso)
        {
            if (DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dto))
            {
                return dto.ToLocalTime().ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
            }
            return string.Empty;
        }

        private void OnAnyDocumentHandleChanged(int hwnd)
        {
            // The notifier fires for every window. Only the handle this plugin was created with
            // triggers a reload.
            if (hwnd != ownerWordWindowHwnd || disposed)
            {
                return;
            }

            // The flag is set before requesting the render, so that render reloads the comments. A
            // failed request is logged and otherwise ignored.
            reloadPending = true;
            try
            {
                requestRenderAction();
            }
            catch (Exception e)
            {
                logger?.LogDebug(e, "TeamCommentPlugin: failed to request render");
            }
        }
    }

    /// <summary>
    /// Popover parameters for one team comment. There is no size options object, and the same
    /// widget id is used for every instance.
    /// </summary>
    public class TeamCommentPopoverParams : IPopoverParams
    {
        private readonly PopoverTextBlock popoverTextBlock;
        private readonly string header;
        private const string WIDGET_ID = "team_comment_popover";

        public TeamCommentPopoverParams(string title, PopoverButtonConfig openListButtonConfig, PopoverTextBlock block)
        {
            header = title;
            OpenListButtonConfig = openListButtonConfig;
            popoverTextBlock = block;
        }

        public string Title => header;
        public string WidgetId => WIDGET_ID;
        public PopoverButtonConfig? OpenListButtonConfig { get; }
        public ISizeOptions? SizeOptions => null;

        /// <summary>
        /// Explicit interface implementation that ignores its first argument. It reuses the lint
        /// plugin's NgWordPopoverContent to draw the title and text block.
        /// </summary>
        System.Windows.Controls.UserControl IPopoverParams.Render(string _, PopoverManager popoverManager, PopoverTextBlockRendererService renderer)
        {
            return new LintPlugin.NgWordPopoverContent(Title, popoverTextBlock, popoverManager, renderer);
        }
    }
}

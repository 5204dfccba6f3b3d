using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Renderer;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.NumberingSequenceCheckService;
using Elsa.Services.OOXmlParsedDocumentProvider;
using Elsa.Services.SelectionHistoryService;
using Elsa.Services.VirtualDocumentService;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Forms.NumberingSequenceCheckForm
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// The numbering check page: on "check" it checks the document's article, paragraph and item
    /// numbers and sends the issues; "fix" and "fix_many" renumber in the document (a batch as one
    /// undo step, from the end backwards), "select" selects an issue's label. The document is the
    /// one of the window's renderer when there is one, else the pane's.
    /// </summary>
    public sealed class NumberingSequenceCheckForm : PageTaskPaneForm
    {
        /// <summary>
        /// The page, relative to the add-in's folder.
        /// </summary>
        private const string PageEntry = "NumberingSequenceCheckForm/NumberingSequenceCheckFormWeb/index.html";

        // Message types, from the page and, with the result, back to it.
        private const string CheckMessageType = "check";
        private const string FixMessageType = "fix";
        private const string FixManyMessageType = "fix_many";
        private const string SelectMessageType = "select";

        /// <summary>
        /// This is sent as the result's error both when the check throws and when the document
        /// cannot be parsed.
        /// </summary>
        private const string CheckFailed = "番号順序のチェックに失敗しました";
        private const string FixFailed = "番号を修正できませんでした";
        private const string SomeFixesFailed = "一部の番号を修正できませんでした";
        /// <summary>
        /// This is the name of the single undo step that a fix_many batch records in Word.
        /// </summary>
        private const string FixManyUndoRecord = "番号一括修正";

        private readonly IOOXmlParsedDocumentProvider _ooxmlParsedDocumentProvider;
        private readonly INumberingSequenceCheckService _service;
        private readonly ISelectionHistoryService _selectionHistoryService;
        /// <summary>
        /// These three are optional. Without them the pane's own document, operation service and
        /// injected parser are used.
        /// </summary>
        private readonly Func<MellatiaRenderer>? _rendererResolver;
        private readonly Func<Word.Window>? _hostWindowResolver;
        private readonly Func<IDocumentOperationService, IOOXmlParsedDocumentProvider>? _parsedDocumentProviderFactory;
        /// <summary>
        /// This belongs to the latest check only: it is replaced on every Check and cancelled on
        /// dispose.
        /// </summary>
        private CancellationTokenSource? _checkCancellationTokenSource;

        public NumberingSequenceCheckForm(
            UserId.UserId userId,
            IDocumentOperationService documentOperationService,
            VirtualDocumentService documentDataService,
            IOOXmlParsedDocumentProvider ooxmlParsedDocumentProvider,
            INumberingSequenceCheckService numberingSequenceCheckService,
            ISelectionHistoryService selectionHistoryService,
            FormSettings settings,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            Func<MellatiaRenderer>? rendererResolver = null,
            Func<Word.Window>? hostWindowResolver = null,
            Func<IDocumentOperationService, IOOXmlParsedDocumentProvider>? parsedDocumentProviderFactory = null)
            : base(userId, settings, documentOperationService, messageDispatcher, exceptionCatcher, PageEntry)
        {
            Text = "番号順序チェック";
            _ooxmlParsedDocumentProvider = ooxmlParsedDocumentProvider;
            _service = numberingSequenceCheckService;
            _selectionHistoryService = selectionHistoryService;
            _rendererResolver = rendererResolver;
            _hostWindowResolver = hostWindowResolver;
            _parsedDocumentProviderFactory = parsedDocumentProviderFactory;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancels a check that is still running, so it stops at its next cancellation
                // point and sends nothing.
                _checkCancellationTokenSource?.Cancel();
                _checkCancellationTokenSource?.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void HandleMessage(string messageType, string jsonString)
        {
            switch (messageType)
            {
                case CheckMessageType:
                    Check();
                    break;
                case FixMessageType:
                    {
                        // A fix message without an issue is ignored and gets no reply; select and
                        // fix_many behave the same way.
                        var issue = JsonConvert.DeserializeObject<NumberingSequenceFixMessage>(jsonString)?.Payload?.Issue;
                        if (issue is not null)
                        {
                            Fix(issue);
                        }

                        break;
                    }

                case FixManyMessageType:
                    {
                        var issues = JsonConvert.DeserializeObject<NumberingSequenceFixManyMessage>(jsonString)?.Payload?.Issues;
                        if (issues is not null)
                        {
                            FixMany(issues);
                        }

                        break;
                    }

                case SelectMessageType:
                    {
                        var issue = JsonConvert.DeserializeObject<NumberingSequenceSelectMessage>(jsonString)?.Payload?.Issue;
                        if (issue is not null)
                        {
                            Select(issue);
                        }

                        break;
                    }
            }
        }

        private async void Check()
        {
            // A newer check supersedes the running one, which then sends nothing.
            _checkCancellationTokenSource?.Cancel();
            _checkCancellationTokenSource?.Dispose();
            _checkCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _checkCancellationTokenSource.Token;

            await ExceptionCatcher.RunAsync(nameof(Check), () => RunCheckAsync(cancellationToken));
        }

        private async Task RunCheckAsync(CancellationToken cancellationToken)
        {
            NumberingSequenceCheckResult result;
            try
            {
                // The re-render finishes before GetOOXML, so the parse below reads the document as
                // it is after the re-render.
                var renderer = _rendererResolver?.Invoke();
                if (renderer is not null)
                {
                    await renderer.ReRenderTextAreaAsync(cancellationToken);
                }

                var documentOperationService = DocumentOperationService;
                // The comparison is by reference. When the renderer's service differs from the
                // pane's, the factory builds a parser for it; without a factory, the injected
                // parser is used for either service.
                var provider = documentOperationService != base.DocumentOperationService && _parsedDocumentProviderFactory is not null
                    ? _parsedDocumentProviderFactory(documentOperationService)
                    : _ooxmlParsedDocumentProvider;
                // A null result from the parse becomes the CheckFailed error rather than an
                // exception.
                var parsed = await provider.ParseWithRuntimeFallbackAsync(documentOperationService.GetOOXML(), cancellationToken);
                // A check superseded during the parse stops here, before any result is computed.
                cancellationToken.ThrowIfCancellationRequested();
                result = parsed is { } document ? _service.Check(document) : new NumberingSequenceCheckResult { Error = CheckFailed };
            }
            catch (OperationCanceledException)
            {
                // A cancelled check sends nothing; only the newer check, if there is one, answers.
                return;
            }
            catch (Exception e)
            {
                _logger?.LogWarning(e, "Numbering check failed");
                // Any failure other than cancellation still answers the page, with CheckFailed.
                result = new NumberingSequenceCheckResult { Error = CheckFailed };
            }

            // Send is outside the try, so a failure in Send itself goes to the ExceptionCatcher
            // and is not turned into CheckFailed.
            Send(CheckMessageType, result);
        }

        private void Fix(NumberingSequenceIssue issue)
        {
            string? error = null;
            try
            {
                _service.FixIssue(Document(), issue);
            }
            catch (Exception e)
            {
                _logger?.LogWarning(e, "Numbering fix failed");
                error = FixFailed;
            }

            // The reply carries the issue's id, and error is null on success, so the page can tell
            // which issue failed.
            Send(FixMessageType, new { issueId = issue.Id, error });
        }

        private void FixMany(List<NumberingSequenceIssue> issues)
        {
            // Ids are listed in the order the fixes ran, which is descending Start, not the order
            // the page sent them.
            var applied = new List<string>();
            var failed = new List<string>();
            // An empty batch opens no undo record and is answered with empty lists and no error.
            if (issues.Count > 0)
            {
                // One undo step for the batch; from the end backwards, so a label that changes
                // length moves none of the labels still to fix.
                var document = Document();
                // The document is resolved once, so every issue in the batch is fixed in the same
                // document.
                var undoRecord = document.Application.UndoRecord;
                undoRecord.StartCustomRecord(FixManyUndoRecord);
                try
                {
                    // OrderByDescending is stable. Starts 10, 40, 25 are fixed as 40, 25, 10, and
                    // issues with equal Start keep the order they were sent in.
                    foreach (var issue in issues.OrderByDescending(issue => issue.Start))
                    {
                        try
                        {
                            // A failed issue does not stop the batch; the remaining issues are
                            // still fixed within the same undo step.
                            _service.FixIssue(document, issue);
                            applied.Add(issue.Id);
                        }
                        catch (Exception e)
                        {
                            _logger?.LogWarning(e, "Numbering fix failed");
                            failed.Add(issue.Id);
                        }
                    }
                }
                finally
                {
                    // This runs in finally, so an exception outside the per-issue catch still
                    // closes the custom undo record.
                    undoRecord.EndCustomRecord();
                }
            }

            // Any partial failure gives this one error text, and the id lists show which issues
            // failed.
            var error = failed.Count > 0 ? SomeFixesFailed : null;
            Send(FixManyMessageType, new { appliedIssueIds = applied, failedIssueIds = failed, error });
        }

        private void Select(NumberingSequenceIssue issue)
        {
            ExceptionCatcher.Run(nameof(Select), () =>
            {
                _service.SelectIssue(Document(), issue);
                // AfterNavigation runs only after SelectIssue succeeds.
                _selectionHistoryService.AfterNavigation?.Invoke();
            });
        }

        /// <summary>
        /// This is evaluated on every access, so it follows whichever renderer resolves at that
        /// moment and falls back to the pane's service when none does.
        /// </summary>
        protected override IDocumentOperationService DocumentOperationService =>
            _rendererResolver?.Invoke()?.DocumentOperationService ?? base.DocumentOperationService;

        /// <summary>
        /// The host window's document is preferred. Without it, the document comes from
        /// DocumentOperationService, which may be the renderer's.
        /// </summary>
        private Word.Document Document() =>
            _hostWindowResolver?.Invoke()?.Document ?? DocumentOperationService.GetDocument();
    }
}

/*
 * Finds the links reported by the HLINK service in the document text and turns them into
 * decorations and hover popovers inside Word. OnUpdate (and RefreshAsync) joins every virtual
 * paragraph into one text and sends it to the service. ProcessResponse then pairs each returned
 * paragraph with a virtual paragraph and converts each link into one or more HlinkDecorationInfo
 * entries with document offsets. Those entries are kept in two lists and published through
 * DecorationsSubject. GetDecorationRanges reads them to paint the visible area, and
 * OnSelectionChanged searches the sorted copy after a short hover delay to open a popover on the
 * add-in dispatcher.
 */
using Elsa.Authentication.Cognito;
using Elsa.Authentication.LicenseKey;
using Elsa.Configuration;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Plugins.Hlink.Poskey;
using Elsa.Popover;
using Elsa.Services;
using Elsa.Services.Dispatcher;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.HTMLRenderer;
using Elsa.Services.Hlink;
using Elsa.Services.VirtualDocumentService;
using Elsa.Services.WebViewManager;
using Elsa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;
using R3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Document = Microsoft.Office.Interop.Word.Document;
using Task = System.Threading.Tasks.Task;

namespace Elsa.Plugins.Hlink
{
    public class HlinkPlugin : IPlugin, IDisposable
    {
        private readonly IAddinDispatcherService addinDispatcherService;

        private readonly Document document;

        private readonly VirtualDocumentService virtualDocumentService;

        private readonly IDocumentOperationService documentOperationService;

        private readonly IHlinkService hlinkService;

        private readonly ILicenseKeyProvider? licenseKeyProvider;

        private readonly PopoverManager popoverManager;

        private readonly PopoverTextBlockRendererService popoverTextBlockRendererService;

        private readonly ITokenProvider? tokenProvider;

        private readonly IWebViewManagerService webViewManagerService;

        private readonly Window window;

        /// <summary>
        /// Cached by Email; while neither provider yields an address it stays null, so InitEmail
        /// runs again on each read.
        /// </summary>
        private string? email;

        private ILogger? logger;

        /// <summary>
        /// Owned by OnSelectionChanged: each qualifying mouse move replaces it and cancels and
        /// disposes the previous one, so only the latest hover can open a popover.
        /// </summary>
        private CancellationTokenSource? cancellationTokenSource;

        /// <summary>
        /// Replaced as a whole by ProcessResponse and never mutated, so GetDecorationRanges can
        /// enumerate the old list while a new one is being built.
        /// </summary>
        private List<HlinkDecorationInfo> decorations = [];

        /// <summary>
        /// Holds the same decorations as the list above, wrapped and sorted for
        /// CollapsedSelectionSearcher; it is read from a background task in OnSelectionChanged, so
        /// it must be reassigned together with decorations.
        /// </summary>
        private List<OffsetRangeSelectionEntry<HlinkDecorationInfo>> sortedEntries = [];

        /// <summary>
        /// Starts with an empty list so subscribers receive a value before the first parse.
        /// </summary>
        private readonly BehaviorSubject<IReadOnlyList<HlinkDecorationInfo>> decorationsSubject
            = new([]);

        public HlinkPlugin(
            IHlinkService hlinkService,
            VirtualDocumentService documentDataService,
            Document document,
            PopoverManager popoverManager,
            PopoverTextBlockRendererService popoverTextBlockRendererService,
            IWebViewManagerService webViewManagerService,
            IDocumentOperationService documentOperationService,
            Window window,
            IAddinDispatcherService addinDispatcherService,
            ITokenProvider? tokenProvider = null,
            ILicenseKeyProvider? licenseKeyProvider = null
        )
        {
            this.addinDispatcherService = addinDispatcherService;
            this.hlinkService = hlinkService;
            this.virtualDocumentService = documentDataService;
            this.document = document;
            this.popoverManager = popoverManager;
            this.popoverTextBlockRendererService = popoverTextBlockRendererService;
            this.webViewManagerService = webViewManagerService;
            this.documentOperationService = documentOperationService;
            this.window = window;
            this.tokenProvider = tokenProvider;
            this.licenseKeyProvider = licenseKeyProvider;
        }

        public ILogger Logger => logger ??= ElsaLogger.Instance.CreateLogger<HlinkPlugin>();

        private string? Email => email ??= InitEmail();

        public BehaviorSubject<IReadOnlyList<HlinkDecorationInfo>> DecorationsSubject => decorationsSubject;

        public bool IsSlowPlugin => true;

        public async Task OnUpdate(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            var virtualParagraphs = virtualDocumentService.VirtualParagraphs;

            if (virtualParagraphs is null || virtualParagraphs.Count == 0)
            {
                return;
            }

            // Each paragraph contributes its numbering prefix, its revision-applied text and a
            // paragraph break, the same layout ConvertToDecorationInfo rebuilds per paragraph, so
            // offsets inside each HLINK paragraph line up with the local text.
            var text = string.Concat(virtualParagraphs.Select(CreateText));

            try
            {
                var response = await hlinkService.Parse(
                    text,
                    null!,
                    null!,
                    null!,
                    token
                ).ConfigureAwait(false);

                // A null response leaves the previous decorations published.
                if (response is null)
                {
                    return;
                }

                ProcessResponse(response, virtualParagraphs);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Expected when task is cancelled
            }
            catch (Exception ex)
            {
                // Any other failure, including the paragraph mismatch thrown by ProcessResponse,
                // is only logged, and the earlier decorations stay in place.
                Logger?.LogError("Error processing HLINK: {Error}", ex.Message);
            }
        }

        public void OnSelectionChanged(SelectionSnapshot selection, bool mouseMove)
        {
            // Only mouse-driven caret moves with no selected text can open a popover.
            if (!mouseMove)
            {
                return;
            }

            if (!selection.IsCollapsed)
            {
                return;
            }

            var selectionRange = selection.ToOffsetRange();

            // Swapping in a fresh source and cancelling the old one debounces hovering: a move
            // within the 150 ms delay cancels the pending task before it looks anything up.
            var tokenOld = cancellationTokenSource;

            cancellationTokenSource = new CancellationTokenSource();

            tokenOld?.Cancel();
            tokenOld?.Dispose();

            var token = cancellationTokenSource.Token;

            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(150, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                // The lookup uses the caret's start offset against the sorted entries, read here
                // off the UI thread.
                var matchedEntry = CollapsedSelectionSearcher.FindContaining(sortedEntries, selectionRange.Start);

                if (matchedEntry is null || token.IsCancellationRequested)
                {
                    return;
                }

                if (token.IsCancellationRequested)
                {
                    return;
                }

                // COM failures while reading the selection or building the range are swallowed, so
                // no popover opens for that hover.
                try
                {
                    // Word objects are touched only inside the dispatcher call.
                    await addinDispatcherService.Dispatcher.InvokeAsync(() =>
                    {
                        if (token.IsCancellationRequested)
                        {
                            return Task.CompletedTask;
                        }

                        if (document is null)
                        {
                            return Task.CompletedTask;
                        }

                        // If the selection moved during the delay, the stale hover is dropped.
                        var currentSelection = document.Application?.Selection;

                        if (currentSelection is null ||
                            currentSelection.Start != selectionRange.Start ||
                            currentSelection.End != selectionRange.End)
                        {
                            return Task.CompletedTask;
                        }

                        // Clamping the end keeps an entry computed before text was deleted from
                        // asking Word for a range past the document, e.g. an entry from 90 to 110
                        // with content end 100 becomes 90 to 100.
                        var docEnd = document.Content.End;

                        var range = document.Range(
                            (object)matchedEntry.Start,
                            (object)Math.Min(matchedEntry.End, docEnd)
                        );

                        var popoverParams = matchedEntry.Value.CreatePopoverParams(range);

                        popoverManager.NewPopover(
                            popoverParams,
                            popoverTextBlockRendererService,
                            new AutoPopoverEventArg(range)
                        );

                        return Task.CompletedTask;
                    });
                }
                catch (COMException)
                {
                }
            }, token);
        }

        public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange)
        {
            int documentEnd;

            try
            {
                // If Word's content cannot be read, nothing is drawn for this pass.
                documentEnd = document.Content.End;
            }
            catch (COMException)
            {
                return [];
            }

            // Keeps decorations that overlap the visible range and do not end past the current
            // document end, which filters out entries left over after text was removed.
            return decorations
                .Where(d => d.Range.Intersects(visibleOffsetRange) && !(d.Range.End > documentEnd))
                .Select(d => d.CreateColorNoBorder(document ))
                .ToList();
        }

        public void Dispose()
        {
            // Cancelling the pending hover task keeps it from opening a popover after disposal.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            DecorationsSubject.Dispose();
        }

        public Task RefreshAsync(CancellationToken token) => OnUpdate(token);

        internal string? InitEmail()
        {
            // The license-key claim and the auth token are alternative sources chosen by the
            // feature flag; either chain yields null when any step returns null.
            if (FeatureConfiguration.UseLicenseKey)
            {
                return licenseKeyProvider?.GetLicenseKeyInfo()?.GetLicenseKeyClaimInfo()?.Email;
            }

            return tokenProvider?.GetAuthTokenInfo()?.Email;
        }

        private void ProcessResponse(HlinkResponse response, IReadOnlyList<VirtualParagraph> virtualParagraphs)
        {
            // An empty result clears both lists and publishes the empty list so existing
            // decorations disappear.
            if (response.Results.Count < 1)
            {
                Logger?.LogWarning("No HLINK results found in the response.");

                decorations = [];
                sortedEntries = [];
                DecorationsSubject.OnNext(decorations);

                return;
            }

            // Only the first result is used, and its paragraphs are walked in step with the
            // virtual paragraphs through currentVpOffset.
            var hlinkParagraphs = response.Results.First().Paragraphs;
            var currentVpOffset = 0;

            decorations = hlinkParagraphs.SelectMany((HlinkParagraph hp, int i) =>
            {
                // Skips virtual paragraphs with no numbering and no text, whose created text is
                // only the break, so each HLINK paragraph pairs with the next non-empty virtual
                // paragraph.
                while (i < virtualParagraphs.Count &&
                       CreateText(virtualParagraphs[currentVpOffset]) == UnifiedTypingRuleSet.ParagraphBreak)
                {
                    currentVpOffset++;
                }

                if (i >= virtualParagraphs.Count)
                {
                    Logger?.LogError("The virtual paragraphs and the HLINK paragraphs are not in the same order.");

                    // The throw aborts the ToList, so decorations and sortedEntries keep their
                    // previous values, and OnUpdate logs the error.
                    throw new Exception("Wrong paragraph index access");
                }

                var currentVp = virtualParagraphs[currentVpOffset];
                currentVpOffset++;

                // Links with an empty name are dropped; a paragraph without text or links
                // contributes nothing.
                return hp.Text?.Links?
                    .Where(l => l.HouName != UnifiedTypingRuleSet.Empty)
                    .SelectMany(l => ConvertToDecorationInfo(l, currentVp))
                    ?? [];
            }).ToList();

            // Entries are rebuilt from the new list before publishing, so hover lookups and
            // subscribers see the same decorations.
            sortedEntries = CreateEntries(decorations);

            DecorationsSubject.OnNext(decorations);
        }

        private static List<OffsetRangeSelectionEntry<HlinkDecorationInfo>> CreateEntries(IEnumerable<HlinkDecorationInfo> decorations)
        {
            List<OffsetRangeSelectionEntry<HlinkDecorationInfo>> entries = [];

            foreach (var decorationInfo in decorations)
            {
                entries.Add(new OffsetRangeSelectionEntry<HlinkDecorationInfo>(decorationInfo.Range, decorationInfo));
            }

            return CollapsedSelectionSearcher.SortEntries(entries);
        }

        private string CreateText(VirtualParagraph virtualParagraph) =>
            CreateNumberingText(virtualParagraph) +
            virtualParagraph.RevisionAppliedText +
            UnifiedTypingRuleSet.ParagraphBreak;

        /// <summary>
        /// List items get their list string plus a whitespace separator; other paragraphs get an
        /// empty prefix.
        /// </summary>
        private string CreateNumberingText(VirtualParagraph virtualParagraph)
        {
            if (!string.IsNullOrEmpty(virtualParagraph.ListString))
            {
                return virtualParagraph.ListString + UnifiedTypingRuleSet.Whitespace;
            }

            return UnifiedTypingRuleSet.Empty;
        }

        private IEnumerable<HlinkDecorationInfo> ConvertToDecorationInfo(Link hlinkLink, VirtualParagraph paragraph)
        {
            var numberText = CreateNumberingText(paragraph);
            var paragraphText = numberText + paragraph.RevisionAppliedText;

            // The HLINK offsets index the prefixed paragraph text and are converted into UTF-16
            // indices, so slicing and range arithmetic work on C# strings.
            var textStartOffsetUtf16 = USVOffsetConverter.ToUtf16Offset(paragraphText, (int)hlinkLink.Offset);
            var textEndOffsetUtf16 = USVOffsetConverter.ToUtf16Offset(paragraphText, (int)(hlinkLink.Offset + hlinkLink.Length));

            var text = paragraphText[textStartOffsetUtf16..textEndOffsetUtf16];
            var sentenceText = SentenceExtractor.Extract(paragraphText, textStartOffsetUtf16, textEndOffsetUtf16);

            // Subtracting the prefix length makes the range relative to the revision-applied text,
            // e.g. a prefix of length 3 and a UTF-16 span of 5 to 9 gives 2 to 6.
            var range = new OffsetRange(
                textStartOffsetUtf16 - numberText.Length,
                textEndOffsetUtf16 - numberText.Length
            );

            // RestoreRange maps that range back onto the paragraph and may return several pieces;
            // each piece becomes its own decoration sharing the same link data.
            var splitted = paragraph.RestoreRange(range);

            // PoskeyTo is used when it has content; otherwise PoskeyFrom is used.
            var ichiKey = string.IsNullOrWhiteSpace(hlinkLink.PoskeyTo)
                ? hlinkLink.PoskeyFrom
                : hlinkLink.PoskeyTo;

            var articleNumber = PoskeyFormatter.ToArticleText(
                ichiKey,
                NumberFormat.Arabic
            );

            // Adding paragraph.Start turns each paragraph-relative piece into document offsets.
            return splitted.Ranges.Select(range => new HlinkDecorationInfo(
                    new OffsetRange(
                        paragraph.Start + range.Start,
                        paragraph.Start + range.End
                    ),
                    text,
                    sentenceText,
                    hlinkLink.HouCd,
                    hlinkLink.HouName,
                    ichiKey,
                    articleNumber,
                    this.webViewManagerService,
                    documentOperationService,
                    window,
                    this,
                    Email
                )
            );
        }
    }
}

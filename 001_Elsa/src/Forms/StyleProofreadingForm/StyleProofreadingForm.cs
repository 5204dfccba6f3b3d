/*
 * Hosts a web page in a Word task pane and relays style-proofreading requests between that page
 * and the active document. Incoming page messages go to MessageReceived, which tries a shared
 * dispatcher first and otherwise handles them by type: reading or saving settings, running a
 * check, importing settings from the document, applying one or many fixes, or selecting an issue.
 * Checks and imports each keep their own cancellation source, so a new request of one kind cancels
 * the earlier one of that kind; Dispose cancels both. Every reply is sent as camel-cased JSON
 * whose type matches the request, with an error text in the payload on failure. Font names are
 * trimmed and lose a leading "@" both in settings and in the installed font list sent to the page.
 */
using MellatiaRenderer = global::Elsa.Renderer.MellatiaRenderer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Lib;
using Elsa.Renderer;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.OOXmlParsedDocumentProvider;
using Elsa.Services.OOXmlParserService;
using Elsa.Services.SelectionHistoryService;
using Elsa.Services.StyleProofreading;
using Elsa.Services.VirtualDocumentService;
using Elsa.Settings.Services;
using Elsa.UserId;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Elsa.Forms.StyleProofreadingForm
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Sealed task-pane form; all document access goes through the injected document operation
    /// service, and all replies go through the base class SendMessage.
    /// </summary>
    public sealed class StyleProofreadingForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// Static, so one instance is shared by every form of this type; the catcher passed to the
        /// constructor goes only to the base constructor.
        /// </summary>
        private static readonly ExceptionCatcher ExceptionCatcher = new ExceptionCatcher();
        private readonly VirtualDocumentService _documentDataService;
        private readonly IDocumentOperationService _documentOperationService;
        private readonly Messages.IMessageDispatcher _messageDispatcher;
        private readonly IOOXmlParsedDocumentProvider _ooxmlParsedDocumentProvider;
        private readonly ISelectionHistoryService _selectionHistoryService;
        private readonly FormSettings _settings;
        private readonly IStyleProofreadingService _styleProofreadingService;
        private readonly UserId.UserId _userId;
        /// <summary>
        /// Null until the first import; replaced on each import request so only the latest import
        /// can still report back.
        /// </summary>
        private CancellationTokenSource? _importSettingsCancellationTokenSource;
        /// <summary>
        /// Null until the first check; replaced on each check request so only the latest check can
        /// still report back.
        /// </summary>
        private CancellationTokenSource? _styleProofreadingCancellationTokenSource;

        /// <summary>
        /// Fields are assigned before InitializeAsync runs because the start script it builds reads
        /// _userId and _settings. InitializeAsync is async void, so the constructor returns before
        /// navigation completes.
        /// </summary>
        public StyleProofreadingForm(
            UserId.UserId userId,
            IDocumentOperationService documentOperationService,
            VirtualDocumentService documentDataService,
            IOOXmlParsedDocumentProvider ooxmlParsedDocumentProvider,
            IStyleProofreadingService styleProofreadingService,
            ISelectionHistoryService selectionHistoryService,
            FormSettings settings,
            ExceptionCatcher exceptionCatcher,
            Messages.IMessageDispatcher messageDispatcher)
            : base(exceptionCatcher)
        {
            _userId = userId;
            _documentOperationService = documentOperationService;
            _documentDataService = documentDataService;
            _ooxmlParsedDocumentProvider = ooxmlParsedDocumentProvider;
            _styleProofreadingService = styleProofreadingService;
            _selectionHistoryService = selectionHistoryService;
            _settings = settings;
            _messageDispatcher = messageDispatcher;
            InitializeAsync();
        }

        /// <summary>
        /// Sets font-based auto scaling and uses the same constant for both the form name and its
        /// caption.
        /// </summary>
        protected override void InitializeThis()
        {
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = StrConst.StyleProofreadingForm_text校正設定;
            Text = StrConst.StyleProofreadingForm_text校正設定;
        }

        /// <summary>
        /// Docking to fill keeps the web view sized to the pane; zoom is fixed at 1.
        /// </summary>
        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = true;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = StrConst.WebView_name_baseWebView;
            baseWebView.TabIndex = 0;
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        /// <summary>
        /// Cancelling before disposing makes any in-flight check or import hit its
        /// OperationCanceledException path, which sends nothing, instead of replying to a form that
        /// is going away.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _styleProofreadingCancellationTokenSource?.Cancel();
                _styleProofreadingCancellationTokenSource?.Dispose();
                _importSettingsCancellationTokenSource?.Cancel();
                _importSettingsCancellationTokenSource?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The start script is registered before navigation so it is in place when the page first
        /// loads. With a debugger attached the page path is combined under extra source folders;
        /// otherwise the plain page path is used.
        /// </summary>
        private async void InitializeAsync()
        {
            await ExceptionCatcher.RunAsync(StrConst.StyleProofreadingForm_InitializeAsync初期化処理, async () =>
            {
                RegisterDocumentStartScript(BuildInitScript(_userId, _settings));
                var path = StrConst.IndexPagePath;
                var folderPath = Debugger.IsAttached ? Path.Combine(StrConst.src, StrConst.StyleProofreading, path) : path;
                await NavigateTo(NavigationType.Path, folderPath, false);
            }, true, false);
        }

        /// <summary>
        /// Nothing is handled unless the dev-mode feature flag is on; in any other mode every page
        /// message is ignored. The base message is read only to get its Type; a JSON null ends
        /// handling. If the dispatcher reports success the local switch is skipped, and a type
        /// matched by no case is dropped without a reply.
        /// </summary>
        public override void MessageReceived(string jsonString)
        {
            if (!FeatureConfiguration.IsDevMode)
            {
                return;
            }

            var settings = new JsonSerializerSettings { Formatting = Formatting.Indented };
            var baseMessage = JsonConvert.DeserializeObject<Messages.BaseMessageType>(jsonString, settings);
            if (baseMessage is null)
            {
                return;
            }

            var result = _messageDispatcher.DispatchWithResult(
                baseMessage,
                jsonString,
                SendMessage,
                _documentOperationService);
            if (result.Succeeded)
            {
                return;
            }

            switch (baseMessage.Type)
            {
                // Loads stored settings, sends them with the font list, then starts a check with
                // the same settings, so the page receives a read_settings reply followed later by
                // a check reply.
                case StrConst.read_settings:
                    {
                        var settingsForForm = LoadStyleProofreadingSettings();
                        SendFontNames(settingsForForm);
                        Check(settingsForForm);
                        break;
                    }

                // A missing message or payload falls back to default settings. Settings are saved
                // only when SaveSettings is exactly true; null counts as false. Saving normalizes
                // requestedSettings in place, so the check then runs with the normalized font
                // names.
                case StrConst.check:
                    {
                        var checkMessage = JsonConvert.DeserializeObject<StyleProofreadingCheckMessage>(jsonString, settings);
                        var requestedSettings = checkMessage?.Payload?.Settings ?? StyleProofreadingSettings.CreateDefault();
                        if (checkMessage?.Payload?.SaveSettings == true)
                        {
                            SaveStyleProofreadingSettings(requestedSettings);
                        }

                        Check(requestedSettings);
                        break;
                    }

                case StrConst.import_settings:
                    ImportSettings();
                    break;

                // A fix request without an issue gets no reply.
                case StrConst.fix:
                    {
                        var fixMessage = JsonConvert.DeserializeObject<StyleProofreadingFixMessage>(jsonString, settings);
                        if (fixMessage?.Payload?.Issue is not null)
                        {
                            Fix(fixMessage.Payload.Issue);
                        }

                        break;
                    }

                // A fix_many request without an issue list gets no reply; an empty list still gets
                // one.
                case StrConst.fix_many:
                    {
                        var fixManyMessage = JsonConvert.DeserializeObject<StyleProofreadingFixManyMessage>(jsonString, settings);
                        if (fixManyMessage?.Payload?.Issues is not null)
                        {
                            FixMany(fixManyMessage.Payload.Issues);
                        }

                        break;
                    }

                // A select request without an issue is ignored.
                case StrConst.select:
                    {
                        var selectMessage = JsonConvert.DeserializeObject<StyleProofreadingSelectMessage>(jsonString, settings);
                        if (selectMessage?.Payload?.Issue is not null)
                        {
                            Select(selectMessage.Payload.Issue);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Cancels and replaces the previous check's source, then captures the token locally so a
        /// later replacement of the field does not affect this run. Being async void, it returns to
        /// MessageReceived at its first await. Example: two check requests in quick succession
        /// cancel the first run's token; its cancellation check after CheckAsync throws, the
        /// exception is swallowed, and only the second run's result is sent.
        /// </summary>
        private async void Check(StyleProofreadingSettings settings)
        {
            _styleProofreadingCancellationTokenSource?.Cancel();
            _styleProofreadingCancellationTokenSource?.Dispose();
            _styleProofreadingCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _styleProofreadingCancellationTokenSource.Token;

            await ExceptionCatcher.RunAsync(
                StrConst.StyleProofreadingForm_Check校正処理,
                () => RunCheckAsync(settings, cancellationToken),
                true,
                false);
        }

        /// <summary>
        /// Same replace-and-capture pattern as Check, using the import source, so only the latest
        /// import can send its result.
        /// </summary>
        private async void ImportSettings()
        {
            _importSettingsCancellationTokenSource?.Cancel();
            _importSettingsCancellationTokenSource?.Dispose();
            _importSettingsCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _importSettingsCancellationTokenSource.Token;

            await ExceptionCatcher.RunAsync(
                StrConst.StyleProofreadingForm_ImportSettings校正設定取込,
                () => RunImportSettingsAsync(cancellationToken),
                true,
                false);
        }

        /// <summary>
        /// Reads the document OOXML synchronously, lets the service derive settings from it, and
        /// checks cancellation after the await so a superseded import sends nothing. Any other
        /// failure sends an import_settings reply whose payload carries only the error text and no
        /// settings.
        /// </summary>
        private async Task RunImportSettingsAsync(CancellationToken cancellationToken)
        {
            try
            {
                var ooxml = _documentOperationService.GetOOXML();
                var importedSettings = await _styleProofreadingService.ImportDocumentSettingsAsync(ooxml, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                var message = new
                {
                    type = StrConst.import_settings,
                    payload = new StyleProofreadingImportSettingsResult
                    {
                        Settings = NormalizeForForm(importedSettings),
                    },
                };
                SendMessage(JsonSerialize(message));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                var message = new
                {
                    type = StrConst.import_settings,
                    payload = new StyleProofreadingImportSettingsResult
                    {
                        Error = StrConst.StyleProofreadingForm_文書設定の取り込みに失敗しました,
                    },
                };
                SendMessage(JsonSerialize(message));
            }
        }

        /// <summary>
        /// The active renderer, when there is one, is re-rendered and awaited before the document
        /// is read. The OOXML and the runtime paragraphs from fields, footnotes and endnotes are
        /// then read, the OOXML is parsed, and everything goes to the service together with the
        /// virtual paragraphs. Cancellation is rechecked before sending, and other failures produce
        /// a check reply carrying only an error text.
        /// </summary>
        private async Task RunCheckAsync(StyleProofreadingSettings settings, CancellationToken cancellationToken)
        {
            try
            {
                var renderer = MellatiaRendererFactory.GetActiveRenderer();
                if (renderer is not null)
                {
                    await renderer.ReRenderTextAreaAsync(cancellationToken);
                }

                var ooxml = _documentOperationService.GetOOXML();
                var flatRuntimeParagraphs = GetParagraphs(_documentOperationService.GetDocument(), true, true, true);

                var parsedDocument = await _ooxmlParsedDocumentProvider.ParseWithRuntimeFallbackAsync(ooxml, cancellationToken);
                var result = await _styleProofreadingService.CheckAsync(
                    ooxml,
                    settings,
                    parsedDocument,
                    _documentDataService.VirtualParagraphs,
                    flatRuntimeParagraphs,
                    cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                var message = new { type = StrConst.check, payload = result };
                SendMessage(JsonSerialize(message));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                var message = new
                {
                    type = StrConst.check,
                    payload = new StyleProofreadingResult { Error = StrConst.StyleProofreadingForm_文章の校正に失敗しました },
                };
                SendMessage(JsonSerialize(message));
            }
        }

        /// <summary>
        /// The reply always carries the issue id, so the page can match it to the issue; the error
        /// field appears only when FixIssue throws.
        /// </summary>
        private void Fix(StyleProofreadingIssue issue)
        {
            try
            {
                _styleProofreadingService.FixIssue(_documentOperationService.GetDocument(), issue);
                var rawMessage = new { type = StrConst.fix, payload = new { issueId = issue.Id } };
                SendMessage(JsonSerialize(rawMessage));
            }
            catch (Exception)
            {
                var errorMessage = new
                {
                    type = StrConst.fix,
                    payload = new { issueId = issue.Id, error = StrConst.StyleProofreadingForm_修正候補を適用できませんでした },
                };
                SendMessage(JsonSerialize(errorMessage));
            }
        }

        /// <summary>
        /// Applies many fixes and reports which issue ids succeeded and which failed. An empty list
        /// replies at once with two empty lists and a null error, without touching the document.
        /// </summary>
        private void FixMany(IReadOnlyList<StyleProofreadingIssue> issues)
        {
            var succeededIds = new List<string>();
            var failedIds = new List<string>();
            var issueList = issues.ToList();

            if (issues.Count == 0)
            {
                SendFixManyMessage(succeededIds, failedIds, null);
                return;
            }

            // The custom undo record groups every fix in this batch into a single undo step. If
            // starting it throws, the fixes are still applied, just without grouping, and
            // EndCustomRecord is skipped because customRecordStarted stays false.
            Word.UndoRecord? undoRecord = null;
            var customRecordStarted = false;
            try
            {
                var document = _documentOperationService.GetDocument();
                undoRecord = document.Application.UndoRecord;
                try
                {
                    undoRecord.StartCustomRecord(StrConst.StyleProofreadingForm_校正一括修正);
                    customRecordStarted = true;
                }
                catch (Exception)
                {
                }

                // Each fix has its own try so one failing issue does not stop the rest. Example:
                // with three issues where only the second throws, ids one and three go to
                // succeededIds and id two to failedIds.
                foreach (var item in OrderIssuesForFix(issueList))
                {
                    try
                    {
                        _styleProofreadingService.FixIssue(document, item);
                        succeededIds.Add(item.Id);
                    }
                    catch (Exception)
                    {
                        failedIds.Add(item.Id);
                    }
                }
            }
            catch (Exception)
            {
                // Reached when something outside the per-issue tries throws, such as getting the
                // document; every issue not yet recorded is then marked failed. Example: if
                // GetDocument throws for three issues, all three ids end up in failedIds.
                failedIds.AddRange(issueList
                    .Select(static item => item.Id)
                    .Where(id => !succeededIds.Contains(id) && !failedIds.Contains(id)));
            }
            finally
            {
                // Ends the record only when one was started, so the grouped undo step is closed
                // even after a failure; errors from closing it are swallowed.
                if (customRecordStarted && undoRecord is not null)
                {
                    try
                    {
                        undoRecord.EndCustomRecord();
                    }
                    catch (Exception)
                    {
                        // Ignore error
                    }
                }
            }

            // The error text is set when at least one id failed, even if others succeeded.
            var error = failedIds.Count > 0 ? StrConst.StyleProofreadingForm_一部の修正候補を適用できませんでした : null;
            SendFixManyMessage(succeededIds, failedIds, error);
        }

        /// <summary>
        /// Sorts by Target descending, then by fix start and fix end descending, using FixStart and
        /// FixEnd when present and Start and End otherwise. Within one target, later positions are
        /// fixed first, so edits there do not shift the offsets of earlier issues still waiting.
        /// Example: issues at 10–12 and 40–45 in the same target are applied as 40–45 first, then
        /// 10–12.
        /// </summary>
        private static List<StyleProofreadingIssue> OrderIssuesForFix(IReadOnlyList<StyleProofreadingIssue> issues)
        {
            return issues
                .OrderByDescending(static issue => issue.Target)
                .ThenByDescending(static issue => issue.FixStart ?? issue.Start)
                .ThenByDescending(static issue => issue.FixEnd ?? issue.End)
                .ToList();
        }

        /// <summary>
        /// Property names come out camel-cased from JsonSerialize; a null error is written as a
        /// JSON null because the serializer keeps null values by default.
        /// </summary>
        private void SendFixManyMessage(List<string> succeededIds, List<string> failedIds, string? error)
        {
            var message = new
            {
                type = StrConst.fix_many,
                payload = new
                {
                    appliedIssueIds = succeededIds,
                    failedIssueIds = failedIds,
                    error,
                },
            };
            SendMessage(JsonSerialize(message));
        }

        /// <summary>
        /// Selects the issue's range in the document, then runs the selection-history callback if
        /// one is set. Any failure is swallowed and no reply is sent, and the callback runs only
        /// after a successful selection.
        /// </summary>
        private void Select(StyleProofreadingIssue issue)
        {
            try
            {
                _styleProofreadingService.SelectIssue(_documentOperationService.GetDocument(), issue);
                _selectionHistoryService.AfterNavigation?.Invoke();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one flat list from fields, then footnotes, then endnotes, in that order, each
        /// controlled by its flag. Main body paragraphs are not collected here.
        /// </summary>
        private static IReadOnlyList<StyleProofreadingRuntimeParagraph> GetParagraphs(
            Microsoft.Office.Interop.Word.Document document,
            bool includeFields,
            bool includeFootnotes,
            bool includeEndnotes)
        {
            var paragraphs = new List<StyleProofreadingRuntimeParagraph>();

            if (includeFields)
            {
                AppendFieldParagraphs(document, paragraphs);
            }

            if (includeFootnotes)
            {
                AppendFootnoteParagraphs(document, paragraphs);
            }

            if (includeEndnotes)
            {
                AppendEndnoteParagraphs(document, paragraphs);
            }

            return paragraphs;
        }

        /// <summary>
        /// Word collections are 1-based, and the count is read once before the loop. Only fields
        /// whose code text contains one of the three StrConst markers are kept, and their result
        /// paragraphs, not the field code, are appended under the fields target. A null code text
        /// is treated as empty.
        /// </summary>
        private static void AppendFieldParagraphs(Microsoft.Office.Interop.Word.Document document, List<StyleProofreadingRuntimeParagraph> paragraphs)
        {
            var fields = document.Fields;
            var fieldsCount = fields.Count;
            for (var fieldIndex = 1; fieldIndex <= fieldsCount; fieldIndex++)
            {
                var field = fields[fieldIndex];
                if (!ShouldSendFieldAsNormalText(field.Code.Text ?? string.Empty))
                {
                    continue;
                }

                AppendNoteParagraphs(field.Result.Paragraphs, StrConst.StyleProofreadingForm_fields, paragraphs, includeRuntimeTextRanges: true);
            }
        }

        /// <summary>
        /// Substring matches ignore case, so a marker anywhere in the field code counts.
        /// </summary>
        private static bool ShouldSendFieldAsNormalText(string code)
        {
            return code.IndexOf(StrConst.HYPERLINK, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   code.IndexOf(StrConst.REF, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   code.IndexOf(StrConst.PAGEREF, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Appends the paragraphs of each footnote's range under the footnotes target, in the order
        /// Word lists the footnotes.
        /// </summary>
        private static void AppendFootnoteParagraphs(Microsoft.Office.Interop.Word.Document document, List<StyleProofreadingRuntimeParagraph> paragraphs)
        {
            var footnotes = document.Footnotes;
            var footnotesCount = footnotes.Count;
            for (var index = 1; index <= footnotesCount; index++)
            {
                AppendNoteParagraphs(footnotes[index].Range.Paragraphs, StrConst.Footnotes, paragraphs, includeRuntimeTextRanges: true);
            }
        }

        /// <summary>
        /// Appends the paragraphs of each endnote's range under the endnotes target, in the order
        /// Word lists the endnotes.
        /// </summary>
        private static void AppendEndnoteParagraphs(Microsoft.Office.Interop.Word.Document document, List<StyleProofreadingRuntimeParagraph> paragraphs)
        {
            var endnotes = document.Endnotes;
            var endnotesCount = endnotes.Count;
            for (var index = 1; index <= endnotesCount; index++)
            {
                AppendNoteParagraphs(endnotes[index].Range.Paragraphs, StrConst.Endnotes, paragraphs, includeRuntimeTextRanges: true);
            }
        }

        /// <summary>
        /// Adds each paragraph of the collection as a runtime paragraph carrying its document start
        /// and end. Paragraphs whose text is empty or whitespace are skipped. A paragraph already
        /// in the list with the same target, start and end is skipped, so one paragraph reached
        /// through several fields is added once. That lookup scans the whole list for each
        /// paragraph.
        /// </summary>
        private static void AppendNoteParagraphs(
            Microsoft.Office.Interop.Word.Paragraphs noteParagraphs,
            string target,
            List<StyleProofreadingRuntimeParagraph> paragraphs,
            bool includeRuntimeTextRanges)
        {
            for (var paragraphIndex = 1; paragraphIndex <= noteParagraphs.Count; paragraphIndex++)
            {
                var range = noteParagraphs[paragraphIndex].Range;
                string text;
                List<StyleProofreadingRuntimeTextRange> textRanges;
                if (includeRuntimeTextRanges)
                {
                    textRanges = GetRuntimeTextRanges(range, out text);
                }
                else
                {
                    textRanges = new List<StyleProofreadingRuntimeTextRange>();
                    text = TrimTrailingParagraphMark(range.Text);
                }

                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                if (paragraphs.Any(paragraph => paragraph.Target == target &&
                                                paragraph.Start == range.Start &&
                                                paragraph.End == range.End))
                {
                    continue;
                }

                paragraphs.Add(new StyleProofreadingRuntimeParagraph
                {
                    Target = target,
                    Text = text,
                    Start = range.Start,
                    End = range.End,
                    UseRuntimeTextRanges = includeRuntimeTextRanges,
                    TextRanges = textRanges,
                });
            }
        }

        /// <summary>
        /// Builds the paragraph text one Word character at a time, skipping paragraph and cell
        /// marks, and records a document range for each kept character. The list gets one entry per
        /// kept Characters item, in the same order their text is appended. Start is pulled to End
        /// minus the text length when Word's range is wider than its text. Example: a range
        /// 100..103 holding one character gives Start 102 and End 103, while a range 100..101 keeps
        /// Start 100.
        /// </summary>
        private static List<StyleProofreadingRuntimeTextRange> GetRuntimeTextRanges(
            Microsoft.Office.Interop.Word.Range range,
            out string text)
        {
            var builder = new StringBuilder();
            var textRanges = new List<StyleProofreadingRuntimeTextRange>();
            var characters = range.Characters;
            for (var index = 1; index <= characters.Count; index++)
            {
                var characterRange = characters[index];
                var character = characterRange.Text ?? string.Empty;
                if (character == OoxmlMapper.ParagraphMark || character == OoxmlMapper.Cell)
                {
                    continue;
                }

                builder.Append(character);
                textRanges.Add(new StyleProofreadingRuntimeTextRange
                {
                    Start = Math.Max(characterRange.Start, characterRange.End - character.Length),
                    End = characterRange.End,
                });
            }

            text = builder.ToString();
            return textRanges;
        }

        /// <summary>
        /// Removes every trailing carriage return and bell character, which Word uses for paragraph
        /// ends and table cell ends; null becomes empty.
        /// </summary>
        private static string TrimTrailingParagraphMark(string? text)
        {
            return (text ?? string.Empty).TrimEnd('\r', '\a');
        }

        /// <summary>
        /// Sends the font list together with the normalized settings. Any failure, including
        /// reading fonts from Word, is swallowed and no read_settings reply is sent.
        /// </summary>
        private void SendFontNames(StyleProofreadingSettings settings)
        {
            try
            {
                var options = new StyleProofreadingOptions
                {
                    FontNames = GetInstalledFontNames(),
                    Settings = NormalizeForForm(settings),
                };
                var message = new { type = StrConst.read_settings, payload = options };
                SendMessage(JsonSerialize(message));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses defaults when nothing is stored, then normalizes font names before returning.
        /// </summary>
        private static StyleProofreadingSettings LoadStyleProofreadingSettings()
        {
            return NormalizeForForm(SettingsService.Instance.StyleProofreadingSettings ?? StyleProofreadingSettings.CreateDefault());
        }

        /// <summary>
        /// Normalizes before storing; because normalization works in place, the caller's object is
        /// changed too.
        /// </summary>
        private static void SaveStyleProofreadingSettings(StyleProofreadingSettings settings)
        {
            SettingsService.Instance.StyleProofreadingSettings = NormalizeForForm(settings);
        }

        private List<string> GetInstalledFontNames()
        {
            var fontNames = _documentOperationService.GetDocument().Application.FontNames;
            var familyCount = fontNames.Count;
            var installedFontNames = new List<string>();
            for (var index = 1; index <= familyCount; index++)
            {
                var fontName = fontNames[index];
                if (!string.IsNullOrWhiteSpace(fontName))
                {
                    installedFontNames.Add(NormalizeFontName(fontName));
                }
            }

            return installedFontNames
                .GroupBy(static fontName => NormalizeFontNameKey(fontName), StringComparer.OrdinalIgnoreCase)
                .Select(static group => group.First())
                .OrderBy(static fontName => fontName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Changes the given settings in place and returns the same instance. Body, Table, Footnote
        /// and Endnote must all be non-null, or the call throws.
        /// </summary>
        private static StyleProofreadingSettings NormalizeForForm(StyleProofreadingSettings settings)
        {
            NormalizeFontNames(settings.Body);
            NormalizeFontNames(settings.Table);
            NormalizeFontNames(settings.Footnote);
            NormalizeFontNames(settings.Endnote);
            return settings;
        }

        /// <summary>
        /// Normalizes both font names of one target's settings in place.
        /// </summary>
        private static void NormalizeFontNames(StyleProofreadingTargetSettings targetSettings)
        {
            targetSettings.JapaneseFontName = NormalizeNullableFontName(targetSettings.JapaneseFontName);
            targetSettings.AlphaNumericFontName = NormalizeNullableFontName(targetSettings.AlphaNumericFontName);
        }

        /// <summary>
        /// Turns a blank result into null, so an unset font is stored as null rather than as an
        /// empty string.
        /// </summary>
        private static string? NormalizeNullableFontName(string? fontName)
        {
            var normalized = NormalizeFontName(fontName);
            return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
        }

        private static string NormalizeFontNameKey(string? fontName)
        {
            if (fontName is null)
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(fontName))
            {
                return string.Empty;
            }

            var normalized = fontName.Normalize(NormalizationForm.FormKC).Trim();
            return normalized.StartsWith("@", StringComparison.Ordinal) ? normalized.Substring(1) : normalized;
        }

        /// <summary>
        /// Same as the key function but without NFKC, so the name shown to the page keeps its
        /// original characters; only one leading "@" is removed.
        /// </summary>
        private static string NormalizeFontName(string? fontName)
        {
            if (fontName is null)
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(fontName))
            {
                return string.Empty;
            }

            var normalized = fontName.Trim();
            return normalized.StartsWith("@", StringComparison.Ordinal) ? normalized.Substring(1) : normalized;
        }

        /// <summary>
        /// Every outgoing message goes through here. Camel-case naming leaves the anonymous types'
        /// lowercase names unchanged and turns the DTOs' PascalCase properties into camelCase, and
        /// the output is indented.
        /// </summary>
        private static string JsonSerialize(object obj)
        {
            var json = JsonConvert.SerializeObject(obj,
                new JsonSerializerSettings
                {
                    ContractResolver = new DefaultContractResolver
                    {
                        NamingStrategy = new CamelCaseNamingStrategy(),
                    },
                    Formatting = Formatting.Indented,
                });
            return json;
        }
    }
}

using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Lib;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Plugins.LintPlugin;
using Elsa.Services.NotationUnifyService;
using Elsa.Services.VirtualDocumentService;
using R3;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Plugins.NotationUnifyPlugin
{
    /// <summary>
    /// 対象表記のマッチ位置を表すクラス
    /// </summary>
    public class NotationUnifyMatchLocation
    {
        /// <summary>
        /// NotationUnifyMatchLocationクラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="paragraphIndex">段落のインデックスを表す整数</param>
        /// <param name="paragraphStart">段落の開始位置を表す整数</param>
        /// <param name="start">マッチしたテキストの開始位置を表す整数</param>
        /// <param name="end">マッチしたテキストの終了位置を表す整数</param>
        public NotationUnifyMatchLocation(int paragraphIndex, int paragraphStart, int start, int end)
        {
            // Values are stored as given with no check, so nothing here guarantees that End is at
            // least Start or that any position is non-negative.
            ParagraphIndex = paragraphIndex;
            ParagraphStart = paragraphStart;
            Start = start;
            End = end;
        }

        /// <summary>
        /// 段落のインデックスを取得または設定します。
        /// </summary>
        public int ParagraphIndex { get; set; }

        /// <summary>
        /// 段落の開始位置を取得または設定します。
        /// </summary>
        public int ParagraphStart { get; set; }

        /// <summary>
        /// 対象表記のマッチ部分の開始位置を取得または設定します。
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// 対象表記のマッチ部分の終了位置を取得または設定します。
        /// </summary>
        public int End { get; set; }
    }
    /// <summary>
    /// 対象表記の検証結果クラス
    /// </summary>
    public class NotationUnifyResult : ILintResult
    {
        /// <summary>
        /// NotationUnifyResultクラスの新しいインスタンスを初期化します。
        /// </summary>
        public NotationUnifyResult()
        {
            // Range starts with an empty list of offset ranges, so a result that is never filled
            // still has a non-null range.
            Range = new SplittedOffsetRange(new List<OffsetRange>());
            // Locations starts empty so matches can be appended without a null check. An empty
            // list means no occurrence has been recorded.
            Locations = new List<NotationUnifyMatchLocation>();
            // The text fields start empty rather than null, so they can be compared or
            // concatenated without null checks.
            Word = string.Empty;
            EntryId = string.Empty;
            From = string.Empty;
            To = string.Empty;
            Message = string.Empty;

        }

        /// <summary>
        ///  結果ID
        /// </summary>
        public string EntryId { get; set; }

        /// <summary>
        ///  誤表記
        /// </summary>
        public string From { get; set; }

        /// <summary>
        ///  正表記
        /// </summary>
        public string To { get; set; }

        /// <summary>
        ///  メッセージ
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///  対象表記が登場した段落と開始・終了位置
        /// </summary>
        public List<NotationUnifyMatchLocation> Locations { get; set; }

        /// <summary>
        ///  対象表記
        /// </summary>
        public string Word { get; set; }

        /// <summary>
        /// 検証が(対象範囲の分割によって)複数箇所ある場合の範囲
        /// </summary>
        public SplittedOffsetRange Range { get; set; }
    }

    /// <summary>
    /// Unifies notation by the rules registered (RegisterRulesAsync): on each update the
    /// paragraphs are checked in the rules' server session, and the occurrences of each rule's
    /// From are highlighted with a popover of what to write instead. Until rules are registered,
    /// and after the server reports them stale, there are no results. With a rule file store, the
    /// active files' rules are registered at start and whenever the store's rules change.
    /// </summary>
    public class NotationUnifyPlugin : IPlugin
    {
        private static readonly RenderParam NotationUnifyStyle = new(OverlayStyle.Highlight, Color.FromArgb(0x40, 0x0E, 0xA5, 0xE9));
        private static readonly ExceptionCatcher ExceptionCatcher = new();

        private readonly INotationUnifyService _notationUnifyService;
        private readonly VirtualDocumentService _documentDataService;
        private readonly Document _document;
        private readonly IDisposable? _rulesSubscription;
        private string? _serverSessionId;
        private Task _registration = Task.CompletedTask;

        public NotationUnifyPlugin(INotationUnifyService notationUnifyService, VirtualDocumentService documentDataService, Document document,
            INotationUnifyRuleFileStore? ruleFileStore = null)
        {
            _notationUnifyService = notationUnifyService;
            _documentDataService = documentDataService;
            _document = document;
            _rulesSubscription = ruleFileStore?.RulesRevision.Prepend(Unit.Default).Subscribe(_ =>
            {
                var previous = _registration;
                _registration = ExceptionCatcher.RunAsync(nameof(RegisterActiveRulesAsync), () => RegisterActiveRulesAsync(ruleFileStore, previous));
            });
        }

        public bool IsSlowPlugin => true;

        /// <summary>
        /// One result per rule that matched, with every place it matched.
        /// </summary>
        public IReadOnlyList<NotationUnifyResult> Results { get; private set; } = [];

        /// <summary>
        /// The status of the last check.
        /// </summary>
        public NotationUnifyCheckStatus? LastStatus { get; private set; }

        /// <summary>
        /// Registers the rules; later updates check against them. False when the server did not
        /// take them (the previous rules then stay).
        /// </summary>
        public async Task<bool> RegisterRulesAsync(NotationUnifyRegisterArgs args, CancellationToken cancellationToken)
        {
            var result = await _notationUnifyService.RegisterRulesAsync(args, cancellationToken).ConfigureAwait(false);
            if (result == null)
            {
                return false;
            }

            _serverSessionId = result.ServerSessionId;
            return true;
        }

        /// <summary>
        /// Registers the active files' rules once the registration before has ended, so the store's
        /// latest rules are the ones registered.
        /// </summary>
        private async Task RegisterActiveRulesAsync(INotationUnifyRuleFileStore ruleFileStore, Task previous)
        {
            await previous.ConfigureAwait(false);
            var rules = ruleFileStore.List().Where(file => file.Active)
                .SelectMany(file => file.Entries.Select((entry, index) => new NotationUnifyRegisterRulePayload($"{file.Id}:{index}", entry.From, entry.To, entry.Message)))
                .ToList();
            await RegisterRulesAsync(new NotationUnifyRegisterArgs(rules), CancellationToken.None).ConfigureAwait(false);
        }

        public async Task OnUpdate(CancellationToken token)
        {
            await _registration;
            var paragraphs = _documentDataService.VirtualParagraphs;
            var sessionId = _serverSessionId;
            if (paragraphs == null || sessionId == null || token.IsCancellationRequested)
            {
                return;
            }

            var texts = paragraphs.Select(p => p.RevisionAppliedText).ToArray();
            var response = await _notationUnifyService.NotationUnifyCheckAsync(new NotationUnifyCheckArgs(texts, sessionId), token).ConfigureAwait(false);
            if (response == null || response.Status == NotationUnifyCheckStatus.Cancelled)
            {
                return;
            }

            LastStatus = response.Status;
            if (response.Status == NotationUnifyCheckStatus.StaleRules)
            {
                _serverSessionId = null;
                Results = [];
                return;
            }

            if (response.Status != NotationUnifyCheckStatus.Success)
            {
                return;
            }

            Results = response.Matches
                .Where(m => m.Block >= 0 && m.Block < paragraphs.Count)
                .GroupBy(m => m.RuleId)
                .Select(group =>
                {
                    var first = group.First();
                    var result = new NotationUnifyResult { EntryId = group.Key, From = first.From, To = first.To, Message = first.Message, Word = first.From };
                    foreach (var match in group)
                    {
                        var paragraph = paragraphs[match.Block];
                        result.Locations.Add(new NotationUnifyMatchLocation(match.Block, paragraph.Start, match.Start, match.End));
                        result.Range.Ranges.AddRange(PluginDecorations.ToDocumentRanges(paragraph, match.Start, match.End));
                    }

                    return result;
                })
                .ToList();
        }

        public void OnSelectionChanged(SelectionSnapshot selection, bool mouseMove)
        {
        }

        public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange)
        {
            if (PluginDecorations.DocumentEnd(_document) is not { } documentEnd)
            {
                return [];
            }

            return Results
                .SelectMany(r => PluginDecorations.Create(_document, documentEnd, r.Range.Ranges, visibleOffsetRange,
                    PluginDecorations.TextPopover($"{r.From} → {r.To}", r.Message), NotationUnifyStyle))
                .ToList();
        }

        public void Dispose()
        {
            _rulesSubscription?.Dispose();
        }
    }
}

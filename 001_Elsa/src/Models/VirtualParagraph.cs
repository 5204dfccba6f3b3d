/*
 * Holds a cached snapshot of one paragraph: its raw text, a copy with hidden (null) spans
 * replaced, the text with deleted revisions removed, list numbering data, table-of-contents
 * membership and a RevisionParagraphMapping between the two coordinate systems. Instances built
 * from Word interop (FromRange, FromParagraph, UpdateByParagraph) all pass through UpdateByRange,
 * while those built from a parsed OOXML paragraph (FromParsedParagraph, MergedWith) never touch
 * Word. UpdateByRange must fill Text, nullReplacedText and NullRanges before
 * UpdateDeletedInfoFromDeletedTexts runs, because that step shifts deleted spans past NullRanges
 * and cuts them out of nullReplacedText. UpdateByParagraph, MergedWith and Clone return a new
 * instance with the same ID, while UpdateDeletedRevisionRanges changes this one in place;
 * RestoreRange later maps positions back through the mapping and NullRanges.
 */
using Elsa.Lib;
using Elsa.Word;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elsa.Models
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// 文書の段落情報のキャッシュ
    /// </summary>
    public class VirtualParagraph : IOffsetRange
    {
        /// <summary>
        /// 文書モデル
        /// </summary>
        private readonly IDocument document;

        /// <summary>
        /// ID
        /// </summary>
        public Ulid ID => _ID;

        /// <summary>
        /// 初期化済みであるか
        /// </summary>
        bool initialized;

        /// <summary>
        /// ID
        /// </summary>
        private readonly Ulid _ID;

        /// <summary>
        /// 空のRange一覧
        /// </summary>
        private static readonly IReadOnlyList<OffsetRange> EmptyOffsetRanges = Array.Empty<OffsetRange>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="doc">文書モデル</param>
        /// <param name="ulidFactory"></param>
        /// <param name="id">指定がなければ新しいIDを発行する</param>
        public VirtualParagraph(IDocument doc, IUlidFactory ulidFactory, Ulid? id = null)
        {
            // A given id is kept so that updated copies keep the identity of the paragraph they
            // replace; the factory is only called when no id is passed.
            _ID = id ?? ulidFactory.NewUlid();
            document = doc;
            NullRanges = new List<OffsetRange>();
        }

        /// <summary>
        /// ParaID
        /// </summary>
        public int ParaID { get; private set; }

        /// <summary>
        /// 文書ドキュメントにおける段落の範囲
        /// </summary>
        public OffsetRange DocumentRange => new OffsetRange(Start, End);

        /// <summary>
        /// 取得したタイミングの文書バージョン
        /// </summary>
        public int Version { get; private set; }

        /// <summary>
        /// Word文書テキストと完全一致する原本の段落の文書テキスト
        /// Revisionにより挿入要素のマッピングを行われていないもの
        /// もしNULLが含まれていた場合は別途NULL置き換えの再計算が行われている必要がある
        /// </summary>
        public string Text { get; private set; } = "";

        /// <summary>
        /// NULL文字をraw空白文字に置き換えたテキスト
        /// </summary>
        private string nullReplacedText { get; set; } = "";

        /// <summary>
        /// 文書提出データからAcceptした文字列から合成した段落.
        /// Revison適用前後の情報、NULL文字置き換えを解決した状態。
        /// ListStringを含まないので、段落番号の取得時は注意が必要.
        /// </summary>
        public string RevisionAppliedText { get; private set; } = string.Empty;

        /// <summary>
        /// 段落の文書テキストの方向
        /// </summary>
        public Services.OOXmlParserService.TextDirection? TextDirection { get; private set; }

        /// <summary>
        /// 番号の書式
        /// </summary>
        public Word.WdListType ListType { get; private set; }

        /// <summary>
        /// リストのレベルナンバー
        /// </summary>
        public int ListLevelNumber { get; private set; }

        /// <summary>
        /// リストの文字列
        /// </summary>
        public string ListString { get; private set; } = "";

        /// <summary>
        /// 番号の順番
        /// </summary>
        public int ListValue { get; private set; }

        /// <summary>
        /// Revision適用前後の位置の対応情報
        /// </summary>
        internal RevisionParagraphMapping? RevisionParagraphMapping { get; set; }

        /// <summary>
        /// Mapping内にある削除といれかわりを除外済み
        /// </summary>
        internal List<OffsetRange> NullRanges { get; set; } = [];

        /// <summary>
        /// リストの文字列+Textの結合結果
        /// </summary>
        public string TextWithListString => ListString + Text;

        /// <summary>
        /// 目次であるか
        /// </summary>
        public bool IsToc { get; private set; }

        /// <summary>
        /// 削除されたテキストの段落内情報
        /// </summary>
        public List<OOXmlDeletedText>? DeletedTexts { get; set; }

        /// <summary>
        /// 番号計算のスコープID
        /// </summary>
        public string NumberingScopeId { get; private set; } = asu.cfx.ez();

        /// <summary>
        /// 番号計算のスコープの種別
        /// </summary>
        public string NumberingScopeKind { get; private set; } = asu.cfx.ez();

        /// <summary>
        /// 番号計算のスコープのタイトル
        /// </summary>
        public string NumberingScopeTitle { get; private set; } = "";

        /// <summary>
        /// 文書テキストにおける段落の開始位置
        /// </summary>
        public int Start { get; internal set; }

        /// <summary>
        /// 文書テキストにおける段落の終了位置
        /// </summary>
        public int End { get; internal set; }

        /// <summary>
        /// 段落情報を更新する
        ///
        /// 注意点として、Word.Paragraphからデータを取得した場合の段落情報は文書提出したい場合には使ってはいけないことに注意
        /// </summary>
        /// <param name="paragraph"></param>
        /// <param name="deletedTexts"></param>
        /// <param name="version"></param>
        /// <param name="tocRanges">目次のRanges</param>
        /// <param name="ulidFactory"></param>
        /// <returns></returns>
        public (VirtualParagraph paragraph, List<OOXmlDeletedText>? newDeletedTexts) UpdateByParagraph(Word.Paragraph paragraph, List<OOXmlDeletedText>? deletedTexts, int version, List<OffsetRange>? tocRanges, IUlidFactory ulidFactory)
        {
            // The range is read once, and the same range object supplies Start, End and everything
            // UpdateByRange reads.
            var range = paragraph.Range;
            // The new instance keeps this ID. TextDirection is carried over because UpdateByRange
            // never sets it, while Text is recomputed there. The deleted-text argument is
            // evaluated against this old instance, so its own DeletedTexts win over the passed
            // list.
            return new VirtualParagraph(document, ulidFactory, ID)
            {
                Text = Text,
                TextDirection = this.TextDirection,
                ParaID = paragraph.ParaID,
                Version = version,
                Start = range.Start,
                End = range.End
            }.UpdateByRange(range, DeletedTexts ?? deletedTexts, tocRanges);//Intentionally adopt existance deletedText first because updated paragraph is not deleted paragraph.
        }

        /// <summary>
        /// Changes this instance and returns it. The order matters: Start and End, then the text
        /// fields and NullRanges, then the revision data that reads them, and last the list format.
        /// </summary>
        private (VirtualParagraph paragraph, List<OOXmlDeletedText>? newDeletedTexts) UpdateByRange(
            Word.Range WordRange, List<OOXmlDeletedText>? deletedTexts, List<OffsetRange>? tocRanges
        )
        {
            Start = WordRange.Start;
            End = WordRange.End;

            IsToc = false;
            // Only a real overlap marks the paragraph as part of the table of contents; a TOC
            // range that merely touches Start or End does not.
            if (ContainRangesPartialy(tocRanges, Start, End))
            {
                IsToc = true;
            }

            (var newText, var newNullReplacedText, var newNullRanges) = ResolveText(WordRange);

            Text = newText;
            nullReplacedText = newNullReplacedText;
            // The raw null ranges from the Word text are combined through OffsetRange.MergeRanges
            // before being stored.
            NullRanges = OffsetRange.MergeRanges(newNullRanges);

            // Must come after Text, nullReplacedText and NullRanges are set above, because the
            // revision-applied text is cut from nullReplacedText using ranges shifted by
            // NullRanges.
            UpdateDeletedInfoFromDeletedTexts(DeletedTexts ?? deletedTexts);

            // List data comes straight from Word's ListFormat for this range.
            ListType = WordRange.ListFormat.ListType;
            ListLevelNumber = WordRange.ListFormat.ListLevelNumber;
            ListString = WordRange.ListFormat.ListString;
            ListValue = WordRange.ListFormat.ListValue;

            initialized = true;
            // Returns the deleted-text list that was actually used, preferring the one already
            // stored on the instance.
            return (this, DeletedTexts ?? deletedTexts);
        }

        /// <summary>
        /// 削除済みRevision範囲情報を更新する
        /// </summary>
        /// <param name="deletedTexts">消去されたテキストの段落での範囲情報, DeletedTextの取得が困難な際はNULLを許容</param>
        /// <param name="version"></param>
        /// <param name="tocRanges">目次のRanges</param>
        /// <returns>情報の更新が行われていればTrue</returns>
        public bool UpdateDeletedRevisionRanges(List<OOXmlDeletedText> deletedTexts, int version, List<OffsetRange>? tocRanges)
        {
            // When this instance already holds DeletedTexts, the argument is ignored. Version is
            // bumped and the paragraph is re-read from the document only when the revision-applied
            // text changed.
            var isUpdated = UpdateDeletedInfoFromDeletedTexts(DeletedTexts ?? deletedTexts);
            if (isUpdated)
            {
                Version = version;
                // 段落情報が更新されていれば文書情報も更新
                UpdateByRange(document.Range(Start, End), DeletedTexts ?? deletedTexts, tocRanges);
            }
            return isUpdated;
        }

        /// <summary>
        /// DeltedTextから段落情報を更新する
        /// </summary>
        /// <param name="deletedTexts"></param>
        /// <returns></returns>
        private bool UpdateDeletedInfoFromDeletedTexts(
            List<OOXmlDeletedText>? deletedTexts
        )
        {
            // Without text there is nothing to cut, so the paragraph is reported as unchanged.
            if (Text is null) { return false; }
            // Sorted copy of NullRanges, so the stored list is not reordered.
            var nullRanges = GetNullRanges(this.NullRanges);

            // 削除済みテキストによりこのParagraphが保持する文字列情報が更新される可能性がある
            var currentDeletedTexts = GetShiftedDeletedTexts(deletedTexts, nullRanges);

            // The mapping covers the paragraph's Start..End span in document positions.
            var newMapping = RevisionParagraphMapping.FromDeletedTexts(currentDeletedTexts, Start, End);

            // 段落情報に変化がなければ、文書の更新はスキップ
            if (newMapping.Equals(RevisionParagraphMapping))
            {
                return false;
            }
            var oldRevisionAppliedText = RevisionAppliedText;
            RevisionParagraphMapping = newMapping;
            // Starts as a copy of the null-replaced text; the deleted spans are cut from this
            // local string and nullReplacedText itself is left intact.
            var oldRevisionAppliedNullReplacedText = nullReplacedText;


            // Deleted spans are removed from the end backwards so earlier indices stay valid.
            // Example: in "abcdefghij", removing 7..9 first gives "abcdefgj", then removing 2..4
            // gives "abefgj"; in the other order the second removal would land on shifted
            // characters.
            currentDeletedTexts.Sort((d1, d2) => d2.Range.End.CompareTo(d1.Range.End));
            foreach (var deletedText in currentDeletedTexts)
            {
                var range = deletedText.Range;
                var rangeLength = range.End - range.Start;
                // A range whose End is past the text length is left in place, so
                // Remove is never called with an End past the text.
                if (oldRevisionAppliedNullReplacedText.Length >= range.End)
                {
                    // Ranges are used directly as string indices into the paragraph's
                    // null-replaced text.
                    oldRevisionAppliedNullReplacedText = oldRevisionAppliedNullReplacedText.Remove(range.Start, rangeLength);
                }
            }
            // The null marker is replaced as in SubstringWithNullReplacedText, and trailing '\a'
            // and '\r' characters, Word's end-of-cell and paragraph marks, are trimmed.
            RevisionAppliedText = oldRevisionAppliedNullReplacedText
                .Replace(asu.cfx.aaj(), asu.cfx.Cf())
                .TrimEnd('\a', '\r');

            // 文字列が変化していれば、更新の必要あり
            return oldRevisionAppliedText != RevisionAppliedText;
        }

        /// <summary>
        /// Wordから取得する段落情報は複雑なので、一箇所にその処理を集める
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        private static (string text, string nullReplacedText, List<OffsetRange> nullRanges) ResolveText(Word.Range range)
        {
            // Text, null-replaced text and the raw null ranges are all produced by
            // NullReplacedTextBuilder from the Word range.
            return NullReplacedTextBuilder.ResolveText(range);
        }

        /// <summary>
        /// 部分的にでもRangeが含まれているか
        /// </summary>
        /// <param name="offsetRanges"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private static bool ContainRangesPartialy(List<OffsetRange>? offsetRanges, int start, int end)
        {
            if (offsetRanges == null || offsetRanges.Count == 0) return false;
            for (var i = 0; i < offsetRanges.Count; i++)
            {
                var offsetRange = offsetRanges[i];
                // Ranges are treated as half-open: a TOC range is skipped when it is disjoint or
                // only touches. Example: paragraph 10..20 with TOC 20..30 is skipped, while TOC
                // 15..25 returns true.
                if ((end == offsetRange.Start || start == offsetRange.End)
                    || (start >= offsetRange.End || offsetRange.Start >= end))
                {
                    continue;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a shared empty list for null or empty input, otherwise a new list sorted by
        /// Start.
        /// </summary>
        internal static IReadOnlyList<OffsetRange> GetNullRanges(List<OffsetRange>? offsetRanges)
        {
            if (offsetRanges == null || offsetRanges.Count == 0)
            {
                return EmptyOffsetRanges;
            }

            var ranges = new List<OffsetRange>(offsetRanges);
            ranges.Sort((a, b) => a.Start.CompareTo(b.Start));
            return ranges;
        }

        /// <summary>
        /// Each deleted range is passed through Shift once per null range in list order, which
        /// relies on the ascending order GetNullRanges provides. New OOXmlDeletedText objects are
        /// built, so the input list and its items are not modified.
        /// </summary>
        internal static List<OOXmlDeletedText> GetShiftedDeletedTexts(List<OOXmlDeletedText>? deletedTexts, IReadOnlyList<OffsetRange> nullRanges)
        {
            if (deletedTexts == null || deletedTexts.Count == 0)
            {
                return new List<OOXmlDeletedText>();
            }

            var shifted = new List<OOXmlDeletedText>(deletedTexts.Count);
            for (var i = 0; i < deletedTexts.Count; i++)
            {
                var deletedText = deletedTexts[i];
                var shiftedRange = deletedText.Range;
                for (var j = 0; j < nullRanges.Count; j++)
                {
                    shiftedRange = shiftedRange.Shift(nullRanges[j]);
                }

                shifted.Add(new OOXmlDeletedText
                {
                    Range = shiftedRange,
                    Text = deletedText.Text
                });
            }
            return shifted;
        }

        /// <summary>
        /// 文書テキスト中の与えられたRangeを段落を適切に修正して戻す
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public SplittedOffsetRange RestoreRange(OffsetRange range)
        {
            // RevisionParagraphMapping must have been set before this is called. Each piece of the
            // restored range is then shifted through NullRanges in turn, and the pieces are
            // replaced in place in the returned list.
            var restored = RevisionParagraphMapping!.RestoreRange(range);
            for (var i = 0; i < restored.Ranges.Count; i++)
            {
                foreach (var nullRange in NullRanges)
                {
                    restored.Ranges[i] = restored.Ranges[i].Shift(nullRange);
                } 
            }
            return restored;
        }

        /// <summary>
        /// 原本テキスト(NULL文字が含まれない)から指定した位置・長さで置換後テキストから部分文字列を取得する
        /// 提出差分表示用に、原本テキスト座標を使用して置換後テキストを取得する
        /// </summary>
        /// <param name="start">原本テキストでの開始位置</param>
        /// <param name="length">取得する長さ</param>
        /// <returns>置換後テキストの部分文字列</returns>
        public string SubstringWithNullReplacedText(int start, int length)
        {
            // A start outside the text yields an empty string, and the length is clamped to the
            // text end. Example: on a 10-character text, start 7 with length 5 returns characters
            // 7..9; a zero or negative length returns an empty string.
            if (start < 0 || start >= nullReplacedText.Length)
            {
                return string.Empty;
            }
            var safeLength = Math.Min(length, nullReplacedText.Length - start);
            if (safeLength <= 0)
            {
                return string.Empty;
            }
            return nullReplacedText.Substring(start, safeLength).Replace(asu.cfx.aaj(), asu.cfx.Cf());
        }

        public static VirtualParagraph FromRange(
            IDocument doc,
            Word.Range range,
            IUlidFactory ulidFactory,
            List<OOXmlDeletedText>? deletedTexts,
            List<OffsetRange>? tocRanges,
            int paraId,
            int version)
        {
            // ParaID comes from the caller because a bare Word range carries none.
            var paragraph = new VirtualParagraph(doc, ulidFactory)
            {
                Start = range.Start,
                End = range.End,
                ParaID = paraId,
                Version = version
            };
            // The returned tuple is not needed because UpdateByRange fills this same instance.
            paragraph.UpdateByRange(range, deletedTexts, tocRanges);
            return paragraph;
        }

        public static VirtualParagraph FromParagraph(
            IDocument doc,
            Word.Paragraph paragraph,
            IUlidFactory ulidFactory,
            List<OOXmlDeletedText>? deletedTexts,
            List<OffsetRange>? tocRanges,
            int version)
        {
            var range = paragraph.Range;
            // Unlike FromRange, ParaID is taken from the Word paragraph itself.
            var paragraphIncetance = new VirtualParagraph(doc, ulidFactory)
            {
                ParaID = paragraph.ParaID,
                Start = range.Start,
                End = range.End,
                Version = version
            };
            paragraphIncetance.UpdateByRange(range, deletedTexts, tocRanges);
            return paragraphIncetance;
        }

        public VirtualParagraph Clone(IUlidFactory ulidFactory)
        {
            // The copy keeps the same ID and shares the RevisionParagraphMapping object;
            // DeletedTexts is not set, so the clone starts with none.
            var cloned = new VirtualParagraph(document, ulidFactory, ID)
            {
                ParaID = ParaID,
                Version = Version,
                Text = Text,
                TextDirection = TextDirection,
                nullReplacedText = nullReplacedText,
                RevisionAppliedText = RevisionAppliedText,
                ListType = ListType,
                ListLevelNumber = ListLevelNumber,
                ListString = ListString,
                ListValue = ListValue,
                RevisionParagraphMapping = RevisionParagraphMapping,
                IsToc = IsToc,
                NumberingScopeId = NumberingScopeId,
                NumberingScopeKind = NumberingScopeKind,
                NumberingScopeTitle = NumberingScopeTitle,
                Start = Start,
                End = End,
                initialized = initialized,
            };
            // NullRanges gets its own list so later edits on the clone do not reach the original.
            cloned.NullRanges = NullRanges?.ToList() ?? new List<OffsetRange>();
            return cloned;
        }

        /// <summary>
        /// OOXmlParagraph から VirtualParagraph を構築する。
        /// </summary>
        public static VirtualParagraph FromParsedParagraph(
            IDocument doc,
            IUlidFactory ulidFactory,
            Services.OOXmlParserService.OOXmlParagraph parsed,
            int version,
            Ulid? id = null,
            List<OffsetRange>? tocRanges = null)
        {
            // Parsed deleted texts become new OOXmlDeletedText items with null text replaced by an
            // empty string; the list is never null.
            var deletedTexts = parsed.DeletedTexts?
                .Select(d => new OOXmlDeletedText
                {
                    Range = d.Range,
                    Text = d.Text ?? string.Empty
                }).ToList() ?? new List<OOXmlDeletedText>();

            // Hidden ranges from the parser serve as NullRanges, sorted and merged.
            var nullRanges = BuildNullRangesFromParsed(parsed.HiddenRanges?.ToList());

            var paragraph = new VirtualParagraph(doc, ulidFactory, id)
            {
                ParaID = parsed.ParaId ?? 0,
                Version = version,
                Start = parsed.Start,
                End = parsed.End,
                Text = parsed.Text ?? string.Empty,
                RevisionAppliedText = parsed.RevisionAppliedText ?? string.Empty,
                TextDirection = parsed.TextDirection,
                NumberingScopeId = string.IsNullOrEmpty(parsed.NumberingScope.Id)
                    ? asu.cfx.ez()
                    : parsed.NumberingScope.Id,
                NumberingScopeKind = string.IsNullOrEmpty(parsed.NumberingScope.Kind)
                    ? asu.cfx.ez()
                    : parsed.NumberingScope.Kind,
                NumberingScopeTitle = parsed.NumberingScope.Title ?? string.Empty,
                ListString = parsed.AcceptedNumberingText
                    ?? parsed.NumberingText
                    ?? string.Empty,
                NullRanges = nullRanges,
                DeletedTexts = deletedTexts,
            };

            // tocRanges から IsToc 判定
            if (tocRanges != null && tocRanges.Any(r => r.Intersects(new OffsetRange(paragraph.Start, paragraph.End))))
            {
                paragraph.IsToc = true;
            }

            // nullReplacedText の再計算
            paragraph.nullReplacedText = NullReplacedTextBuilder.BuildNullReplacedText(
                paragraph.Text, paragraph.NullRanges);

            // ListType 推定
            if (string.IsNullOrEmpty(paragraph.ListString))
            {
                paragraph.ListType = Word.WdListType.wdListNoNumbering;
                paragraph.ListLevelNumber = 0;
                paragraph.ListValue = 0;
            }
            else
            {
                paragraph.ListType = Word.WdListType.wdListSimpleNumbering;
                paragraph.ListLevelNumber = parsed.ListLevelNumber.HasValue
                    ? parsed.ListLevelNumber.Value + 1
                    : 1;
                paragraph.ListValue = parsed.ListValue.HasValue
                    ? parsed.ListValue.Value
                    : (parsed.NumberingDetection?.Number ?? ExtractLeadingNumber(paragraph.ListString) ?? 0);
            }

            // RevisionParagraphMapping の構築
            if (paragraph.End > paragraph.Start)
            {
                // For an empty or inverted span the mapping stays null.
                paragraph.RevisionParagraphMapping = RevisionParagraphMapping.FromDeletedTexts(
                    deletedTexts, paragraph.Start, paragraph.End);
            }

            return paragraph;
        }

        /// <summary>
        /// ListString 等から先頭の数値（0-9 の連続）を抽出する。
        /// </summary>
        private static int? ExtractLeadingNumber(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            int number = 0;
            bool hasDigits = false;
            foreach (var c in value)
            {
                if (c >= '0' && c <= '9')
                {
                    hasDigits = true;
                    number = (number * 10) + (c - '0');
                }
                else if (hasDigits)
                {
                    break;
                }
            }

            return hasDigits ? number : null;
        }

        /// <summary>
        /// Copies the input so the caller's list is not reordered; null input yields an empty list
        /// passed through MergeRanges.
        /// </summary>
        private static List<OffsetRange> BuildNullRangesFromParsed(List<OffsetRange>? nullRanges)
        {
            var ranges = new List<OffsetRange>();
            if (nullRanges != null)
            {
                ranges.AddRange(nullRanges);
            }
            ranges.Sort((a, b) => a.Start.CompareTo(b.Start));
            return OffsetRange.MergeRanges(ranges);
        }

        /// <summary>
        /// 対象要素を同じparaidであればマージする
        /// </summary>
        public bool TryMergedWith(Services.OOXmlParserService.OOXmlDocument parsed, int version, out VirtualParagraph merged)
        {
            // merged stays this instance whenever false is returned: when Paragraphs is null or
            // the selected paragraph has no ParaId.
            merged = this;
            if (parsed.Paragraphs == null) return false;
            var parsedParagraph = parsed.Paragraphs.FirstOrDefault(p => ParaIdEquals(p));
            if (!parsedParagraph.ParaId.HasValue) return false;

            merged = this.MergedWith(parsedParagraph, version);
            return true;
        }

        /// <summary>
        /// OOXmlParagraph を適用した新しいインスタンスを返す
        /// </summary>
        /// <param name="parsed">生成元の OOXmlParagraph</param>
        /// <param name="version">更新後の文書バージョン</param>
        /// <returns>適用済みの新しい VirtualParagraph</returns>
        public VirtualParagraph MergedWith(Services.OOXmlParserService.OOXmlParagraph parsed, int version)
        {
            // A parsed paragraph with a different ParaId leaves this instance unchanged, while one
            // with no ParaId is still merged.
            if (parsed.ParaId.HasValue)
            {
                if (parsed.ParaId.Value != this.ParaID)
                {
                    return this;
                }
            }

            // Clone keeps this ID, so the fresh factory is not asked for a new one.
            var updated = this.Clone(new UlidFactory());

            // テキストフィールドの上書き
            if (parsed.Text is not null)
                updated.Text = parsed.Text;
            if (parsed.RevisionAppliedText is not null)
                updated.RevisionAppliedText = parsed.RevisionAppliedText;
            if (parsed.TextDirection.HasValue)
                updated.TextDirection = parsed.TextDirection;
            if (parsed.HiddenRanges is not null)
                updated.NullRanges = BuildNullRangesFromParsed(parsed.HiddenRanges?.ToList());

            // 派生フィールドの再計算
            if (updated.Text is not null)
            {
                // Recomputed because either Text or NullRanges may have just changed.
                updated.nullReplacedText = NullReplacedTextBuilder.BuildNullReplacedText(
                    updated.Text, updated.NullRanges);
            }

            // DeletedText関連の再計算
            var mergedDeletedTexts = parsed.DeletedTexts?.Select(d => new OOXmlDeletedText
            {
                Range = d.Range,
                Text = d.Text ?? string.Empty
            }).ToList() ?? new List<OOXmlDeletedText>();

            // For an empty or inverted span the mapping copied by Clone is kept.
            if (updated.End > updated.Start)
            {
                updated.RevisionParagraphMapping = RevisionParagraphMapping.FromDeletedTexts(
                    mergedDeletedTexts, updated.Start, updated.End);
            }

            updated.Version = version;
            return updated;
        }

        private bool ParaIdEquals(Services.OOXmlParserService.OOXmlParagraph p)
        {
            // A parsed paragraph without a ParaId never matches.
            if (!p.ParaId.HasValue) return false;
            return p.ParaId.Value == this.ParaID;
        }
    }
}

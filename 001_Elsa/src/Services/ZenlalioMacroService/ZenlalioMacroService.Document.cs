using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;

namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// The macros that work over the document: finalize, article-number repair, line-break removal,
/// format tracking, post-numbering and contract indent settings.
/// </summary>
public sealed partial class ZenlalioMacroService
{
    /// <summary>
    /// Text in 【】 brackets (drafting notes), brackets included, within one paragraph.
    /// </summary>
    private static readonly Regex BracketedText = new("【[^【】\r]*】");

    private static readonly Regex ArticleNumber = new("第([0-9０-９]+)条");

    private static readonly Regex ReferenceNumber = new("(?<=第)[0-9０-９]+(?=[条項号])");

    /// <summary>
    /// Revision kinds that change formatting only.
    /// </summary>
    private static readonly HashSet<WdRevisionType> FormattingRevisions = new()
    {
        WdRevisionType.wdRevisionProperty,
        WdRevisionType.wdRevisionParagraphNumber,
        WdRevisionType.wdRevisionStyle,
        WdRevisionType.wdRevisionParagraphProperty,
        WdRevisionType.wdRevisionTableProperty,
        WdRevisionType.wdRevisionSectionProperty,
        WdRevisionType.wdRevisionStyleDefinition,
    };

    /// <summary>
    /// Cleans the document up for its final version, step by step as the request asks: accepts all
    /// revisions or those of the kinds chosen, deletes the comments, clears highlighting and
    /// shading, deletes text in 【】 and every occurrence of each phrase given (with
    /// DeleteCustomStrings), and updates the fields last.
    /// </summary>
    public void FinalizeDocument(Application application, FinalizeSettingsRequest request)
    {
        var phrases = new[] { request.DeleteText1, request.DeleteText2, request.DeleteText3, request.DeleteText4, request.DeleteText5, request.DeleteText6 }
            .Where(p => !string.IsNullOrEmpty(p)).ToList();
        Edit(application, "確定_設定", document =>
        {
            if (request.AcceptAllRevisions)
            {
                document.Revisions.AcceptAll();
            }
            else if (request.AcceptFormattingRevisions || request.AcceptInsertions || request.AcceptDeletions)
            {
                var chosen = document.Revisions.Cast<Revision>().Where(revision =>
                    (request.AcceptFormattingRevisions && FormattingRevisions.Contains(revision.Type))
                    || (request.AcceptInsertions && revision.Type == WdRevisionType.wdRevisionInsert)
                    || (request.AcceptDeletions && revision.Type == WdRevisionType.wdRevisionDelete)).ToList();
                foreach (var revision in chosen)
                {
                    revision.Accept();
                }
            }

            if (request.DeleteComments && document.Comments.Count > 0)
            {
                document.DeleteAllComments();
            }

            if (request.ClearHighlights)
            {
                document.Content.HighlightColorIndex = WdColorIndex.wdNoHighlight;
            }

            if (request.ClearShading)
            {
                document.Content.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
            }

            if (request.DeleteBracketedText)
            {
                ReplaceMatches(document, document.Content, BracketedText, _ => string.Empty);
            }

            if (request.DeleteCustomStrings)
            {
                foreach (var phrase in phrases)
                {
                    ReplaceMatches(document, document.Content, new Regex(Regex.Escape(phrase!)), _ => string.Empty);
                }
            }

            if (request.UpdateFields)
            {
                document.Fields.Update();
            }
        });
    }

    /// <summary>
    /// Shifts every article number 第N条 from ArticleFrom to ArticleTo (blank: no upper bound) by
    /// ShiftCount, up the numbers with ShiftDown, down otherwise; headings and references alike,
    /// each keeping its digits' width. Unreadable numbers, or a shift below article 1, throw.
    /// </summary>
    public void RepairArticleNumbers(Application application, ArticleNumberRepairRequest request)
    {
        var from = ParseWholeNumber(request.ArticleFrom, "開始条");
        var to = string.IsNullOrWhiteSpace(request.ArticleTo) ? int.MaxValue : ParseWholeNumber(request.ArticleTo, "終了条");
        var shift = ParseWholeNumber(request.ShiftCount, "ずらす数") * (request.ShiftDown ? 1 : -1);
        if (!request.ShiftDown && from + shift < 1)
        {
            throw new ArgumentException("条番号が 1 より小さくなります。");
        }

        Edit(application, "条番号修正", document => ReplaceMatches(document, document.Content, ArticleNumber, match =>
        {
            var digits = match.Groups[1].Value;
            var number = int.Parse(NarrowDigits(digits), CultureInfo.InvariantCulture);
            if (number < from || number > to)
            {
                return match.Value;
            }

            var shifted = (number + shift).ToString(CultureInfo.InvariantCulture);
            return "第" + (digits == NarrowDigits(digits) ? shifted : WideDigits(shifted)) + "条";
        }));
    }

    private static int ParseWholeNumber(string? input, string name)
    {
        var text = (input ?? string.Empty).Normalize(NormalizationForm.FormKC).Trim();
        if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var value) || value < 1)
        {
            throw new FormatException($"{name}「{input}」を 1 以上の整数として読み取れません。");
        }

        return value;
    }

    /// <summary>
    /// Joins the selected lines: deletes the paragraph marks and line breaks inside the selection
    /// (a paragraph mark ending it stays). False when there was none.
    /// </summary>
    public bool DeleteLineBreaksInSelection(Application application)
    {
        var selection = application.Selection.Range;
        var text = selection.Text ?? string.Empty;
        var inside = text.EndsWith("\r", StringComparison.Ordinal) ? text.Length - 1 : text.Length;
        if (text.Take(inside).All(c => c != '\r' && c != '\v'))
        {
            return false;
        }

        var breaks = new Regex("[\r\v]");
        Edit(application, "改行削除", document =>
        {
            var within = document.Range(selection.Start, selection.Start + inside);
            ReplaceMatches(document, within, breaks, _ => string.Empty);
        });
        return true;
    }

    /// <summary>
    /// Stops tracking formatting changes while revisions are tracked.
    /// </summary>
    public void DisableTrackFormatting(Application application)
    {
        application.ActiveDocument.TrackFormatting = false;
    }

    /// <summary>
    /// Tidies the document (or the selected paragraphs) after numbering: sets the Normal style's
    /// fonts back (Century, the chosen Japanese font, 10.5 pt, no indent), gives each paragraph
    /// with a rank mark its rank style and every other one the body style 本文_明朝 or
    /// 本文_ゴシック, turns line numbers on and puts a page number in the footer, each only when
    /// asked.
    /// </summary>
    public void ApplyPostNumberingSettings(Application application, PostNumberingSettingsRequest request, bool useThreeCharRank)
    {
        var japaneseFont = request.FontKind == ZenlalioFontKind.Gothic ? GothicFont : MinchoFont;
        Edit(application, "甲乙ナンバリング", document =>
        {
            if (request.NormalizeNormalStyle)
            {
                var normal = document.Styles[WdBuiltinStyle.wdStyleNormal];
                normal.Font.Name = WesternFont;
                normal.Font.NameFarEast = japaneseFont;
                normal.Font.Size = 10.5f;
                normal.ParagraphFormat.CharacterUnitLeftIndent = 0;
                normal.ParagraphFormat.CharacterUnitFirstLineIndent = 0;
            }

            if (request.ConvertToBodyStyles)
            {
                ConfigureRankStyles(document, useThreeCharRank);
                var bodyName = request.FontKind == ZenlalioFontKind.Gothic ? "本文_ゴシック" : "本文_明朝";
                EnsureStyle(document, bodyName).Font.NameFarEast = japaneseFont;
                var paragraphs = request.UseSelectionRange ? application.Selection.Paragraphs : document.Paragraphs;
                foreach (var range in ParagraphRanges(paragraphs))
                {
                    SetStyle(range, ReadRankMark(range.Text) is { } mark ? RankStyleName(mark.Rank) : bodyName);
                }
            }

            foreach (Section section in document.Sections)
            {
                if (request.EnableLineNumbers)
                {
                    section.PageSetup.LineNumbering.Active = -1;
                }

                if (request.AddPageNumberToFooter)
                {
                    var pageNumbers = section.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].PageNumbers;
                    if (pageNumbers.Count == 0)
                    {
                        pageNumbers.Add(WdPageNumberAlignment.wdAlignPageNumberCenter, true);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Lays the contract out: each paragraph with a rank mark gets its rank's hanging indent (as
    /// wide as its mark), each paragraph after it without one lines up with its text; the whole
    /// document takes the font size and fonts chosen (blank size, None and Default change
    /// nothing); and the digits of 第N条/項/号 become full-width, or half-width when that is off.
    /// An unreadable size, or Custom without a font name, throws.
    /// </summary>
    public void ApplyContractIndentSettings(Application application, ContractIndentSettingsRequest request)
    {
        float? size = null;
        if (!string.IsNullOrWhiteSpace(request.FontSize))
        {
            var text = request.FontSize!.Normalize(NormalizationForm.FormKC).Trim();
            if (!float.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var points) || points < 1 || points > 1638)
            {
                throw new FormatException($"文字サイズ「{request.FontSize}」を読み取れません。");
            }

            size = points;
        }

        var japaneseFont = request.JapaneseFontKind switch
        {
            ZenlalioContractJapaneseFontKind.Minchou => MinchoFont,
            ZenlalioContractJapaneseFontKind.PMincho => "ＭＳ Ｐ明朝",
            ZenlalioContractJapaneseFontKind.Gothic => GothicFont,
            ZenlalioContractJapaneseFontKind.Custom when !string.IsNullOrWhiteSpace(request.CustomJapaneseFontName) => request.CustomJapaneseFontName!.Trim(),
            ZenlalioContractJapaneseFontKind.Custom => throw new ArgumentException("和文フォント名を入力してください。"),
            _ => null,
        };
        var westernFont = request.WesternFontKind == ZenlalioContractWesternFontKind.Century ? WesternFont : null;

        Edit(application, "契約書インデント", document =>
        {
            (float Left, float FirstLine)? current = null;
            foreach (var range in ParagraphRanges(document.Paragraphs))
            {
                var mark = ReadRankMark(range.Text);
                if (mark is { } found)
                {
                    var layout = RankLayout(found.Rank, found.Text);
                    range.ParagraphFormat.CharacterUnitLeftIndent = layout.Left;
                    range.ParagraphFormat.CharacterUnitFirstLineIndent = layout.FirstLine;
                    current = layout;
                }
                else if (current is { } above)
                {
                    range.ParagraphFormat.CharacterUnitLeftIndent = above.Left;
                    range.ParagraphFormat.CharacterUnitFirstLineIndent = 0;
                }
            }

            var content = document.Content;
            if (size is { } points)
            {
                content.Font.Size = points;
            }

            if (japaneseFont != null)
            {
                content.Font.NameFarEast = japaneseFont;
            }

            if (westernFont != null)
            {
                content.Font.Name = westernFont;
            }

            ReplaceMatches(document, document.Content, ReferenceNumber,
                match => request.UseFullWidthReferenceNumbers ? WideDigits(NarrowDigits(match.Value)) : NarrowDigits(match.Value));
        });
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using Elsa.Services.OOXmlParserService;
namespace Elsa.Services.StyleProofreading;

using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// Finds text whose font or size is not the one the settings ask for its part of the document
/// (body, tables, footnotes, endnotes): Japanese text against the Japanese font, letters and
/// digits against the alphanumeric font, both against the size. A setting left null is not
/// checked. Each finding names the article (条) it lies in; fixing it sets the expected font or
/// size on its range in the live document.
/// </summary>
public sealed class StyleProofreadingService : IStyleProofreadingService
{
    public const string Body = "Body";
    public const string Table = "Table";
    public const string Footnotes = "Footnotes";
    public const string Endnotes = "Endnotes";

    public const string FontKind = "font";
    public const string FontSizeKind = "fontSize";
    public const string JapaneseScript = "japanese";
    public const string AlphaNumericScript = "alphaNumeric";
    public const string InsertedRevision = "insert";

    private static readonly Dictionary<string, string> TargetLabels = new()
    {
        [Body] = "本文",
        [Table] = "表",
        [Footnotes] = "脚注",
        [Endnotes] = "文末脚注",
    };

    public Task<StyleProofreadingResult> CheckAsync(
        string flatOpcXml,
        StyleProofreadingSettings settings,
        OOXmlDocument? parsedDocument,
        IReadOnlyList<VirtualParagraph>? virtualParagraphs,
        IReadOnlyList<StyleProofreadingRuntimeParagraph>? runtimeParagraphs,
        CancellationToken cancellationToken)
    {
        return Task.Run(() => Check(flatOpcXml, settings, parsedDocument, runtimeParagraphs, cancellationToken), cancellationToken);
    }

    /// <summary>
    /// The settings the document itself sets: the fonts and size of its default paragraph style
    /// (in a table, over the default table style) and of its footnote and endnote text styles.
    /// </summary>
    public Task<StyleProofreadingSettings> ImportDocumentSettingsAsync(string flatOpcXml, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            var mapper = new OoxmlMapper(flatOpcXml);
            static StyleProofreadingTargetSettings From(RunFonts fonts) => new()
            {
                JapaneseFontName = fonts.EastAsia,
                AlphaNumericFontName = fonts.Ascii,
                FontSize = fonts.Size,
            };

            return new StyleProofreadingSettings
            {
                Body = From(mapper.DefaultFonts(null, false)),
                Table = From(mapper.DefaultFonts(null, true)),
                Footnote = From(mapper.DefaultFonts("FootnoteText", false)),
                Endnote = From(mapper.DefaultFonts("EndnoteText", false)),
            };
        }, cancellationToken);
    }

    public void FixIssue(Word.Document document, StyleProofreadingIssue issue)
    {
        var range = RangeOf(document, issue);
        if (range.Text != issue.Text)
        {
            throw new InvalidOperationException($"The text of {issue.Id} has changed since the check.");
        }

        switch (issue.Kind)
        {
            case FontKind when issue.ExpectedFontName != null:
                if (issue.FontScript == JapaneseScript)
                {
                    range.Font.NameFarEast = issue.ExpectedFontName;
                }
                else
                {
                    range.Font.Name = issue.ExpectedFontName;
                }

                break;
            case FontSizeKind when issue.ExpectedFontSize != null:
                range.Font.Size = issue.ExpectedFontSize.Value;
                break;
            default:
                throw new InvalidOperationException($"{issue.Id} has no expected value to set.");
        }
    }

    public void SelectIssue(Word.Document document, StyleProofreadingIssue issue)
    {
        RangeOf(document, issue).Select();
    }

    private static StyleProofreadingResult Check(
        string flatOpcXml,
        StyleProofreadingSettings settings,
        OOXmlDocument? parsedDocument,
        IReadOnlyList<StyleProofreadingRuntimeParagraph>? runtimeParagraphs,
        CancellationToken cancellationToken)
    {
        var mapper = new OoxmlMapper(flatOpcXml);
        var result = new StyleProofreadingResult();
        var parsed = parsedDocument?.Paragraphs ?? Array.Empty<OOXmlParserService.OOXmlParagraph>();

        // Body offsets are the parser's when its paragraphs line up with the XML's.
        var body = mapper.BodyParagraphs().ToList();
        var aligned = body.Count > 0 && body[body.Count - 1].Index < parsed.Length;
        var article = string.Empty;
        foreach (var paragraph in body)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var start = aligned ? parsed[paragraph.Index].Start : paragraph.Start;
            var detection = aligned ? parsed[paragraph.Index].NumberingDetection : NumberingDetection.Detect(paragraph.Text, null);
            if (detection is { Level: NumberingLevel.Jou } jou)
            {
                article = jou.Text;
            }

            var target = paragraph.InTable ? Table : Body;
            CheckParagraph(result.Issues, paragraph, target, paragraph.InTable ? settings.Table : settings.Body, article,
                k => (start + k, start + k + 1), start, start + paragraph.Text.Length + 1);
        }

        CheckNotes(result.Issues, mapper.NoteParagraphs(mapper.Footnotes), Footnotes, settings.Footnote, runtimeParagraphs, cancellationToken);
        CheckNotes(result.Issues, mapper.NoteParagraphs(mapper.Endnotes), Endnotes, settings.Endnote, runtimeParagraphs, cancellationToken);
        return result;
    }

    /// <summary>
    /// Note stories have their own offsets in Word: each note paragraph with text takes the
    /// character ranges of the runtime paragraph the form read for it, in order. A paragraph
    /// whose text differs from its runtime one is passed over.
    /// </summary>
    private static void CheckNotes(
        List<StyleProofreadingIssue> issues,
        IEnumerable<MappedParagraph> paragraphs,
        string target,
        StyleProofreadingTargetSettings settings,
        IReadOnlyList<StyleProofreadingRuntimeParagraph>? runtimeParagraphs,
        CancellationToken cancellationToken)
    {
        using var runtime = (runtimeParagraphs ?? Array.Empty<StyleProofreadingRuntimeParagraph>())
            .Where(paragraph => paragraph.Target == target)
            .GetEnumerator();
        foreach (var paragraph in paragraphs.Where(paragraph => !string.IsNullOrWhiteSpace(paragraph.Text)))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!runtime.MoveNext())
            {
                return;
            }

            var ranges = runtime.Current.TextRanges;
            if (runtime.Current.Text != paragraph.Text || ranges.Count != paragraph.Text.Length)
            {
                continue;
            }

            CheckParagraph(issues, paragraph, target, settings, string.Empty,
                k => (ranges[k].Start, ranges[k].End), runtime.Current.Start, runtime.Current.End);
        }
    }

    /// <summary>
    /// Compares each character with the settings and joins neighbouring characters with the
    /// same finding into one issue; spaces, punctuation and letters of the other script neither
    /// raise nor end a font issue.
    /// </summary>
    private static void CheckParagraph(
        List<StyleProofreadingIssue> issues,
        MappedParagraph paragraph,
        string target,
        StyleProofreadingTargetSettings settings,
        string article,
        Func<int, (int start, int end)> positionOf,
        int paragraphStart,
        int paragraphEnd)
    {
        var open = new Dictionary<string, (StyleProofreadingIssue issue, int from)>();
        foreach (var piece in paragraph.Pieces.Where(piece => !piece.Deleted))
        {
            for (var i = 0; i < piece.Text.Length; i++)
            {
                var k = piece.Offset + i;
                var script = ScriptOf(piece.Text[i]);
                if (script == null)
                {
                    continue;
                }

                var findings = new List<(string kind, string fontScript, string actual, string expected, string? fontName, float? size)>();
                var (expectedFont, actualFont) = script == JapaneseScript
                    ? (settings.JapaneseFontName, piece.Fonts.EastAsia)
                    : (settings.AlphaNumericFontName, piece.Fonts.Ascii);
                if (!string.IsNullOrWhiteSpace(expectedFont) && actualFont != null && FontKey(actualFont) != FontKey(expectedFont))
                {
                    findings.Add((FontKind, script, actualFont, expectedFont!, expectedFont, null));
                }

                if (settings.FontSize is { } expectedSize && Math.Abs(piece.Fonts.Size - expectedSize) > 0.01f)
                {
                    findings.Add((FontSizeKind, string.Empty, Format(piece.Fonts.Size), Format(expectedSize), null, expectedSize));
                }

                // A character ends a running issue it could have been part of but isn't: a size
                // issue at any letter, a font issue at a letter of its script.
                var (start, end) = positionOf(k);
                foreach (var key in open.Keys.Where(key => findings.All(f => f.kind + f.fontScript + f.actual != key)
                             && (open[key].issue.Kind == FontSizeKind || open[key].issue.FontScript == script)).ToList())
                {
                    open.Remove(key);
                }

                foreach (var finding in findings)
                {
                    var key = finding.kind + finding.fontScript + finding.actual;
                    if (open.TryGetValue(key, out var running))
                    {
                        running.issue.End = end;
                        running.issue.FixEnd = end;
                        running.issue.Text = paragraph.Text.Substring(running.from, k + 1 - running.from);
                        continue;
                    }

                    var issue = new StyleProofreadingIssue
                    {
                        Id = $"{target}:{finding.kind}:{finding.fontScript}:{start}",
                        Kind = finding.kind,
                        FontScript = finding.fontScript,
                        Target = target,
                        TargetLabel = TargetLabels[target],
                        ArticleLabel = article,
                        Text = piece.Text[i].ToString(),
                        Actual = finding.actual,
                        Expected = finding.expected,
                        ExpectedFontName = finding.fontName,
                        ExpectedFontSize = finding.size,
                        RevisionKind = piece.Inserted ? InsertedRevision : string.Empty,
                        Start = start,
                        End = end,
                        FixStart = start,
                        FixEnd = end,
                        ParagraphStart = paragraphStart,
                        ParagraphEnd = paragraphEnd,
                    };
                    issues.Add(issue);
                    open[key] = (issue, k);
                }
            }
        }
    }

    /// <summary>
    /// Japanese for kana, kanji and full-width forms; alphanumeric for the other letters and
    /// digits; null for spaces, punctuation and marks.
    /// </summary>
    private static string? ScriptOf(char c)
    {
        if (char.IsWhiteSpace(c) || char.IsSurrogate(c) || char.IsControl(c))
        {
            return null;
        }

        if (c is >= '\u3000' and <= '\u30FF' or >= '\u3400' and <= '\u4DBF' or >= '\u4E00' and <= '\u9FFF' or >= '\uF900' and <= '\uFAFF' or >= '\uFF00' and <= '\uFFEF')
        {
            return JapaneseScript;
        }

        return char.IsLetterOrDigit(c) ? AlphaNumericScript : null;
    }

    /// <summary>
    /// Font names compare by their NFKC form without case, so "ＭＳ 明朝" is "MS 明朝"; the "@" of a
    /// vertical font is dropped.
    /// </summary>
    private static string FontKey(string name)
    {
        var key = name.Normalize(NormalizationForm.FormKC).Trim();
        return (key.StartsWith("@", StringComparison.Ordinal) ? key.Substring(1) : key).ToUpperInvariant();
    }

    private static string Format(float size) => size.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// The issue's range: in the main story, or in the note whose story holds it.
    /// </summary>
    private static Word.Range RangeOf(Word.Document document, StyleProofreadingIssue issue)
    {
        var start = issue.FixStart ?? issue.Start;
        var end = issue.FixEnd ?? issue.End;
        if (issue.Target is not (Footnotes or Endnotes))
        {
            return document.Range(start, end);
        }

        var notes = issue.Target == Footnotes
            ? Enumerable.Range(1, document.Footnotes.Count).Select(i => document.Footnotes[i].Range)
            : Enumerable.Range(1, document.Endnotes.Count).Select(i => document.Endnotes[i].Range);
        var story = notes.FirstOrDefault(range => range.Start <= start && end <= range.End)
            ?? throw new InvalidOperationException($"No {issue.Target} note holds {issue.Id}.");
        story.SetRange(start, end);
        return story;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Elsa.Models;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Services.OOXmlParserService;
using Microsoft.Office.Interop.Word;
using OOXmlParagraph = Elsa.Services.OOXmlParserService.OOXmlParagraph;

namespace Elsa.Services.NumberingSequenceCheckService;

/// <summary>
/// Checks that the article (条), paragraph (項) and item (号) numbers of a statute-style document
/// run on without a gap or a repeat. In each numbering scope every level counts on from the first
/// number it meets (1, 2, 4 gives 4 where 3 was expected, and the next is expected to be 4); an
/// article restarts the count of its paragraphs and items, a paragraph that of its items. Branch
/// articles (第3条の2) and the tables of contents are passed over. A number written in the text
/// is fixed by replacing it; a list number Word counts is only reported.
/// </summary>
public sealed class NumberingSequenceCheckService : INumberingSequenceCheckService
{
    /// <summary>
    /// The number in a label: half- or full-width digits, or kanji numerals.
    /// </summary>
    private static readonly Regex NumberPart = new("[0-9]+|[０-９]+|[〇一二三四五六七八九十百千]+", RegexOptions.CultureInvariant);

    public NumberingSequenceCheckResult Check(OOXmlDocument parsedDocument)
    {
        var result = new NumberingSequenceCheckResult();
        var tocRanges = parsedDocument.TocRanges ?? Array.Empty<OffsetRange>();
        var expected = new Dictionary<(string scope, NumberingLevel level), int>();
        var labels = new Dictionary<(string scope, NumberingLevel level), string>();

        foreach (var paragraph in parsedDocument.Paragraphs ?? Array.Empty<OOXmlParagraph>())
        {
            if (paragraph.NumberingDetection is not { Level: { } level } detection
                || tocRanges.Any(range => range.Start <= paragraph.Start && paragraph.Start < range.End))
            {
                continue;
            }

            // A higher level moving on restarts the ones below it.
            var scope = paragraph.NumberingScope.Id ?? string.Empty;
            for (var lower = level + 1; lower <= NumberingLevel.Gou; lower++)
            {
                expected.Remove((scope, lower));
                labels.Remove((scope, lower));
            }

            labels[(scope, level)] = detection.Text;
            if (detection.Number is not { } actual
                || detection.Type is NumberingType.JouBranch or NumberingType.JouKanjiBranch)
            {
                continue;
            }

            var next = expected.TryGetValue((scope, level), out var value) ? value : actual;
            expected[(scope, level)] = next + 1;
            if (actual != next)
            {
                result.Issues.Add(BuildIssue(paragraph, detection, level, actual, next, labels, scope));
            }
        }

        return result;
    }

    /// <summary>
    /// Writes the suggested label in place of the one checked. Throws when the issue can't be
    /// fixed in the text, or when the text there is no longer the label that was checked.
    /// </summary>
    public void FixIssue(Document document, NumberingSequenceIssue issue)
    {
        if (!issue.CanAutoFix || string.IsNullOrEmpty(issue.ReplacementText))
        {
            throw new InvalidOperationException($"{issue.ActualText} is not numbered in the text and can't be fixed there.");
        }

        var range = document.Range(issue.Start, issue.End);
        if (range.Text != issue.ActualText)
        {
            throw new InvalidOperationException($"{issue.ActualText} has changed since the check.");
        }

        range.Text = issue.ReplacementText;
    }

    /// <summary>
    /// Selects the label, or the paragraph when its number is a list number.
    /// </summary>
    public void SelectIssue(Document document, NumberingSequenceIssue issue)
    {
        var (start, end) = issue.End > issue.Start ? (issue.Start, issue.End) : (issue.ParagraphStart, issue.ParagraphEnd - 1);
        document.Range(start, end).Select();
    }

    private static NumberingSequenceIssue BuildIssue(
        OOXmlParagraph paragraph,
        NumberingDetection detection,
        NumberingLevel level,
        int actual,
        int expected,
        Dictionary<(string scope, NumberingLevel level), string> labels,
        string scope)
    {
        var label = detection.Text ?? string.Empty;
        var suggested = Renumber(label, expected);

        // A label written in the text is found where the paragraph's text starts (after any
        // spaces); a list number, or a label partly deleted, has no place in the text to fix.
        var isAutomatic = paragraph.NumberingText != null;
        var text = paragraph.Text ?? string.Empty;
        var at = isAutomatic ? -1 : text.IndexOf(label, StringComparison.Ordinal);
        var canAutoFix = at >= 0 && text.Substring(0, at).Trim(' ', '　', '\t').Length == 0 && suggested != label;
        var start = canAutoFix ? paragraph.Start + at : paragraph.Start;

        var prefix = string.Join(" ", Enumerable.Range(0, (int)level)
            .Select(higher => labels.TryGetValue((scope, (NumberingLevel)higher), out var higherLabel) ? higherLabel : null)
            .Where(higherLabel => !string.IsNullOrEmpty(higherLabel)));
        var article = level == NumberingLevel.Jou ? label : labels.TryGetValue((scope, NumberingLevel.Jou), out var jou) ? jou : string.Empty;

        return new NumberingSequenceIssue
        {
            Id = $"{level}:{paragraph.Start}",
            Level = level.ToString(),
            ScopeId = scope,
            ScopeTitle = paragraph.NumberingScope.Title ?? string.Empty,
            ArticleLabel = article,
            ContextLabel = (prefix + " " + label).Trim(),
            ContextPrefixLabel = prefix,
            ContextTargetLabel = label,
            ActualText = label,
            SuggestedText = suggested,
            ReplacementText = canAutoFix ? suggested : string.Empty,
            Actual = actual,
            Expected = expected,
            Start = start,
            End = canAutoFix ? start + label.Length : start,
            ParagraphStart = paragraph.Start,
            ParagraphEnd = paragraph.End,
            CanAutoFix = canAutoFix,
            IsAutomaticNumbering = isAutomatic,
        };
    }

    /// <summary>
    /// The label with its number written as <paramref name="number"/> in the same digits:
    /// 第４条 gives 第３条, 第十二条 gives 第十一条.
    /// </summary>
    private static string Renumber(string label, int number)
    {
        var match = NumberPart.Match(label);
        if (!match.Success)
        {
            return label;
        }

        var type = match.Value[0] switch
        {
            >= '0' and <= '9' => LabelType.HankakuNum,
            >= '０' and <= '９' => LabelType.ZenkakuNum,
            _ => LabelType.Kanji,
        };
        return label.Substring(0, match.Index) + NumberConverter.ConvertToText(number, type) + label.Substring(match.Index + match.Length);
    }
}

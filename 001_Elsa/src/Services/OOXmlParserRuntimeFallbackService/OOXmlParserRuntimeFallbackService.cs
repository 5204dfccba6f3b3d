using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Services.OOXmlParserService;
using Microsoft.Extensions.Logging;
using Document = Microsoft.Office.Interop.Word.Document;
using OOXmlParagraph = Elsa.Services.OOXmlParserService.OOXmlParagraph;

namespace Elsa.Services.OOXmlParserRuntimeFallbackService;

/// <summary>
/// Checks the parser's hidden runs against Word: for each paragraph that holds hidden text, Word's
/// paragraph at the parser's start tells whether Word counts the hidden characters (the parser's
/// paragraph is kept), leaves them out (they are stripped) or lays the paragraph out otherwise
/// (Word's paragraph is taken). Later paragraphs move by what the earlier ones lost or gained.
/// Each probe is kept by the paragraph's signature, so an unchanged paragraph is not probed again.
/// </summary>
public sealed class OOXmlParserRuntimeFallbackService : IOOXmlParserRuntimeFallbackService
{
    private const string ComParagraphProbe = "com-paragraph";

    private readonly Func<Document?> _documentResolver;
    /// <summary>
    /// Read and written only under lock. Entries are never removed, so the cache holds every
    /// distinct signature probed.
    /// </summary>
    private readonly Dictionary<HiddenRangeProbeSignature, HiddenRangeCompensationPlan> _probed = new();
    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger<OOXmlParserRuntimeFallbackService>();

    /// <param name="documentResolver">The document the OOXML was read from; null leaves every paragraph as parsed.</param>
    public OOXmlParserRuntimeFallbackService(Func<Document?> documentResolver)
    {
        _documentResolver = documentResolver;
    }

    public Task<OOXmlDocument> ApplyRuntimeFallbackAsync(OOXmlDocument parsed)
    {
        var paragraphs = parsed.Paragraphs ?? Array.Empty<OOXmlParagraph>();
        var plans = new Dictionary<int, HiddenRangeCompensationPlan>();
        // The document is resolved only when a probe is needed. If the resolver returns null, it
        // is asked again for the next paragraph.
        Document? document = null;
        for (var i = 0; i < paragraphs.Length; i++)
        {
            if (!ShouldProbeHiddenRangeCompensation(paragraphs[i]))
            {
                continue;
            }

            var signature = BuildHiddenRangeProbeSignature(paragraphs[i]);
            // The lock covers only the lookup, not the Word probe. Two concurrent calls may probe
            // the same signature, and the later write wins.
            lock (_probed)
            {
                if (_probed.TryGetValue(signature, out var known))
                {
                    plans[i] = known;
                    continue;
                }
            }

            document ??= _documentResolver();
            // A failed probe is not cached, so the paragraph is probed again on the next call and
            // stays as parsed this time.
            if (document != null && TryProbe(document, paragraphs[i], signature.HiddenLength, out var plan))
            {
                lock (_probed)
                {
                    _probed[signature] = plan;
                }

                plans[i] = plan;
            }
        }

        parsed.Paragraphs = ApplyHiddenRangeCompensationPlans(paragraphs, plans);
        // The same object is updated and returned. The work is synchronous.
        return Task.FromResult(parsed);
    }

    public bool ShouldProbeHiddenRangeCompensation(OOXmlParagraph paragraph)
        => paragraph.HiddenRanges is { Length: > 0 } hidden && hidden.Any(r => r.Length > 0);

    public HiddenRangeProbeSignature BuildHiddenRangeProbeSignature(OOXmlParagraph paragraph)
    {
        var hidden = paragraph.HiddenRanges ?? Array.Empty<OffsetRange>();
        return new HiddenRangeProbeSignature
        {
            Start = paragraph.Start,
            End = paragraph.End,
            TextLength = paragraph.Text?.Length ?? 0,
            TextHash = StringComparer.Ordinal.GetHashCode(paragraph.Text ?? string.Empty),
            HiddenLength = hidden.Sum(r => r.Length),
            HiddenCount = hidden.Length,
        };
    }

    public OOXmlParagraph[] ApplyHiddenRangeCompensationPlans(
        OOXmlParagraph[] parsedParagraphs,
        IReadOnlyDictionary<int, HiddenRangeCompensationPlan> plans)
    {
        var result = new OOXmlParagraph[parsedParagraphs.Length];
        // Total characters that the earlier paragraphs lost, subtracted from every later position.
        var shift = 0;
        for (var i = 0; i < parsedParagraphs.Length; i++)
        {
            var paragraph = parsedParagraphs[i];
            paragraph.Start -= shift;
            paragraph.End -= shift;
            if (plans.TryGetValue(i, out var plan))
            {
                switch (plan.Mode)
                {
                    case HiddenRangeCompensationMode.StripParserHiddenRanges:
                        // HiddenRanges is not null here, since a plan exists only where the
                        // paragraph was probed.
                        paragraph.Text = StripHidden(paragraph.Text ?? string.Empty, paragraph.HiddenRanges!);
                        // Example: Start 100 and End 130 with 5 hidden characters give End 125,
                        // and the paragraphs after it move back 5.
                        paragraph.End = paragraph.Start + plan.StripLength;
                        paragraph.HiddenRanges = Array.Empty<OffsetRange>();
                        shift += plan.KeepLength - plan.StripLength;
                        break;
                    case HiddenRangeCompensationMode.UseComParagraph when plan.OverrideParagraph is { } over:
                        paragraph = over;
                        // Word's positions already include every earlier change, so the shift is
                        // set anew rather than added to. ParserEnd 200 against a Word end of 190
                        // moves the later paragraphs back 10.
                        shift = plan.ParserEnd - over.End;
                        break;
                }
            }

            result[i] = paragraph;
        }

        return result;
    }

    private bool TryProbe(Document document, OOXmlParagraph paragraph, int hiddenLength, out HiddenRangeCompensationPlan plan)
    {
        plan = default;
        try
        {
            // A collapsed range at the parser's start. Paragraphs[1] is the Word paragraph holding
            // it, since COM collections are 1-based.
            var range = document.Range(paragraph.Start, paragraph.Start).Paragraphs[1].Range;
            var comText = range.Text ?? string.Empty;
            plan = new HiddenRangeCompensationPlan
            {
                ParserStart = paragraph.Start,
                ParserEnd = paragraph.End,
                ParserLength = paragraph.End - paragraph.Start,
                ParserTextLength = paragraph.Text?.Length ?? 0,
                ParserHiddenLength = hiddenLength,
                KeepLength = paragraph.End - paragraph.Start,
                StripLength = paragraph.End - paragraph.Start - hiddenLength,
                ComRangeStart = range.Start,
                ComRangeEnd = range.End,
                ComRangeLength = range.End - range.Start,
                ComTextLength = comText.Length,
                PositionDrift = range.Start != paragraph.Start,
                ProbeSource = ComParagraphProbe,
            };
            // The hidden length is positive, so Keep and Strip can never both match.
            if (plan.ComRangeLength == plan.KeepLength)
            {
                plan.Mode = HiddenRangeCompensationMode.KeepParserHiddenRanges;
            }
            else if (plan.ComRangeLength == plan.StripLength)
            {
                plan.Mode = HiddenRangeCompensationMode.StripParserHiddenRanges;
            }
            else
            {
                var over = paragraph;
                over.Start = range.Start;
                over.End = range.End;
                over.Text = comText;
                // Drops the trailing paragraph mark and cell marker.
                over.RevisionAppliedText = comText.TrimEnd('\r', '\a');
                over.HiddenRanges = Array.Empty<OffsetRange>();
                plan.Mode = HiddenRangeCompensationMode.UseComParagraph;
                plan.OverrideParagraph = over;
            }

            return true;
        }
        catch (COMException e)
        {
            _logger.LogDebug(e, "The paragraph at {Start} could not be probed in Word", paragraph.Start);
            return false;
        }
    }

    private static string StripHidden(string text, OffsetRange[] hidden)
    {
        var kept = new System.Text.StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            // Ranges are read as end-exclusive offsets into Text.
            if (!hidden.Any(r => r.Start <= i && i < r.End))
            {
                kept.Append(text[i]);
            }
        }

        return kept.ToString();
    }
}

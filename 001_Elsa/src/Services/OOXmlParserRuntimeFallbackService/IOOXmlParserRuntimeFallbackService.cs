/*
 * Declares the runtime fallback for parsed OOXML documents and hidden-range compensation: deciding
 * whether a paragraph needs probing, building its probe signature, and applying plans keyed by int
 * index to the parsed paragraph array.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elsa.Services.OOXmlParserService;

namespace Elsa.Services.OOXmlParserRuntimeFallbackService;

public enum HiddenRangeCompensationMode
{
    KeepParserHiddenRanges,
    StripParserHiddenRanges,
    UseComParagraph,
}

public interface IOOXmlParserRuntimeFallbackService
{
    Task<OOXmlDocument> ApplyRuntimeFallbackAsync(OOXmlDocument parsed);

    bool ShouldProbeHiddenRangeCompensation(OOXmlParagraph paragraph);

    HiddenRangeProbeSignature BuildHiddenRangeProbeSignature(OOXmlParagraph paragraph);

    OOXmlParagraph[] ApplyHiddenRangeCompensationPlans(
        OOXmlParagraph[] parsedParagraphs,
        IReadOnlyDictionary<int, HiddenRangeCompensationPlan> plans);
}

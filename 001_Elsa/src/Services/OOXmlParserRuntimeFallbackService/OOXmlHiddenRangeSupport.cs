/*
 * Holds two value types: a plan that pairs parser-side offsets and lengths with COM range
 * positions, and a probe signature that compares six integers by value. The plan is a mutable
 * struct, so assigning it copies it. A default instance leaves every number zero and the nullable
 * paragraph and probe source null.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Elsa.Logging;
using Elsa.Services.OOXmlParserService;

namespace Elsa.Services.OOXmlParserRuntimeFallbackService
{
    public struct HiddenRangeCompensationPlan
    {
        public HiddenRangeCompensationMode Mode { get; set; }
        public OOXmlParagraph? OverrideParagraph { get; set; }
        public int ParserStart { get; set; }
        public int ParserEnd { get; set; }
        public int ParserLength { get; set; }
        public int ParserTextLength { get; set; }
        public int ParserHiddenLength { get; set; }
        public int KeepLength { get; set; }
        public int StripLength { get; set; }
        public int ComRangeStart { get; set; }
        public int ComRangeEnd { get; set; }
        public int ComRangeLength { get; set; }
        public int ComTextLength { get; set; }
        public bool PositionDrift { get; set; }
        public string ProbeSource { get; set; }
    }

    /// <summary>
    /// Two signatures are equal only when all six fields match, and the hash uses the same six
    /// fields.
    /// </summary>
    public struct HiddenRangeProbeSignature : IEquatable<HiddenRangeProbeSignature>
    {
        public int Start { get; set; }
        public int End { get; set; }
        public int TextLength { get; set; }
        public int TextHash { get; set; }
        public int HiddenLength { get; set; }
        public int HiddenCount { get; set; }

        public bool Equals(HiddenRangeProbeSignature other)
        {
            return Start == other.Start
                && End == other.End
                && TextLength == other.TextLength
                && TextHash == other.TextHash
                && HiddenLength == other.HiddenLength
                && HiddenCount == other.HiddenCount;
        }

        public override bool Equals(object obj)
        {
            // This returns false for null or for any object that is not a boxed signature.
            return obj is HiddenRangeProbeSignature other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Unchecked arithmetic lets the multiplications wrap on overflow instead of throwing
            // in a checked build.
            unchecked
            {
                var hash = Start;
                // Each field is mixed in as (hash * 397) XOR field, in declaration order; for
                // example Start=1, End=2 gives 397 ^ 2 = 399.
                hash = (hash * 397) ^ End;
                hash = (hash * 397) ^ TextLength;
                hash = (hash * 397) ^ TextHash;
                hash = (hash * 397) ^ HiddenLength;
                hash = (hash * 397) ^ HiddenCount;
                return hash;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using asu;
using Elsa.Models;
using Elsa.Word;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Elsa.Plugins.NumberingPlugin
{
    /// <summary>
    /// Represents an anchor in a Word document that references a numbering element.
    /// </summary>
    public class NumberingReferenceAnchor : IOffsetRange
    {
        /// <summary>
        /// The paragraph start offset and the offset-range string from the last build of
        /// _cachedRanges. The cached list is reused only while both still match.
        /// </summary>
        private List<Range> _cachedRanges;
        private int? _cachedParaID;
        private string _cachedOffsetString;

        /// <summary>
        /// The document containing this anchor.
        /// </summary>
        public IDocument Document { get; set; }

        /// <summary>
        /// The numbering element associated with this anchor.
        /// </summary>
        public Numbering Numbering { get; set; }

        /// <summary>
        /// The offset range of this anchor relative to its paragraph.
        /// </summary>
        public SplittedOffsetRange OffsetRange { get; set; }

        /// <summary>
        /// The reference to the paragraph that contains this anchor.
        /// </summary>
        public VirtualParagraphReference VirtualParagraphReference { get; set; }

        /// <summary>
        /// The stable virtual paragraph identity targeted by this anchor.
        /// </summary>
        public Ulid TargetVirtualParagraphID { get; set; }

        /// <summary>
        /// The current paragraph ID (ParaID) targeted by this anchor.
        /// </summary>
        public int? TargetParaID { get; set; }

        /// <summary>
        /// The fingerprint of the targeted text, used to verify current status.
        /// </summary>
        public string TargetTextFingerprint { get; set; }

        /// <summary>
        /// The detected text of this anchor.
        /// </summary>
        public string DetectedText { get; set; }

        /// <summary>
        /// The last automatic replacement text applied to this anchor.
        /// </summary>
        public ReferenceAutoReplacement LastAutoReplacement { get; set; }

        /// <summary>
        /// Indicates whether a programmatic auto-replacement undo suppression is pending.
        /// </summary>
        public bool PendingUndoSuppression { get; set; }

        /// <summary>
        /// The exact replacement text that must be blocked from auto-reapplication during a suppression window.
        /// </summary>
        public string SuppressedReplacementText { get; set; }

        public int? ResolvedPopoverStartIndex { get; set; }

        public int? ResolvedPopoverEndIndex { get; set; }

        /// <summary>
        /// Information about the text formatting of this anchor.
        /// </summary>
        public AnchorTextInformation Info { get; set; }

        /// <summary>
        /// Gets the cached Word Range objects representing this anchor in the document.
        /// </summary>
        public CachedRanges CachedRange
        {
            get
            {
                int? paraStart = VirtualParagraphReference.Start;

                // With no known paragraph start, the cache is dropped and an empty set is
                // returned. The next call that has a start rebuilds it from scratch.
                if (!paraStart.HasValue)
                {
                    _cachedRanges = null;
                    _cachedParaID = null;
                    _cachedOffsetString = null;
                    return new CachedRanges(new List<Range>(), Document);
                }

                // The offset range is compared through its string form, so any change that alters
                // ToString() forces a rebuild. A change that leaves the string the same reuses the
                // old Range objects.
                string currentOffsetString = OffsetRange.ToString();

                if (_cachedRanges != null && _cachedParaID == paraStart && _cachedOffsetString == currentOffsetString)
                {
                    return new CachedRanges(_cachedRanges, Document);
                }

                // Compute new ranges and cache them
                _cachedRanges = OffsetRange.Ranges
                    .Select(r =>
                    {
                        // Sub-ranges are relative to the paragraph start. For example, paragraph
                        // start 120 and sub-range 3..7 give document range 123..127.
                        int offsetStart = paraStart.Value + r.Start;
                        int offsetEnd = paraStart.Value + r.End;
                        return Document.Range(offsetStart, offsetEnd);
                    })
                    .ToList();
                
                // The keys are stored only after the list has been built. If Document.Range
                // throws, _cachedRanges and the keys keep their previous values.
                _cachedParaID = paraStart;
                _cachedOffsetString = currentOffsetString;

                return new CachedRanges(_cachedRanges, Document);
            }
        }

        /// <summary>
        /// Gets the start absolute offset of this anchor in the document.
        /// </summary>
        public int Start
        {
            get
            {
                int? paraStart = VirtualParagraphReference.Start;
                // Falls back to 0 when the paragraph start is unknown. For example, paragraph
                // start 120 and WholeStart 3 give 123.
                return paraStart.HasValue ? paraStart.Value + OffsetRange.WholeStart : 0;
            }
        }

        /// <summary>
        /// Gets the end absolute offset of this anchor in the document.
        /// </summary>
        public int End
        {
            get
            {
                int? paraStart = VirtualParagraphReference.Start;
                // Same fallback to 0 as Start, using WholeEnd instead of WholeStart.
                return paraStart.HasValue ? paraStart.Value + OffsetRange.WholeEnd : 0;
            }
        }

        /// <summary>
        /// Gets the plain text representation of this anchor based on its numbering.
        /// </summary>
        /// <param name="numbering">The current numbering numbers of this anchor.</param>
        /// <returns>The representative text string.</returns>
        public string GetText(Numbering numbering)
        {
            var sb = new StringBuilder();

            // The 条 part is always written, so numbering.Jou and Info.Jou must both be set.
            sb.Append(Info.Jou.Prefix);
            sb.Append(NumberConverter.ConvertToText(numbering.Jou.Number.Num, Info.Jou.NumType));
            // The level's closing text comes before the branch part, so a branch number follows
            // it.
            sb.Append(cfx.HK());

            if (numbering.Jou.Branch != null)
            {
                sb.Append(cfx.HM());
                sb.Append(NumberConverter.ConvertToText(numbering.Jou.Branch.Num, Info.Jou.BranchType));
            }

            // 項 is written only when both the numbering and the formatting info have it.
            if (numbering.Kou != null && Info.Kou != null)
            {
                sb.Append(Info.Kou.Prefix);
                sb.Append(NumberConverter.ConvertToText(numbering.Kou.Number.Num, Info.Kou.NumType));
                sb.Append(cfx.Hk());

                if (numbering.Kou.Branch != null)
                {
                    sb.Append(cfx.HM());
                    sb.Append(NumberConverter.ConvertToText(numbering.Kou.Branch.Num, Info.Kou.BranchType));
                }
            }

            // 号 is checked on its own and is still written when 項 was skipped.
            if (numbering.Gou != null && Info.Gou != null)
            {
                sb.Append(Info.Gou.Prefix);
                sb.Append(NumberConverter.ConvertToText(numbering.Gou.Number.Num, Info.Gou.NumType));
                sb.Append(cfx.HL());

                if (numbering.Gou.Branch != null)
                {
                    sb.Append(cfx.HM());
                    sb.Append(NumberConverter.ConvertToText(numbering.Gou.Branch.Num, Info.Gou.BranchType));
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Contains formatting flags and prefix for a hierarchy element (条/項/号).
    /// </summary>
    public class AnchorTextInformationElement
    {
        public AnchorTextInformationElement(string prefix, LabelType numType, LabelType branchType)
        {
            Prefix = prefix;
            NumType = numType;
            BranchType = branchType;
        }

        /// <summary>
        /// The prefix text preceding the main number.
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// The type of label used for the primary numbering marker.
        /// </summary>
        public LabelType NumType { get; set; }

        /// <summary>
        /// The type of label used for sub-numbering marker.
        /// </summary>
        public LabelType BranchType { get; set; }
    }

    /// <summary>
    /// Describes the hierarchical formatting structures of references.
    /// </summary>
    public class AnchorTextInformation
    {
        /// <summary>
        /// The 条 (Jou) component information.
        /// </summary>
        public AnchorTextInformationElement Jou { get; set; }

        /// <summary>
        /// The 項 (Kou) component information.
        /// </summary>
        public AnchorTextInformationElement Kou { get; set; }

        /// <summary>
        /// The 号 (Gou) component information.
        /// </summary>
        public AnchorTextInformationElement Gou { get; set; }
    }
}

/*
 * Plain data holders for lint results over a document that is split into paragraphs. A
 * ParagraphOffsetRange marks one piece of text inside a paragraph, and a
 * SplittedParagraphOffsetRange groups several pieces so that one finding can cover text spread
 * across paragraphs. Lint, InconsistentItem, Referrer, Referee, Definition and UndefinedReferrer
 * attach these spans to names, messages or text. The three output types collect the findings into
 * lists. No type here checks or copies its arguments, so lists passed in are stored as given and
 * stay shared with the caller.
 */
using System.Collections.Generic;

namespace Elsa.Plugins.LintPlugin
{
    public class ParagraphOffsetRange
    {
        /// <summary>
        /// The first two arguments are the span and the last two are the paragraph data. All four
        /// are ints, so the compiler does not catch swapped arguments.
        /// </summary>
        public ParagraphOffsetRange(int start, int end, int paragraphStart, int paragraphIndex)
        {
            ParagraphStart = paragraphStart;
            ParagraphIndex = paragraphIndex;
            Start = start;
            End = end;
        }

        public int ParagraphStart { get; }
        public int ParagraphIndex { get; }

        public int Start { get; }
        public int End { get; }

        /// <summary>
        /// Computed on each read, with no check that End is at least Start. For example, Start 3
        /// and End 7 give 4, and reversed values give a negative length.
        /// </summary>
        public int Length
        {
            get { return End - Start; }
        }
    }

    /// <summary>
    /// Holds the pieces of one logical span. Every finding type below refers to its text through
    /// this wrapper rather than through a single range.
    /// </summary>
    public class SplittedParagraphOffsetRange
    {
        public SplittedParagraphOffsetRange(List<ParagraphOffsetRange> ranges)
        {
            Ranges = ranges;
        }

        /// <summary>
        /// Settable and stored by reference, so changes made through the caller's list show up
        /// here.
        /// </summary>
        public List<ParagraphOffsetRange> Ranges { get; set; }
    }

    public class Lint
    {
        /// <summary>
        /// The parameter order is name, span, level, message, which differs from the property
        /// order. Nothing here enforces a non-null value.
        /// </summary>
        public Lint(string name, SplittedParagraphOffsetRange span, Level level, string message)
        {
            Span = span;
            Level = level;
            Name = name;
            Message = message;
        }

        public string Name { get; set; }
        public SplittedParagraphOffsetRange Span { get; set; }
        public Level Level { get; set; }

        public string Message { get; set; }
    }

    public class NgWordOutput
    {
        /// <summary>
        /// The parameterless form starts with an empty list, so consumers can add or iterate
        /// without a null check. The other form keeps whatever list it is given, including null.
        /// </summary>
        public NgWordOutput()
        {
            NgWords = new List<Lint>();
        }

        public NgWordOutput(List<Lint> ngWords)
        {
            NgWords = ngWords;
        }

        public List<Lint> NgWords { get; set; }
    }

    public class InconsistentItem
    {
        public InconsistentItem(string text, List<SplittedParagraphOffsetRange> spans)
        {
            Text = text;
            Spans = spans;
        }

        public string Text { get; set; }
        public List<SplittedParagraphOffsetRange> Spans { get; set; }
    }

    /// <summary>
    /// Groups the differing items found for one Key. Each item keeps every span where its text
    /// appears.
    /// </summary>
    public class Inconsistency
    {
        public Inconsistency(List<InconsistentItem> items, string key)
        {
            Items = items;
            Key = key;
        }

        public List<InconsistentItem> Items { get; set; }
        public string Key { get; set; }
    }

    public class InconsistencyOutput
    {
        public InconsistencyOutput()
        {
            Inconsistencies = new List<Inconsistency>();
        }

        public InconsistencyOutput(List<Inconsistency> inconsistencies)
        {
            Inconsistencies = inconsistencies;
        }

        public List<Inconsistency> Inconsistencies { get; set; }
    }

    public class Referrer
    {
        public Referrer(string text, SplittedParagraphOffsetRange span)
        {
            Text = text;
            Span = span;
        }

        public string Text { get; set; }
        public SplittedParagraphOffsetRange Span { get; set; }
    }

    /// <summary>
    /// Unlike Referrer, a Referee also carries the text of a paragraph as a string alongside its
    /// span.
    /// </summary>
    public class Referee
    {
        public Referee(string text, SplittedParagraphOffsetRange spans, string paragraph)
        {
            Text = text;
            Span = spans;
            Paragraph = paragraph;
        }

        public string Text { get; set; }
        public SplittedParagraphOffsetRange Span { get; set; }
        public string Paragraph { get; set; }
    }

    /// <summary>
    /// Links one referrer to its referee, together with the lists of spans where each of them
    /// occurs.
    /// </summary>
    public class Definition
    {
        public Definition(Referrer referrer, Referee referee, List<SplittedParagraphOffsetRange> referrerOccurrence, List<SplittedParagraphOffsetRange> refereeOccurrence)
        {
            Referrer = referrer;
            Referee = referee;
            ReferrerOccurrence = referrerOccurrence;
            RefereeOccurrence = refereeOccurrence;
        }

        public Referrer Referrer { get; set; }
        public Referee Referee { get; set; }
        public List<SplittedParagraphOffsetRange> ReferrerOccurrence { get; set; }
        public List<SplittedParagraphOffsetRange> RefereeOccurrence { get; set; }
    }

    public class UndefinedReferrer
    {
        public UndefinedReferrer(string text, SplittedParagraphOffsetRange range)
        {
            Text = text;
            Span = range;
        }

        public string Text { get; set; }
        public SplittedParagraphOffsetRange Span { get; set; }
    }

    /// <summary>
    /// The empty form gives both lists ready to fill, mirroring the other output types.
    /// </summary>
    public class ReferenceResolverOutput
    {
        public ReferenceResolverOutput()
        {
            Definitions = new List<Definition>();
            UndefinedReferrers = new List<UndefinedReferrer>();
        }

        public ReferenceResolverOutput(List<Definition> definitions, List<UndefinedReferrer> undefinedReferrers)
        {
            Definitions = definitions;
            UndefinedReferrers = undefinedReferrers;
        }

        public List<Definition> Definitions { get; set; }
        public List<UndefinedReferrer> UndefinedReferrers { get; set; }
    }
}

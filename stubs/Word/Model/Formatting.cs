// Stands in for Microsoft.Office.Interop.Word: the formatting the in-memory document keeps (in memory; the
// .docx and WordOpenXML written carry on each run the fonts and size its paragraph shows, and reading a
// .docx gives each paragraph the fonts and size its runs set). Formatting is kept per
// paragraph: a paragraph's style, fonts, size and indents (kept in characters; in points they are read and
// written at the font size shown), each unset value taken from its style and then from Normal. The document
// has one section, whose line numbering and footer page numbers are kept. Its revisions are its tracked
// insertions and deletions (TrackedChanges.cs); comments are not read, so the document holds no comments;
// no text is highlighted or shaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>Formatting values; null means "not set here".</summary>
    internal sealed class FormatData
    {
        public string Style;
        public string FontName;
        public string FontNameFarEast;
        public float? FontSize;
        public float? LeftIndent;
        public float? FirstLineIndent;

        public FormatData Copy() => (FormatData)MemberwiseClone();

        /// <summary>These values, each unset one taken from <paramref name="under"/>.</summary>
        public FormatData Over(FormatData under) => new FormatData
        {
            Style = Style ?? under.Style,
            FontName = FontName ?? under.FontName,
            FontNameFarEast = FontNameFarEast ?? under.FontNameFarEast,
            FontSize = FontSize ?? under.FontSize,
            LeftIndent = LeftIndent ?? under.LeftIndent,
            FirstLineIndent = FirstLineIndent ?? under.FirstLineIndent,
        };
    }

    internal sealed partial class ParagraphData
    {
        public FormatData Format = new FormatData();
    }

    internal sealed partial class DocumentModel
    {
        public const string NormalStyle = "Normal";

        /// <summary>The styles by name; Normal holds the values every other style starts from.</summary>
        public readonly Dictionary<string, FormatData> Styles = new Dictionary<string, FormatData>(StringComparer.OrdinalIgnoreCase)
        {
            [NormalStyle] = new FormatData { FontName = "Century", FontNameFarEast = "ＭＳ 明朝", FontSize = 10.5f, LeftIndent = 0, FirstLineIndent = 0 },
        };

        public bool TrackFormatting = true;
        public bool LineNumbers;
        public int FooterPageNumbers;

        /// <summary>A style's values with what it leaves unset taken from Normal.</summary>
        public FormatData StyleValues(string name) =>
            Styles.TryGetValue(name ?? NormalStyle, out var style) ? style.Over(Styles[NormalStyle]) : Styles[NormalStyle];

        /// <summary>What a paragraph shows: its own values over its style's.</summary>
        public FormatData Shown(ParagraphData paragraph) => paragraph.Format.Over(StyleValues(paragraph.Format.Style));
    }

    /// <summary>Where a Font or ParagraphFormat reads and writes: the values set, and the values shown.</summary>
    internal sealed class FormatTarget
    {
        public Func<IEnumerable<FormatData>> Set;
        public Func<IEnumerable<FormatData>> Shown;
        public Action Changed;

        /// <summary>The shown value when all targets agree, otherwise <paramref name="mixed"/>.</summary>
        public T Read<T>(Func<FormatData, T> value, T mixed)
        {
            var values = Shown().Select(value).Distinct().ToList();
            return values.Count == 1 ? values[0] : mixed;
        }

        public void Write(Action<FormatData> change)
        {
            foreach (var data in Set()) change(data);
            Changed();
        }

        /// <summary>Changes each value set, given also what that paragraph or style shows.</summary>
        public void Write(Action<FormatData, FormatData> change)
        {
            foreach (var (data, shown) in Set().Zip(Shown(), (data, shown) => (data, shown)).ToList()) change(data, shown);
            Changed();
        }
    }

    internal sealed class FontClass : Font
    {
        private const float Undefined = 9999999f;
        private readonly FormatTarget _target;

        public FontClass(FormatTarget target) => _target = target;

        public string Name
        {
            get => _target.Read(f => f.FontName, string.Empty);
            set => _target.Write(f => f.FontName = value);
        }

        public string NameFarEast
        {
            get => _target.Read(f => f.FontNameFarEast, string.Empty);
            set => _target.Write(f => f.FontNameFarEast = value);
        }

        public float Size
        {
            get => _target.Read(f => f.FontSize ?? Undefined, Undefined);
            set
            {
                if (value < 1 || value > 1638) throw Errors.OutOfRange();
                _target.Write(f => f.FontSize = value);
            }
        }
    }

    internal sealed class ParagraphFormatClass : ParagraphFormat
    {
        private const float Undefined = 9999999f;
        private readonly FormatTarget _target;

        public ParagraphFormatClass(FormatTarget target) => _target = target;

        public float CharacterUnitLeftIndent
        {
            get => _target.Read(f => f.LeftIndent ?? 0, Undefined);
            set => _target.Write(f => f.LeftIndent = value);
        }

        public float CharacterUnitFirstLineIndent
        {
            get => _target.Read(f => f.FirstLineIndent ?? 0, Undefined);
            set => _target.Write(f => f.FirstLineIndent = value);
        }

        public float LeftIndent
        {
            get => _target.Read(f => (f.LeftIndent ?? 0) * f.FontSize.Value, Undefined);
            set => _target.Write((f, shown) => f.LeftIndent = value / shown.FontSize.Value);
        }

        public float FirstLineIndent
        {
            get => _target.Read(f => (f.FirstLineIndent ?? 0) * f.FontSize.Value, Undefined);
            set => _target.Write((f, shown) => f.FirstLineIndent = value / shown.FontSize.Value);
        }
    }

    internal sealed partial class RangeClass
    {
        /// <summary>Every paragraph the range touches (the one holding it when the range is empty).</summary>
        private List<ParagraphData> Touched()
        {
            int first = Model.IndexAt(_span.Start);
            int last = _span.End > _span.Start ? Model.IndexAt(_span.End - 1) : first;
            return Model.Paragraphs.GetRange(first, last - first + 1);
        }

        private FormatTarget Target => new FormatTarget
        {
            Set = () => Touched().Select(p => p.Format),
            Shown = () => Touched().Select(Model.Shown),
            Changed = Model.MarkChanged,
        };

        /// <summary>The paragraphs touched take the style, and lose their own fonts and indents.</summary>
        public void set_Style(ref object prop)
        {
            string name = StylesClass.NameOf(Model, prop);
            foreach (var paragraph in Touched()) paragraph.Format = new FormatData { Style = name };
            Model.MarkChanged();
        }

        public Font Font => new FontClass(Target);

        public ParagraphFormat ParagraphFormat => new ParagraphFormatClass(Target);

        /// <summary>No text is highlighted here, so "no highlight" is the only value there is to set.</summary>
        public WdColorIndex HighlightColorIndex
        {
            get => WdColorIndex.wdNoHighlight;
            set
            {
                if (value != WdColorIndex.wdNoHighlight) throw Errors.Fail("The stand-in keeps no highlighting.");
            }
        }

        public Shading Shading => new NoShading();
    }

    /// <summary>No text is shaded here, so "automatic" is the only value there is to set.</summary>
    internal sealed class NoShading : Shading
    {
        public WdColor BackgroundPatternColor
        {
            get => WdColor.wdColorAutomatic;
            set
            {
                if (value != WdColor.wdColorAutomatic) throw Errors.Fail("The stand-in keeps no shading.");
            }
        }
    }

    internal sealed class StylesClass : Styles
    {
        private readonly DocumentModel _model;

        public StylesClass(DocumentModel model) => _model = model;

        /// <summary>The name of a style given by name, by built-in number or as a style; an unknown one fails as in Word.</summary>
        public static string NameOf(DocumentModel model, object index)
        {
            string name = index switch
            {
                string text => text,
                StyleClass style => style.NameLocal,
                WdBuiltinStyle builtIn when builtIn == WdBuiltinStyle.wdStyleNormal => DocumentModel.NormalStyle,
                int number when number == (int)WdBuiltinStyle.wdStyleNormal => DocumentModel.NormalStyle,
                _ => null,
            };
            if (name == null || !model.Styles.ContainsKey(name))
                throw Errors.Fail("The requested member of the collection does not exist.");
            return model.Styles.Keys.First(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
        }

        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Style this[object Index] => new StyleClass(_model, NameOf(_model, Index));

        /// <summary>Adds a paragraph style that takes Normal's values until it is given its own.</summary>
        public Style Add(string Name, ref object Type)
        {
            if (string.IsNullOrWhiteSpace(Name)) throw Errors.Fail("A style needs a name.");
            if (_model.Styles.ContainsKey(Name)) throw Errors.Fail("That style name already exists.");
            _model.Styles[Name] = new FormatData();
            _model.MarkChanged();
            return new StyleClass(_model, Name);
        }
    }

    internal sealed class StyleClass : Style
    {
        private readonly DocumentModel _model;

        public StyleClass(DocumentModel model, string name)
        {
            _model = model;
            NameLocal = name;
        }

        public string NameLocal { get; }

        private FormatTarget Target => new FormatTarget
        {
            Set = () => new[] { _model.Styles[NameLocal] },
            Shown = () => new[] { _model.StyleValues(NameLocal) },
            Changed = _model.MarkChanged,
        };

        public Font Font => new FontClass(Target);

        public ParagraphFormat ParagraphFormat => new ParagraphFormatClass(Target);
    }

    internal sealed partial class DocumentClass
    {
        public Styles Styles => new StylesClass(Live);

        public Sections Sections => new SectionClass(Live);

        public Revisions Revisions => new RevisionsClass(Live);

        public Comments Comments => new NoReview();

        /// <summary>The document holds no comments, so there is nothing to delete.</summary>
        public void DeleteAllComments() => _ = Live;

        public bool TrackFormatting
        {
            get => Live.TrackFormatting;
            set => Live.TrackFormatting = value;
        }
    }

    /// <summary>The document's only section (so also the set of its sections), its line numbering and its footer.</summary>
    internal sealed class SectionClass : Sections, Section, PageSetup, LineNumbering, HeadersFooters, HeaderFooter, PageNumbers, PageNumber
    {
        private readonly DocumentModel _model;

        public SectionClass(DocumentModel model) => _model = model;

        int Sections.Count => 1;

        public IEnumerator GetEnumerator() => new Section[] { this }.GetEnumerator();

        public PageSetup PageSetup => this;

        public HeadersFooters Footers => this;

        public LineNumbering LineNumbering => this;

        public int Active
        {
            get => _model.LineNumbers ? -1 : 0;
            set
            {
                _model.LineNumbers = value != 0;
                _model.MarkChanged();
            }
        }

        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public HeaderFooter this[WdHeaderFooterIndex Index] => this;

        public PageNumbers PageNumbers => this;

        int PageNumbers.Count => _model.FooterPageNumbers;

        public PageNumber Add(ref object PageNumberAlignment, ref object FirstPage)
        {
            _model.FooterPageNumbers++;
            _model.MarkChanged();
            return this;
        }
    }

    /// <summary>The document's comments: it holds none (see the top of this file).</summary>
    internal sealed class NoReview : Comments
    {
        public int Count => 0;
    }

    internal sealed partial class NoNotes
    {
        int Fields.Update() => 0;
    }
}

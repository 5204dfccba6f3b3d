using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Elsa.Lib;
using Elsa.Services.OOXmlParsedDocumentProvider;
using OffsetRange = Elsa.Models.OffsetRange;
using Elsa.Services.OOXmlParserRuntimeFallbackService;
using Elsa.Services.OOXmlParserService;
using Elsa.Services.OOXmlService;
using Elsa.Services.VirtualDocumentService;
using Elsa.Word;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Interop = Microsoft.Office.Interop.Word;

namespace Elsa.Tests.DocumentModel;

/// <summary>
/// A statute-like document opened in the Word stand-in: a table of contents, two numbered articles
/// (第%1条, kanji numbers) and a tracked deletion in the first, read into virtual paragraphs.
/// </summary>
public class VirtualDocumentTests
{
    private const string ArticleOne = "この法律は、古い目的を定める。";
    private const string Deleted = "古い";

    /// <summary>
    /// Virtual paragraphs must match Word's paragraphs one for one in start, end and text. The
    /// three paragraphs inside the TOC content control are marked as TOC.
    /// </summary>
    [Fact]
    public void OpeningADocument_GivesItsParagraphsWithNumberingRevisionAppliedTextAndOffsets()
    {
        var (word, document) = Open("articles.docx");
        try
        {
            var service = NewService(document);

            Assert.True(Update(service));

            var paragraphs = service.VirtualParagraphs!;
            Assert.Equal(VirtualDocumentStatus.Valid, service.VirtualParagraphsStatus.Value.Value);
            Assert.Equal(document.Paragraphs.Count, paragraphs.Count);
            for (var i = 0; i < paragraphs.Count; i++)
            {
                // Word paragraphs are 1-based and virtual paragraphs 0-based, hence the i + 1.
                var range = document.Paragraphs[i + 1].Range;
                Assert.Equal((range.Start, range.End, range.Text), (paragraphs[i].Start, paragraphs[i].End, paragraphs[i].Text));
            }

            Assert.Equal(document.Content.Text, service.WholeText);
            Assert.Equal(new[] { true, true, true, false, false, false }, paragraphs.Select(p => p.IsToc));

            var first = paragraphs[3];
            // 第%1条 with Japanese counting gives 第一条 for value 1. ListLevelNumber is 1-based, while
            // the OOXML level index is 0.
            Assert.Equal(("第一条", 1, 1), (first.ListString, first.ListValue, first.ListLevelNumber));
            // The revision-applied text drops the tracked deletion, giving "この法律は、目的を定める。".
            Assert.Equal(ArticleOne.Replace(Deleted, string.Empty), first.RevisionAppliedText);
            Assert.Equal(("第二条", 2), (paragraphs[4].ListString, paragraphs[4].ListValue));
            // A paragraph without numbering has an empty list string, not null.
            Assert.Equal(string.Empty, paragraphs[5].ListString);

            // Offsets in the first article, at the start of the next one, past the end.
            Assert.Same(first, service.GetVirtualParagraphFromOffset(first.Start + ArticleOne.IndexOf(Deleted)));
            // A paragraph's End is exclusive: that offset belongs to the next paragraph (index 4).
            // Content.End lies past every paragraph, so it maps to no index.
            Assert.Equal(4, service.GetVirtualParagraphIndexFromOffset(first.End));
            Assert.Null(service.GetVirtualParagraphIndexFromOffset(document.Content.End));
        }
        finally
        {
            document.Close();
        }
    }

    [Fact]
    public void EditingAParagraph_RebuildsItFromWordOpenXmlAndKeepsTheOthers()
    {
        var (word, document) = Open("edited.docx");
        try
        {
            var service = NewService(document);
            Update(service);
            var before = service.VirtualParagraphs!.ToList();

            var second = document.Paragraphs[5].Range;
            // End - 1 keeps the paragraph mark, so the edit replaces text inside 第二条 without
            // merging it into the next paragraph.
            object start = second.Start, end = second.End - 1;
            document.Range(ref start, ref end).Text = "用語を定義する。";

            Assert.True(Update(service));
            var after = service.VirtualParagraphs!;
            // This is the second update to find changes, so the version is 2.
            Assert.Equal(2, service.Version);
            // An unchanged paragraph keeps the same instance. The edited paragraph is rebuilt but
            // keeps its ID and its list string.
            Assert.Same(before[3], after[3]);
            Assert.Equal(before[4].ID, after[4].ID);
            Assert.Equal(("第二条", "用語を定義する。"), (after[4].ListString, after[4].RevisionAppliedText));
            Assert.True(after[1].IsToc);

            // Nothing changed since: nothing to update.
            Assert.False(Update(service));
        }
        finally
        {
            document.Close();
        }
    }

    [Fact]
    public async Task MalformedXml_ParsesToNull()
    {
        var provider = new OOXmlParsedDocumentProvider(new OOXmlParserService(), null!);

        // An unclosed body gives null instead of throwing.
        Assert.Null(await provider.ParseWithRuntimeFallbackAsync("<w:document xmlns:w=\"urn:w\"><w:body>"));
    }

    /// <summary>
    /// The hidden characters are at offsets 3 to 5, which is 2 characters. The first paragraph
    /// shrinks from 0–6 to 0–4, and the second moves back by 2, from 6–10 to 4–8.
    /// </summary>
    [Fact]
    public async Task HiddenTextWordDoesNotCount_IsStripped_AndTheNextParagraphMovesBack()
    {
        var document = new Interop.Application().Documents.Add();
        document.Range(0, 0).Text = "第1条\r第2条";
        var fallback = new OOXmlParserRuntimeFallbackService(() => document);
        var parsed = new OOXmlDocument
        {
            Paragraphs = new[]
            {
                new OOXmlParagraph { Start = 0, End = 6, Text = "第1条XY\r", HiddenRanges = new[] { new OffsetRange(3, 5) } },
                new OOXmlParagraph { Start = 6, End = 10, Text = "第2条\r" },
            },
        };

        var result = (await fallback.ApplyRuntimeFallbackAsync(parsed)).Paragraphs;

        Assert.Equal((0, 4, "第1条\r"), (result[0].Start, result[0].End, result[0].Text));
        Assert.Equal((4, 8), (result[1].Start, result[1].End));
        document.Close();
    }

    /// <summary>
    /// Waits for the update on the test's thread, which made the Word window (the stand-in's
    /// windows are closed on the thread that made them).
    /// </summary>
    private static bool Update(VirtualDocumentService service) =>
        service.UpdateChangedVirtualParagraphs(CancellationToken.None).GetAwaiter().GetResult();

    private static VirtualDocumentService NewService(Interop.Document document) =>
        new(new WordDocument(document), new OOXmlService(new DocumentXmlLoader(document)), new UlidFactory());

    private static (Interop.Application word, Interop.Document document) Open(string name)
    {
        var path = Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N") + "-" + name);
        WriteDocument(path);
        Interop.Application word = new Interop.Application();
        return (word, word.Documents.Open(path));
    }

    /// <summary>
    /// A table of contents (a TOC field in its content control), 第一条 with "古い" deleted, 第二条,
    /// and a closing paragraph without a number.
    /// </summary>
    private static void WriteDocument(string path)
    {
        using var package = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
        var main = package.AddMainDocumentPart();
        var numbering = main.AddNewPart<NumberingDefinitionsPart>();
        numbering.Numbering = new W.Numbering(
            new W.AbstractNum(
                new W.Level(
                    new W.StartNumberingValue { Val = 1 },
                    new W.NumberingFormat { Val = W.NumberFormatValues.JapaneseCounting },
                    new W.LevelText { Val = "第%1条" }) { LevelIndex = 0 }) { AbstractNumberId = 1 },
            new W.NumberingInstance(new W.AbstractNumId { Val = 1 }) { NumberID = 1 });

        // Space is preserved so that leading and trailing spaces in the run text are kept.
        static W.Run Text(string text) => new(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve });
        static W.Run FieldChar(W.FieldCharValues type) => new(new W.FieldChar { FieldCharType = type });
        static W.Paragraph Paragraph(string paraId, params OpenXmlElement[] content) => new(content) { ParagraphId = paraId };
        static W.ParagraphProperties Article() => new(new W.NumberingProperties(new W.NumberingLevelReference { Val = 0 }, new W.NumberingId { Val = 1 }));

        // The TOC field begins in the second paragraph and ends in the third, so the field spans
        // both. The heading paragraph lies inside the same content control and also counts as TOC.
        var toc = new W.SdtBlock(
            new W.SdtProperties(new W.SdtContentDocPartObject(new W.DocPartGallery { Val = "Table of Contents" }, new W.DocPartUnique())),
            new W.SdtContentBlock(
                Paragraph("00000001", Text("目次")),
                Paragraph("00000002", FieldChar(W.FieldCharValues.Begin), new W.Run(new W.FieldCode(" TOC \\o \"1-3\" ")),
                    FieldChar(W.FieldCharValues.Separate), Text("第一条"), new W.Run(new W.TabChar()), Text("1")),
                Paragraph("00000003", Text("第二条"), new W.Run(new W.TabChar()), Text("1"), FieldChar(W.FieldCharValues.End))));

        main.Document = new W.Document(new W.Body(
            toc,
            Paragraph("00000004", Article(), Text("この法律は、"),
                new W.DeletedRun(new W.Run(new W.DeletedText(Deleted))) { Id = "1", Author = "A" }, Text("目的を定める。")),
            Paragraph("00000005", Article(), Text("定義を定める。")),
            Paragraph("00000006", Text("附則"))));
    }
}

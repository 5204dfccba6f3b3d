using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using Elsa.Services.ZenlalioMacroService;
using Elsa.Tests.WebView;
using Microsoft.Office.Interop.Word;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Elsa.Tests.Zenlalio;

/// <summary>
/// The Zenlalio macros as their dialogs call them: through IZenlalioMacroService, on a document
/// open in the Word stand-in.
/// </summary>
public class ZenlalioMacroServiceTests
{
    private readonly IZenlalioMacroService _service = new ZenlalioMacroService();

    /// <summary>
    /// Opens a new document holding the text, with the caret at <paramref name="caret"/>.
    /// </summary>
    private static Document OpenDocument(Application word, string text, int caret)
    {
        var document = word.Documents.Add();
        document.Range(0, 0).Text = text;
        document.Range(caret, caret).Select();
        return document;
    }

    [Fact]
    public void DateMacro_InsertsTheGivenDatesTextAtTheSelection()
    {
        UiThread.Run(() =>
        {
            var word = new Application();
            // Caret 4 sits just after "締結日：", so the date is inserted before "まで".
            var document = OpenDocument(word, "締結日：まで", 4);

            // A fixed "today" is passed, so the result does not depend on the clock even though
            // the date is explicit.
            _service.InsertDate(word, new DateInsertRequest
            {
                Date = "2024-05-03",
                FormatKind = ZenlalioDateFormatKind.Reiwa,
                UseWideDigits = true,
                IncludeWeekday = true,
                IncludeHoliday = true,
            }, new DateTime(2030, 1, 1));

            Assert.Equal("締結日：令和６年５月３日（金・祝）まで\r", document.Content.Text);
            // The caret ends after the inserted text: 4 + 13 characters of "令和６年５月３日（金・祝）" = 17.
            Assert.Equal(17, word.Selection.Start);
            document.Close(WdSaveOptions.wdDoNotSaveChanges);
        });
    }

    [Fact]
    public void NaturalPersonMacro_InsertsThePartyBlock_AndRefusesAPartyWithoutAName()
    {
        UiThread.Run(() =>
        {
            var word = new Application();
            var document = OpenDocument(word, "（署名欄）", 5);

            // A party without a name is refused before anything is inserted, so the text below
            // holds only one block.
            Assert.Throws<ArgumentException>(() => _service.InsertNaturalPersonParty(word, new NaturalPersonPartyRequest { PartyLabel = "甲", Address = "東京都" }));
            // The spaces around the address are trimmed in the output.
            _service.InsertNaturalPersonParty(word, new NaturalPersonPartyRequest { PartyLabel = "甲", Address = " 東京都千代田区１－１ ", Name = "山田太郎" });

            Assert.Equal("（署名欄）甲　住　所　東京都千代田区１－１\r　　氏　名　山田太郎\r", document.Content.Text);
            document.Close(WdSaveOptions.wdDoNotSaveChanges);
        });
    }

    [Fact]
    public void FinalizeMacro_AcceptsATrackedInsertionAndDeletion()
    {
        var path = Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N") + ".docx");
        // The document is written with the Open XML SDK, so it holds real tracked insertions and
        // deletions for Word to accept.
        using (var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            package.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(
                new W.Run(new W.Text("本契約は")),
                new W.InsertedRun(new W.Run(new W.Text("甲乙間の"))) { Id = "1", Author = "Alice" },
                new W.Run(new W.Text("取引に")),
                new W.DeletedRun(new W.Run(new W.DeletedText("一切"))) { Id = "2", Author = "Bob" },
                new W.Run(new W.Text("適用する。")))));
        }

        UiThread.Run(() =>
        {
            var word = new Application();
            var document = word.Documents.Open(path);

            _service.FinalizeDocument(word, new FinalizeSettingsRequest { AcceptAllRevisions = true });

            // The inserted text is kept and the deleted text is dropped.
            Assert.Equal("本契約は甲乙間の取引に適用する。\r", document.Content.Text);
            Assert.DoesNotContain("<w:ins ", document.WordOpenXML);
            Assert.DoesNotContain("<w:del ", document.WordOpenXML);
            document.Close(WdSaveOptions.wdDoNotSaveChanges);
        });
    }

    [Fact]
    public void InterestText_SplitsThePeriodByCalendarYear_AndCutsToTheYen()
    {
        // The first day is not counted: 2023-12-31 is divided by 365 and 2024-01-01 by 366 (a leap year).
        var text = _service.BuildInterestCalculationText(new InterestCalculationRequest
        {
            StartDate = "2023/12/30",
            EndDate = "2024/1/1",
            Principal = "1,000,000",
            InterestRate = "3",
            UseWideOutput = false,
        }, new DateTime(2030, 1, 1));

        // 1,000,000 × 3% ÷ 365 = 82.19 and ÷ 366 = 81.97; their sum, 164.16, is cut to 164 yen.
        Assert.Equal(
            "元本　1,000,000円\r利率　年3%\r期間　2023年12月30日から2024年1月1日まで（2日間）\r" +
            "計算　1,000,000円×3%×1日÷365日＋1,000,000円×3%×1日÷366日\r利息　164円（円未満切捨て）",
            text);
    }

    [Fact]
    public void ParseFlexibleDate_BlankIsToday_AndADayOutsideItsEraOrMonthIsRefused()
    {
        var today = new DateTime(2025, 6, 1);

        // A null date means today.
        Assert.Equal(today, _service.ParseFlexibleDate(null, today));
        // 元年 is the first year of the era, and the weekday in brackets is accepted.
        Assert.Equal(new DateTime(2019, 5, 1), _service.ParseFlexibleDate("令和元年５月１日（水）", today));
        // A date without a year takes the year of today.
        Assert.Equal(new DateTime(2025, 3, 15), _service.ParseFlexibleDate("３/１５", today));
        // Heisei ended on 30 April 2019, so 1 May of Heisei 31 lies outside its era.
        Assert.Throws<FormatException>(() => _service.ParseFlexibleDate("平成31年5月1日", today));
        // 2023 is not a leap year, so it has no 29 February.
        Assert.Throws<FormatException>(() => _service.ParseFlexibleDate("2023/2/29", today));
    }
}

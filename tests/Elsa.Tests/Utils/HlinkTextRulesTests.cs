using Elsa.Models;
using Elsa.Utils;
using Xunit;

namespace Elsa.Tests.Utils;

/// <summary>
/// The text rules the statute-link plugin (HlinkPlugin) rests on: the sentence shown in a link's
/// popover and the link found under a hovered caret.
/// </summary>
public class HlinkTextRulesTests
{
    [Fact]
    public void StatuteLinkPopover_ShowsTheSentenceHoldingTheLink()
    {
        var paragraph = "1. 民法第1条を参照する。次に刑法第2条を見る。以上。";
        var start = paragraph.IndexOf("刑法第2条");

        var sentence = SentenceExtractor.Extract(paragraph, start, start + "刑法第2条".Length);

        Assert.Equal("次に刑法第2条を見る。", sentence);
    }

    [Fact]
    public void StatuteLinkHover_FindsTheLinkUnderTheCaret_EndExcluded()
    {
        var entries = CollapsedSelectionSearcher.SortEntries(new[]
        {
            new OffsetRangeSelectionEntry<string>(new OffsetRange(10, 15), "second"),
            new OffsetRangeSelectionEntry<string>(new OffsetRange(0, 5), "first"),
        });

        Assert.Equal("second", CollapsedSelectionSearcher.FindContaining(entries, 12)?.Value);
        Assert.Equal("first", CollapsedSelectionSearcher.FindContaining(entries, 0)?.Value);
        Assert.Null(CollapsedSelectionSearcher.FindContaining(entries, 5));
    }
}

using Elsa.Utils;
using Xunit;

namespace Elsa.Tests.Utils;

/// <summary>
/// The servers count offsets in Unicode scalar values; the lint spans (LintService.Span.FromProto)
/// and statute links (HlinkPlugin) turn them into UTF-16 indices of the paragraph text.
/// </summary>
public class USVOffsetConverterTests
{
    [Fact]
    public void ServerOffsets_CountASurrogatePairAsOneCharacter()
    {
        // "𠮷" is one scalar value but two UTF-16 chars, so scalar offsets 2..3 ("家") are 3..4.
        var paragraph = "𠮷野家で";

        var start = USVOffsetConverter.ToUtf16Offset(paragraph, 2);
        var end = USVOffsetConverter.ToUtf16Offset(paragraph, 3);

        Assert.Equal("家", paragraph.Substring(start, end - start));
        Assert.Equal(paragraph.Length, USVOffsetConverter.ToUtf16Offset(paragraph, 99));
    }
}

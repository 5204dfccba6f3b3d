using Elsa.Services.LintService;
using Elsa.Services.OOXmlParserService;
using Newtonsoft.Json;
using Xunit;

namespace Elsa.Tests.Lint;

/// <summary>
/// The linter's wire data as the add-in reads it: spans counted in Unicode scalar values, and the
/// parser's snake_case enum strings.
/// </summary>
public class LintSpanTests
{
    [Fact]
    public void LintSpan_FromProto_CountsASurrogatePairAsOneCharacter()
    {
        // "𠮷" is one scalar value but two UTF-16 chars, so scalar offsets 2..3 ("家") are 3..4.
        var paragraphs = new[] { "前文", "𠮷野家で" };

        var span = Span.FromProto(new Elsa.Protos.NorsadexLinter.Span { Block = 1, Start = 2, End = 3 }, i => paragraphs[i]);

        Assert.Equal(1, span.Block);
        Assert.Equal("家", paragraphs[1].Substring(span.Start, span.End - span.Start));
    }

    [Fact]
    public void TextDirection_ReadsAndWritesSnakeCase()
    {
        Assert.Equal(TextDirection.TbRlV, JsonConvert.DeserializeObject<TextDirection>("\"tb_rl_v\""));
        Assert.Equal("\"lr_tb_v\"", JsonConvert.SerializeObject(TextDirection.LrTbV));
    }
}

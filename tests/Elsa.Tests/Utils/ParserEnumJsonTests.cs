using Elsa.Services.OOXmlParserService;
using Newtonsoft.Json;
using Xunit;

namespace Elsa.Tests.Utils;

/// <summary>
/// The parser's snake_case enum strings, read and written through SnakeToCamelEnumConverter as
/// TextDirection and NumberingType declare it. (Those enums' files are not in the build yet, so
/// the test declares an enum of the same form.)
/// </summary>
public class ParserEnumJsonTests
{
    [JsonConverter(typeof(SnakeToCamelEnumConverter))]
    private enum Direction
    {
        LrTb,
        TbRlV,
        ParagraphLevel1,
    }

    private sealed class ParsedParagraph
    {
        public Direction? TextDirection { get; set; }

        public Direction Numbering { get; set; }
    }

    [Fact]
    public void ParsedParagraphJson_ReadsAndWritesSnakeCaseEnumValues()
    {
        var paragraph = JsonConvert.DeserializeObject<ParsedParagraph>(
            "{\"TextDirection\":\"tb_rl_v\",\"Numbering\":\"paragraph_level_1\"}")!;

        Assert.Equal(Direction.TbRlV, paragraph.TextDirection);
        Assert.Equal(Direction.ParagraphLevel1, paragraph.Numbering);
        Assert.Equal("{\"TextDirection\":\"tb_rl_v\",\"Numbering\":\"paragraph_level1\"}", JsonConvert.SerializeObject(paragraph));
    }
}

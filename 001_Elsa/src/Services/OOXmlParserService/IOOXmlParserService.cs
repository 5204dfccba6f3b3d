/*
 * Parses OOXML from a string or a file path into an OOXmlDocument that may be null, and exposes a
 * DocumentReparsed event that carries an OOXmlDocument; the enums here use
 * SnakeToCamelEnumConverter for JSON.
 */
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System;

namespace Elsa.Services.OOXmlParserService;

public interface IOOXmlParserService
{
    event Action<OOXmlDocument>? DocumentReparsed;

    /// <summary>
    /// OOXMLをパースしてドキュメント構造を取得
    /// </summary>
    /// <param name="xmlString">パースするOOXML文字列</param>
    /// <returns>パースされたドキュメント、エラーの場合はnull</returns>
    Task<OOXmlDocument?> ParseOOXmlAsync(string xmlString, CancellationToken cancellationToken = default);

    /// <summary>
    /// ファイルからOOXMLをパースしてドキュメント構造を取得
    /// </summary>
    /// <param name="filePath">パースするファイルのパス</param>
    /// <returns>パースされたドキュメント、エラーの場合はnull</returns>
    Task<OOXmlDocument?> ParseOOXmlFileAsync(string filePath, CancellationToken cancellationToken = default);
}

/// <summary>
/// Numbering styles read and written through SnakeToCamelEnumConverter; renaming or reordering
/// members can change how they map to JSON or to integers, so add new members with care.
/// </summary>
[JsonConverter(typeof(SnakeToCamelEnumConverter))]
public enum NumberingType
{
    /// <summary>
    /// ParagraphDecimal is declared first, so it is default(NumberingType) and an unset value reads
    /// as this style.
    /// </summary>
    ParagraphDecimal,
    ParenDecimal,
    CircledNumber,
    ParenRepeatedLowerLetter,
    ParenRepeatedUpperLetter,
    ParenLowerRoman,
    ParenUpperRoman,
    ParenAiueo,
    ParenIroha,
    ParenLowerRomanTrailing,
    ParenUpperRomanTrailing,
    ParenAiueoTrailing,
    ParenIrohaTrailing,
    ParenLowerLetterTrailing,
    ParenUpperLetterTrailing,
    ParenDecimalTrailing,
    /// <summary>
    /// Bare styles mirror the letter, Roman, aiueo and iroha styles above without the Paren prefix.
    /// </summary>
    BareLowerRoman,
    BareUpperRoman,
    BareAiueo,
    BareIroha,
    BareLowerLetter,
    BareUpperLetter,

    /// <summary>
    /// English article, chapter and section styles each come in a decimal and a Roman form.
    /// </summary>
    EnglishArticleDecimal,
    EnglishArticleRoman,

    EnglishChapterDecimal,
    EnglishChapterRoman,
    EnglishSectionDecimal,
    EnglishSectionRoman,

    /// <summary>
    /// Jou to Moku have Kanji forms below, and Jou also has branch and no-suffix forms.
    /// </summary>
    Jou,
    Shou,
    Setu,
    Kou,
    Moku,

    JouBranch,
    JouNoSuffix,
    JouKanjiBranch,
    JouKanji,
    ShouKanji,
    SetuKanji,
    KouKanji,
    MokuKanji,
    JouKanjiNoSuffix,

    /// <summary>
    /// ParagraphLevel1 to ParagraphLevel7 cover seven levels.
    /// </summary>
    NoNumberingFirstParagraph,
    JapaneseKanjiNumber,      // 漢数字番号
    ParagraphLevel1,          // 段落番号レベル1
    ParagraphLevel2,          // 段落番号レベル2
    ParagraphLevel3,          // 段落番号レベル3
    ParagraphLevel4,          // 段落番号レベル4
    ParagraphLevel5,          // 段落番号レベル5
    ParagraphLevel6,          // 段落番号レベル6
    ParagraphLevel7,          // 段落番号レベル7
}

/// <summary>
/// Kind of special indent, first-line or hanging; FirstLine is declared first, so it is the default
/// value.
/// </summary>
[JsonConverter(typeof(SnakeToCamelEnumConverter))]
public enum SpecialIndentKind
{
    FirstLine,
    Hanging,
}

/*
 * Declares text classifiers that each report whether a string matches one heading or numbering
 * style. The styles include articles with and without variants, decimals, kanji paragraphs,
 * general conditions, English articles and sections, appendices and patent headers.
 */
namespace Elsa.Models;

public interface IMatchers
{
    bool IsArticle(string text);
    bool IsArticleWithDot(string text);
    bool IsArticleWithoutJou(string text);
    bool IsDecimal(string text);
    bool IsKanjiParagraph(string text);
    bool IsGeneralConditions(string text);
    bool IsEnglishArticle(string text);
    bool IsEnglishSection(string text);
    bool IsAppendix(string text);
    /// <summary>
    ///  【特許請求の範囲】【発明の名称】【背景技術】【先行技術文献】【発明の概要】【解決しようとする課題】
    /// 【課題を解決するための手段】【発明の効果】【図面の簡単な説明】【発明を実施するための形態】
    /// 【産業上の利用可能性】【符号の説明】【明細書の添付ファイル】【擬似ファイル】【要約】
    /// 【図１】～【図９９９】【書類名】【書類名称】【整理番号】【提出日】【あて先】【出願人】
    /// 【代表者】【納付金額】【提出物件】
    /// </summary>
    bool IsPatentHeader(string text);
}

/*
 * Classifies a line of text by regular expressions whose patterns live in Elsa.Texts.Regexes. Each
 * public method maps null to an empty string and tests one or more of the shared static regexes.
 * Most are single tests. The English checks reject text that also matches the Sec pattern. The
 * appendix check first strips four fixed texts and then accepts any of three patterns. There is no
 * state beyond the regexes, so one instance can serve any caller.
 */
using System;
using System.Text.RegularExpressions;

namespace Elsa.Models
{
    public sealed class DefaultMatchers : IMatchers
    {
        #region Compiled Regexes
        // 第1条～第9999条 / 91条の2
        private static readonly Regex ArticleRegex = new(Elsa.Texts.Regexes.ARTICLE_NUM_PYTHON_FORMAT, RegexOptions.Compiled);
        // 第1条～第400条 / 91の2 / 入...の2
        private static readonly Regex GyouzaAllRegex = new(Elsa.Texts.Regexes.GYOUZA_ALL_MATCHED, RegexOptions.Compiled);
        // 1条～400条
        private static readonly Regex GyouzaRegex = new(Elsa.Texts.Regexes.GYOUZA_CONDITION_MATCHED_NEW, RegexOptions.Compiled);
        // 第1 または 第399
        private static readonly Regex DecimalRegex = new(Elsa.Texts.Regexes.CHECK_KETA_MATCHER_NEW, RegexOptions.Compiled);
        // 第一条～第百九十九条
        private static readonly Regex KanjiRegex = new(Elsa.Texts.Regexes.CHECK_ZENKAKU_MATCHER_NEW, RegexOptions.Compiled);
        // 一般の条件
        private static readonly Regex GeneralConditionsRegex = new(Elsa.Texts.Regexes.IPPAN_JOBUN_MATCHER_NEW, RegexOptions.Compiled);
        // Article1～999（大文字小文字無視）, Article1-1, Article1-2-1, Article1-2-1-12
        private static readonly Regex EnglishArticleRegex = new(Elsa.Texts.Regexes.ENGLISH_ARTICLE_MATCHER_NEW, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        // Section1～999（大文字小文字無視）, Section1-1, Section1-2-1, Section1-2-1-12
        private static readonly Regex EnglishSectionRegex = new(Elsa.Texts.Regexes.ENGLISH_SECTION_MATCHER_NEW, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        // Sec.1, Sec.1-1, サブ
        private static readonly Regex EnglishSecRegex = new(Elsa.Texts.Regexes.ENGLISH_SEC_MATCHER_NEW, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        // 附則（新形式）
        private static readonly Regex AppendixNewRegex = new(Elsa.Texts.Regexes.APPENDIX_NEW_MATCHER_NEW, RegexOptions.Compiled);
        // 附則（旧形式）
        private static readonly Regex AppendixOldRegex = new(Elsa.Texts.Regexes.APPENDIX_OLD_MATCHER_NEW, RegexOptions.Compiled);
        // 附則（第Ｎ条形式）
        private static readonly Regex AppendixSectionNewRegex = new(Elsa.Texts.Regexes.APPENDIX_SECTION_NEW_MATCHER_NEW, RegexOptions.Compiled);
        // 行頭ヘッダ（【 〔 [ ｛ 〈 《 「 より始まる角括弧形式）
        private static readonly Regex PatentHeaderRegex = new(Elsa.Texts.Regexes.PATENT_HEADER_MATCHER_NEW, RegexOptions.Compiled);
        #endregion

        public bool IsArticle(string text)
        {
            // Null becomes an empty string, so the result is whatever the pattern does with empty
            // input; no exception is thrown.
            return ArticleRegex.IsMatch(text ?? string.Empty);
        }

        public bool IsArticleWithDot(string text)
        {
            return GyouzaAllRegex.IsMatch(text ?? string.Empty);
        }

        public bool IsArticleWithoutJou(string text)
        {
            return GyouzaRegex.IsMatch(text ?? string.Empty);
        }

        public bool IsDecimal(string text)
        {
            return DecimalRegex.IsMatch(text ?? string.Empty);
        }

        public bool IsKanjiParagraph(string text)
        {
            return KanjiRegex.IsMatch(text ?? string.Empty);
        }

        public bool IsGeneralConditions(string text)
        {
            return GeneralConditionsRegex.IsMatch(text ?? string.Empty);
        }

        public bool IsEnglishArticle(string text)
        {
            string t = text ?? string.Empty;
            // Text matching both the Article and Sec patterns counts as not an article.
            return EnglishArticleRegex.IsMatch(t) && !EnglishSecRegex.IsMatch(t);
        }

        public bool IsEnglishSection(string text)
        {
            string t = text ?? string.Empty;
            // Same exclusion as IsEnglishArticle: a Sec match wins over a Section match.
            return EnglishSectionRegex.IsMatch(t) && !EnglishSecRegex.IsMatch(t);
        }

        public bool IsAppendix(string text)
        {
            // The four texts are removed in order, each everywhere it occurs, before any pattern
            // is tried.
            string t = (text ?? string.Empty)
                .Replace(Elsa.Texts.Regexes.APPENDIX_IGNORED_TEXT_1, string.Empty)
                .Replace(Elsa.Texts.Regexes.APPENDIX_IGNORED_TEXT_2, string.Empty)
                .Replace(Elsa.Texts.Regexes.APPENDIX_IGNORED_TEXT_3, string.Empty)
                .Replace(Elsa.Texts.Regexes.APPENDIX_IGNORED_TEXT_4, string.Empty);
            // Short-circuits on the first of the three appendix patterns that matches.
            return AppendixNewRegex.IsMatch(t) || AppendixOldRegex.IsMatch(t) || AppendixSectionNewRegex.IsMatch(t);
        }

        public bool IsPatentHeader(string text)
        {
            return PatentHeaderRegex.IsMatch(text ?? string.Empty);
        }
    }
}

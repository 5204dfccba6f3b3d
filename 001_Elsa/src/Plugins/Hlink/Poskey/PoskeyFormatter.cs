/*
 * Turns a position key, or its parsed form, into the reference text used for headings. The string
 * overload parses with PoskeyParser.Parse and returns an empty string when that yields null. The
 * PoskeyInfo overload writes a prefix chosen by SozaiBunrui. It then writes, according to
 * UsageType, the Hen-to-Moku levels, the Jou-Kou-Gou levels or the raw HeadString. Each numeric
 * part goes through ToString, which picks Kanji or Arabic digits from the NumberFormat, and the
 * class keeps no state beyond two read-only lookup tables.
 */
#define LAWEP_PLATFORM_win
#region using

using System.Text;
using Elsa.Plugins.NumberingPlugin;

#endregion

namespace Elsa.Plugins.Hlink.Poskey
{
    /// <summary>
    /// パースキーから条、項、号（～等）及びそれらの特殊文字（改正等）を取り出して条見出しに使用する文字列を生成する。
    /// 記載がない場合は空文字。
    /// </summary>
    public static class PoskeyFormatter
    {
        #region 条見出し文字列生成

        /// <summary>
        /// パースキー文字列から改正情報を表す文字列を生成する
        /// </summary>
        /// <param name="poskey">条項号等のパースキー</param>
        /// <param name="format">号等を表現する数字のフォーマット</param>
        public static string ToArticleText(string poskey, NumberFormat format)
        {
            // Parse returns null for null, blank or too-short keys, so those give empty text
            // rather than an exception.
            PoskeyInfo info = PoskeyParser.Parse(poskey);

            if (info == null)
            {
                return string.Empty;
            }

            return ToArticleText(info, format);
        }

        /// <summary>
        /// パースキー文字列から改正情報を表す文字列を生成する
        /// </summary>
        /// <param name="info">条項号等のパースキー解析情報</param>
        /// <param name="format">号等を表現する数字のフォーマット</param>
        public static string ToArticleText(PoskeyInfo info, NumberFormat format)
        {
            // Requires a non-null info; only the string overload guards against null.
            StringBuilder builder = new StringBuilder();

            // The prefix goes first; for example, SeiteiFusoku with Jou 5 and Kou 2 in Arabic
            // format gives 附則の、5条、2項.
            Append(builder, info);

            // UsageType values not listed here, such as None, add nothing after the prefix.
            switch (info.UsageType)
            {
                case PoskeyUsageType.HenSyouSetsu:
                    if (info.HenSyouSetsu != null)
                    {
                        Append(builder, info.HenSyouSetsu, format);
                    }
                    break;

                case PoskeyUsageType.JouKouGou:
                    if (info.JouKouGou != null)
                    {
                        Append(builder, info.JouKouGou, format);
                    }
                    break;

                case PoskeyUsageType.HeadString:
                    builder.Append(info.HeadString ?? string.Empty);
                    break;
            }

            return builder.ToString();
        }

        /// <summary>
        /// 資材分類を表す文字列を追加する
        /// </summary>
        static void Append(StringBuilder builder, PoskeyInfo info)
        {
            // Other SozaiBunrui values, including Honsoku and Unknown, add no prefix.
            switch (info.SozaiBunrui)
            {
                case SozaiBunrui.SeiteiFusoku:
                    builder.Append("附則の");
                    break;

                case SozaiBunrui.KaiseiFusoku:
                    builder.Append("改正附則の");
                    break;
            }
        }

        /// <summary>
        /// 編章節型条文の改正情報を文字列に追記する
        /// </summary>
        static void Append(StringBuilder builder, HenSyouSetsuInfo info, NumberFormat format)
        {
            // Every present level is preceded by "、", so with no prefix the text begins with it;
            // for example, Syou 2 and Setsu 1 alone give "、2章、1節".
            if (info.Hen.HasValue)
            {
                builder.Append("、");
                Append(builder, info.Hen, format, "編");
            }

            if (info.Syou.HasValue)
            {
                builder.Append("、");
                Append(builder, info.Syou, format, "章");
            }

            if (info.Setsu.HasValue)
            {
                builder.Append("、");
                Append(builder, info.Setsu, format, "節");
            }

            if (info.Kan.HasValue)
            {
                builder.Append("、");
                Append(builder, info.Kan, format, "款");
            }

            if (info.Moku.HasValue)
            {
                builder.Append("、");
                Append(builder, info.Moku, format, "目");
            }
        }

        /// <summary>
        /// 条文の改正情報を文字列に追記する
        /// </summary>
        static void Append(StringBuilder builder, JouKouGouInfo info, NumberFormat format)
        {
            // Each level is checked on its own, so a missing Kou does not stop Gou from being
            // written.
            if (info.Jou.HasValue)
            {
                builder.Append("、");
                Append(builder, info.Jou, format, "条");
            }

            if (info.Kou.HasValue)
            {
                builder.Append("、");
                Append(builder, info.Kou, format, "項");
            }

            if (info.Gou.HasValue)
            {
                builder.Append("、");
                Append(builder, info.Gou, format, "号");
            }

            // GouSaibun1 indexes the rokusu table with no separator before it; 0, negative values
            // and values past the table's end write nothing.
            if (info.GouSaibun1 > 0 && info.GouSaibun1 < rokusu.Length)
            {
                builder.Append(rokusu[info.GouSaibun1]);
            }

            // GouSaibun2 is written as a plain integer in full-width parentheses and ignores the
            // NumberFormat, so 3 gives （3）.
            if (info.GouSaibun2 > 0)
            {
                builder.Append("（");
                builder.Append(info.GouSaibun2);
                builder.Append("）");
            }

            // GouSaibun3 picks an entry of the roman table, which is written inside full-width
            // parentheses and has the same bounds check as GouSaibun1.
            if (info.GouSaibun3 > 0 && info.GouSaibun3 < roman.Length)
            {
                builder.Append("（");
                builder.Append(roman[info.GouSaibun3]);
                builder.Append("）");
            }
        }

        /// <summary>
        /// 枝番二桁の改正情報を文字列に追記する
        /// </summary>
        static void Append(StringBuilder builder, BranchNumber2 num, NumberFormat format, string suffix)
        {
            // The parent is written unconditionally because callers reach here only after
            // HasValue; for example, (3, 2) with the suffix 項 gives 3項の2.
            builder.Append(ToString(num.Oya, format));
            builder.Append(suffix);

            if (num.Eda > 0)
            {
                builder.Append("の");
                builder.Append(ToString(num.Eda, format));
            }
        }

        /// <summary>
        /// 枝番三桁の改正情報を文字列に追記する
        /// </summary>
        static void Append(StringBuilder builder, BranchNumber3 num, NumberFormat format, string suffix)
        {
            builder.Append(ToString(num.Oya, format));
            builder.Append(suffix);

            // Each branch is checked separately, so (3, 0, 4) with 節 gives 3節の4.
            if (num.Eda1 > 0)
            {
                builder.Append("の");
                builder.Append(ToString(num.Eda1, format));
            }

            if (num.Eda2 > 0)
            {
                builder.Append("の");
                builder.Append(ToString(num.Eda2, format));
            }
        }

        /// <summary>
        /// 枝番4桁の改正情報を文字列に追記する
        /// </summary>
        static void Append(StringBuilder builder, BranchNumber4 num, NumberFormat format, string suffix)
        {
            // The same pattern is extended to three branches; for example, (12, 2, 0, 0) with 条
            // gives 12条の2.
            builder.Append(ToString(num.Oya, format));
            builder.Append(suffix);

            if (num.Eda1 > 0)
            {
                builder.Append("の");
                builder.Append(ToString(num.Eda1, format));
            }

            if (num.Eda2 > 0)
            {
                builder.Append("の");
                builder.Append(ToString(num.Eda2, format));
            }

            if (num.Eda3 > 0)
            {
                builder.Append("の");
                builder.Append(ToString(num.Eda3, format));
            }
        }

        /// <summary>
        /// 改正情報の枝番をフォーマットに従って文字列化する
        /// </summary>
        static string ToString(int number, NumberFormat format)
        {
            // Any NumberFormat other than Kanji falls back to the integer's own ToString, the same
            // as Arabic.
            switch (format)
            {
                case NumberFormat.Kanji:
                    // The Kanji conversion is delegated to NumberConverter from the numbering
                    // plugin.
                    return NumberConverter.ConvertToKanji(number);
                case NumberFormat.Arabic:
                    return number.ToString();
                default:
                    return number.ToString();
            }
        }

        /// <summary>
        /// 号細分一段階目の文字
        /// </summary>
        static readonly string[] rokusu = new[]
        {
            string.Empty,
            "{}", "[]", "{[}]", "[{]}", "{{}}", "[[]]", "{[{}]}", "[{[]}]", "{[{}]}", "[{[]}]", "{[{[]}]}", "[{[{]}]}", "[{[{[]}]}]",
            "{}", "[]", "{[}]", "[{]}", "{{}}", "[[]]",
            "[20]", "[21]", "[22]", "[23]", "[24]", "[25]", "[26]", "[27]", "[28]", "[29]",
            "[30]", "[31]", "[32]", "[33]", "[34]", "[35]", "[36]", "[37]", "[38]", "[39]",
            "[40]", "[41]", "[42]", "[43]", "[44]", "[45]", "[46]", "[47]",
        };

        /// <summary>
        /// ローマ字関係特殊文字
        /// </summary>
        static readonly string[] roman = new[]
        {
            string.Empty,
            "Ａ", "Ｂ", "Ｃ", "Ｄ", "Ｅ", "Ｆ", "Ｇ", "Ｈ", "Ｉ", "Ｊ", "Ｋ", "Ｌ", "Ｍ", "Ｎ", "Ｏ", "Ｐ", "Ｑ", "Ｒ", "Ｓ", "Ｔ", "Ｕ", "Ｖ", "Ｗ", "Ｘ", "Ｙ", "Ｚ",
            "ａ", "ｂ", "ｃ", "ｄ",
        };

        #endregion
    }
}

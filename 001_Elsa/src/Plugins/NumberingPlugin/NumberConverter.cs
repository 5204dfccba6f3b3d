using System.Text;

namespace Elsa.Plugins.NumberingPlugin
{
    /// <summary>
    /// Writes numbers as they appear in article numbers: half-width digits, full-width digits or
    /// kanji numerals (12 gives "12", "１２" or "十二").
    /// </summary>
    public static class NumberConverter
    {
        private const string KanjiDigits = "〇一二三四五六七八九";

        public static string ConvertToText(int number, LabelType type)
        {
            switch (type)
            {
                case LabelType.ZenkakuNum:
                    return ConvertToZenkaku(number);
                case LabelType.Kanji:
                    return ConvertToKanji(number);
                default:
                    return number.ToString();
            }
        }

        /// <summary>
        /// Full-width digits: 105 gives "１０５".
        /// </summary>
        public static string ConvertToZenkaku(int number)
        {
            var builder = new StringBuilder();
            foreach (var c in number.ToString())
            {
                builder.Append(c >= '0' && c <= '9' ? (char)('０' + (c - '0')) : c);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Kanji numerals with the unit characters, as statutes write them: 10 gives "十", 23 gives
        /// "二十三", 105 gives "百五", 2010 gives "二千十", 0 gives "〇". Numbers from ten thousand up
        /// are written with 万.
        /// </summary>
        public static string ConvertToKanji(int number)
        {
            if (number == 0)
            {
                return KanjiDigits[0].ToString();
            }

            if (number < 0)
            {
                return "-" + ConvertToKanji(-number);
            }

            var builder = new StringBuilder();
            if (number >= 10000)
            {
                builder.Append(ConvertToKanji(number / 10000)).Append('万');
                number %= 10000;
            }

            AppendUnit(builder, number / 1000, '千');
            AppendUnit(builder, number / 100 % 10, '百');
            AppendUnit(builder, number / 10 % 10, '十');
            if (number % 10 != 0)
            {
                builder.Append(KanjiDigits[number % 10]);
            }

            return builder.ToString();
        }

        private static void AppendUnit(StringBuilder builder, int digit, char unit)
        {
            // One of a unit is written by the unit alone: 十, not 一十.
            if (digit == 0)
            {
                return;
            }

            if (digit > 1)
            {
                builder.Append(KanjiDigits[digit]);
            }

            builder.Append(unit);
        }
    }
}

/*
 * Holds the parsed fields of one position key and defines an ordering over such keys.
 * PoskeyParser.Parse builds the instances and sets at most one of HenSyouSetsu, JouKouGou or
 * HeadString, according to UsageType. Comparison works in layers. Null sorts before non-null, then
 * UsageType ranks decide. Within one type the levels are compared from largest to smallest, each
 * branch number parent first and branches after. KeyType, SozaiBunrui, SozaiSyubetsu,
 * KaiseiFusokuHouCd, KaiseiFusokuSozai, Danraku and TableInfo never affect the order.
 */
#define LAWEP_PLATFORM_win
using System;

namespace Elsa.Plugins.Hlink.Poskey
{
    /// <summary>
    /// 条項号等のパースキー解析結果
    /// </summary>
    public class PoskeyInfo
    {
        /// <summary>
        /// 条項号等のパースキー解析結果
        /// </summary>
        /// <param name="keyType">パースキー固有識別子の文字列表現。例: "K01-1"</param>
        /// <param name="sozaiBunrui">本則または改正分などの資材分類識別子</param>
        /// <param name="sozaiSyubetsu">資材種別識別子</param>
        /// <param name="kaiseiFusokuHouCd">改正附則の場合は、どの法令に対する改正附則かを示す情報</param>
        /// <param name="kaiseiFusokuSozai">改正附則を法令で改正している場合は、本則か改正分かの区別</param>
        /// <param name="usageType">条項号等で利用できる要素の文字列表現。例: "1" or "2", "3"</param>
        /// <param name="danraku">段落番号</param>
        /// <param name="tableInfo">表情報のパースキー</param>
        /// <param name="henSyouSetsu">編章節形式、usageType != HenSyouSetsu の場合は null</param>
        /// <param name="jouKouGou">条項号形式、usageType != JouKouGou の場合は null</param>
        /// <param name="headString">目次のみ利用できる、パースキーの代わりに使われる特別な文字列</param>
        public PoskeyInfo(string keyType, SozaiBunrui sozaiBunrui, string sozaiSyubetsu, string kaiseiFusokuHouCd,
            SozaiBunrui? kaiseiFusokuSozai, PoskeyUsageType usageType, int danraku, string tableInfo,
            HenSyouSetsuInfo henSyouSetsu, JouKouGouInfo jouKouGou, string headString)
        {
            // Arguments are stored unchecked; nothing enforces that the filled position part
            // matches usageType.
            KeyType = keyType;
            SozaiBunrui = sozaiBunrui;
            SozaiSyubetsu = sozaiSyubetsu;
            KaiseiFusokuHouCd = kaiseiFusokuHouCd;
            KaiseiFusokuSozai = kaiseiFusokuSozai;
            UsageType = usageType;
            Danraku = danraku;
            TableInfo = tableInfo;
            HenSyouSetsu = henSyouSetsu;
            JouKouGou = jouKouGou;
            HeadString = headString;
        }
        #region Propaties

        /// <summary>
        /// パースキー固有識別子の文字列表現。
        /// </summary>
        /// <remarks>例: "K01-1"</remarks>
        public string KeyType { get; }

        /// <summary>
        /// 本則または改正分などの資材分類識別子
        /// </summary>
        public SozaiBunrui SozaiBunrui { get; }

        /// <summary>
        /// 資材種別識別子
        /// </summary>
        public string SozaiSyubetsu { get; }

        /// <summary>
        /// 改正附則の場合は、どの法令に対する改正附則かを示す情報
        /// </summary>
        public string KaiseiFusokuHouCd { get; }

        /// <summary>
        /// 改正附則を法令で改正している場合は、本則か改正分かの区別
        /// </summary>
        public SozaiBunrui? KaiseiFusokuSozai { get; }

        /// <summary>
        /// 条項号等で利用できる要素の文字列表現。
        /// </summary>
        /// <remarks>例: "1" or "2", "3", "8"</remarks>
        public PoskeyUsageType UsageType { get; }

        /// <summary>
        /// 段落番号
        /// </summary>
        public int Danraku { get; }

        /// <summary>
        /// 表情報のパースキー
        /// </summary>
        public string TableInfo { get; }

        /// <summary>
        /// 編章節型の条文を備えた法令であれば、ここに編章節の枝番情報が格納される
        /// </summary>
        /// <remarks>
        /// UsageType が HenSyouSetsu の場合のみ格納される。
        /// UsageType が HenSyouSetsu でない場合は null になる。
        /// </remarks>
        public HenSyouSetsuInfo HenSyouSetsu { get; }

        /// <summary>
        /// 条項号形式の条文を備えた法令であれば、ここに条項号の枝番情報が格納される
        /// </summary>
        /// <remarks>
        /// UsageType が JouKouGou の場合のみ格納される。
        /// UsageType が JouKouGou でない場合は null になる。
        /// </remarks>
        public JouKouGouInfo JouKouGou { get; }

        /// <summary>
        /// 目次では、パースキーの代わりにこのような文章が格納される。
        /// </summary>
        public string HeadString { get; }

        #endregion Propaties

        #region 別表、様式台用比較

        /// <summary>
        /// "条項号等の特定パースキー" と "条項号等の特定パースキー" を比較する
        /// </summary>
        /// <returns>
        /// poskeyA が指す条項号等が最初に来るのなら負の値
        /// 両方とも符号が指す条項号等が同じなら 0 
        /// poskeyB が指す条項号等が最初に来るのなら正の値
        /// </returns>
        /// <remarks>
        /// パース全体の条項号等で解析してから比較する。
        /// </remarks>
        public static int Compare(string poskeyA, string poskeyB)
        {
            // Each key is parsed in full; a null key, or one that Parse rejects, becomes null and
            // therefore sorts first.
            PoskeyInfo infoA = poskeyA != null ? PoskeyParser.Parse(poskeyA) : null;
            PoskeyInfo infoB = poskeyB != null ? PoskeyParser.Parse(poskeyB) : null;

            return Compare(infoA, infoB);
        }

        /// <summary>
        /// "条項号等の特定パースキー" と "条項号等の特定パースキー" を比較する
        /// </summary>
        /// <returns>
        /// a が指す条項号等が最初に来るのなら負の値
        /// 両方とも符号が指す条項号等が同じなら 0 
        /// b が指す条項号等が最初に来るのなら正の値
        /// </returns>
        /// <remarks>
        /// 条、項、号とも枝番を含めて比較する。
        /// </remarks>
        public static int Compare(PoskeyInfo a, PoskeyInfo b)
        {
            // Null ranks lowest: null against null is 0, null against a parsed key is -1, and the
            // reverse is 1.
            if (a == null && b == null)
            {
                return 0;
            }

            if (a == null)
            {
                return -1;
            }

            if (b == null)
            {
                return 1;
            }

            // Keys of different usage types are never compared field by field; the rank alone
            // decides, so any HeadString key comes before any JouKouGou key (0 against 2).
            int ka = GetUsageKey(a.UsageType);
            int kb = GetUsageKey(b.UsageType);

            int kayaku = ka.CompareTo(kb);

            if (kayaku != 0)
            {
                return kayaku;
            }

            int hikaku;

            // Both sides share a rank here, so switching on a's type is enough; unlisted types,
            // all ranked 3, land in the default branch and compare equal.
            switch (a.UsageType)
            {
                case PoskeyUsageType.HeadString:
                    // The ordinal comparison uses UTF-16 code units rather than culture order, and
                    // a null string sorts before any other string.
                    hikaku = CompareHeadString(a.HeadString, b.HeadString);
                    break;

                case PoskeyUsageType.HenSyouSetsu:
                    // Within one usage type either part may still be null, for example when the
                    // key had no sixth field; the helper ranks null first.
                    hikaku = Compare(a.HenSyouSetsu, b.HenSyouSetsu);
                    break;

                case PoskeyUsageType.JouKouGou:
                    hikaku = Compare(a.JouKouGou, b.JouKouGou);
                    break;


                default:
                    hikaku = 0;
                    break;
            }

            return hikaku;
        }

        /// <summary>
        /// 比較用整数値を取得する
        /// </summary>
        private static int GetUsageKey(PoskeyUsageType u)
        {
            // Ranks the usage types for the first ordering step; anything unlisted, including
            // None, shares the last rank, 3.
            switch (u)
            {
                case PoskeyUsageType.HeadString:
                    return 0;
                case PoskeyUsageType.HenSyouSetsu:
                    return 1;
                case PoskeyUsageType.JouKouGou:
                    return 2;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// パースキーの見出し文字列を比較する
        /// </summary>
        private static int CompareHeadString(string a, string b)
        {
            return String.Compare(a, b, StringComparison.Ordinal);
        }

        /// <summary>
        /// 編章節で比較する
        /// </summary>
        private static int Compare(HenSyouSetsuInfo a, HenSyouSetsuInfo b)
        {
            // Uses the same null ordering as the outer Compare.
            if (a == null && b == null)
            {
                return 0;
            }

            if (a == null)
            {
                return -1;
            }

            if (b == null)
            {
                return 1;
            }

            int hikaku;

            // Levels are compared from Hen down to Moku and the first difference wins, so Hen 1
            // against Hen 2 is negative whatever Syou holds.
            hikaku = Compare(a.Hen, b.Hen);
            if (hikaku != 0)
            {
                return hikaku;
            }

            hikaku = Compare(a.Syou, b.Syou);
            if (hikaku != 0)
            {
                return hikaku;
            }

            hikaku = Compare(a.Setsu, b.Setsu);
            if (hikaku != 0)
            {
                return hikaku;
            }

            hikaku = Compare(a.Kan, b.Kan);
            if (hikaku != 0)
            {
                return hikaku;
            }

            return Compare(a.Moku, b.Moku);
        }

        /// <summary>
        /// 条項号で比較する
        /// </summary>
        private static int Compare(JouKouGouInfo a, JouKouGouInfo b)
        {
            if (a == null && b == null)
            {
                return 0;
            }

            if (a == null)
            {
                return -1;
            }

            if (b == null)
            {
                return 1;
            }

            int hikaku;

            // 条、項、号
            hikaku = Compare(a.Jou, b.Jou);
            if (hikaku != 0) return hikaku;
            // Jou decides first; for example, (5,0,0,0) against (5,2,0,0) differs at the first
            // branch, so the plain Jou sorts before its branch.
            hikaku = Compare(a.Kou, b.Kou);
            if (hikaku != 0) return hikaku;
            hikaku = Compare(a.Gou, b.Gou);
            if (hikaku != 0) return hikaku;

            // 号細分
            hikaku = a.GouSaibun1.CompareTo(b.GouSaibun1);
            // Subdivisions compare as plain integers, whatever marks the formatter shows for them.
            if (hikaku != 0) return hikaku;
            // 二桁目: （）算用数字
            hikaku = a.GouSaibun2.CompareTo(b.GouSaibun2);
            if (hikaku != 0) return hikaku;
            // 三桁目: （）ローマ字
            hikaku = a.GouSaibun3.CompareTo(b.GouSaibun3);
            if (hikaku != 0) return hikaku;
            // GouSaibun4 is the last tie-breaker; if it is equal too, the two positions compare as
            // identical.
            hikaku = a.GouSaibun4.CompareTo(b.GouSaibun4);

            return hikaku;
        }

        /// <summary>
        /// 枝番二桁の枝番をまとめて比較する
        /// </summary>
        private static int Compare(BranchNumber2 a, BranchNumber2 b)
        {
            // Expects both arguments to be non-null, which holds because Parse always creates
            // them. The parent is compared first, then the branch, so (3,0) sorts before (3,1) and
            // (3,9) before (4,0).
            int hikaku;

            // 親
            hikaku = a.Oya.CompareTo(b.Oya);
            if (hikaku != 0)
            {
                return hikaku;
            }

            // 枝
            return a.Eda.CompareTo(b.Eda);
        }

        /// <summary>
        /// 枝番三桁の枝番をまとめて比較する
        /// </summary>
        private static int Compare(BranchNumber3 a, BranchNumber3 b)
        {
            // Compares parent, then Eda1, then Eda2. Missing parts parse as 0, so "3" equals
            // "3.0.0" and sorts before "3.0.1".
            int hikaku;

            // 親
            hikaku = a.Oya.CompareTo(b.Oya);
            if (hikaku != 0)
            {
                return hikaku;
            }

            // 枝1
            hikaku = a.Eda1.CompareTo(b.Eda1);
            if (hikaku != 0)
            {
                return hikaku;
            }

            // 枝2
            return a.Eda2.CompareTo(b.Eda2);
        }

        /// <summary>
        /// 枝番四桁の枝番をまとめて比較する
        /// </summary>
        private static int Compare(BranchNumber4 a, BranchNumber4 b)
        {
            // Uses the same lexicographic order over four parts, so (12,1,0,0) sorts after
            // (12,0,5,0) because Eda1 is checked before Eda2.
            int hikaku;

            // 親
            hikaku = a.Oya.CompareTo(b.Oya);
            if (hikaku != 0)
            {
                return hikaku;
            }

            // 枝1
            hikaku = a.Eda1.CompareTo(b.Eda1);
            if (hikaku != 0)
            {
                return hikaku;
            }

            // 枝2
            hikaku = a.Eda2.CompareTo(b.Eda2);
            if (hikaku != 0)
            {
                return hikaku;
            }

            // 枝3
            return a.Eda3.CompareTo(b.Eda3);
        }
        #endregion
    }
}

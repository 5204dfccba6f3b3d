/*
 * Splits a colon-separated position key into a PoskeyInfo, reading the fields by position. In
 * order they are the key type, a SozaiBunrui letter plus SozaiSyubetsu, KaiseiFusokuHouCd, a
 * KaiseiFusokuSozai letter, the usage type number, the position segment, Danraku and TableInfo.
 * The position segment is split on hyphens into levels, and each level on dots into a parent and
 * branches. Every missing or unparsable number becomes 0. Only a null, blank or under-five-field
 * key returns null; any other key yields an object with defaults filling what is absent.
 */
#define LAWEP_PLATFORM_win
#region using

using System;

#endregion

namespace Elsa.Plugins.Hlink.Poskey
{
    /// <summary>
    /// パースキーを解析してパースキー情報を生成する。
    /// 標準的な法令形式でソートにも対応している。
    /// </summary>
    public static class PoskeyParser
    {
        /// <summary>
        /// 条項号等のパースキーを解析してパースキー情報を生成する
        /// </summary>
        /// <param name="poskey">条項号等のパースキー。例：「K00-1-1:ij-JIJI:::1:0:」</param>
        public static PoskeyInfo Parse(string poskey)
        {
            if (string.IsNullOrWhiteSpace(poskey))
            {
                return null;
            }

            // コロン区切りで分解して取得する
            string[] split = poskey.Split(':');

            // Indices 0 to 4 are read without further length checks, so five fields are required;
            // fields 5 to 7 are optional.
            if (split.Length < 5)
            {
                return null;
            }

            // 条項号等のパースキー固有識別子
            string keyType = split[0];

            // 本則や改正分などの資材分類識別子
            SozaiBunrui sozaiBunrui = SozaiBunrui.Unknown;
            string sozaiSyubetsu = string.Empty;

            // The first character selects the SozaiBunrui and the rest, if any, becomes
            // SozaiSyubetsu; for example, "h01" gives Honsoku and "01".
            if (!string.IsNullOrEmpty(split[1]))
            {
                sozaiBunrui = ToSozaiBunrui(split[1][0]);

                if (split[1].Length > 1)
                {
                    sozaiSyubetsu = split[1].Substring(1);
                }
            }

            // 改正附則の場合は、どの法令に対する改正附則かを示す情報
            string kaiseiFusokuHouCd = split[2];

            // 改正附則を法令で改正している場合は、本則か改正分かの区別
            SozaiBunrui? kaiseiFusokuSozai = null;
            if (!string.IsNullOrEmpty(split[3]))
            {
                // Only the first character is used; an empty field leaves null, which differs from
                // the Unknown returned for an unrecognized letter.
                kaiseiFusokuSozai = ToSozaiBunrui(split[3][0]);
            }

            // 条項号等で利用できる要素の文字列表現。例：1, 2, 3
            PoskeyUsageType usageType = PoskeyUsageType.None;
            // Any integer is cast to PoskeyUsageType without checking that the value is defined; a
            // non-numeric field leaves None.
            if (int.TryParse(split[4], out int u))
            {
                usageType = (PoskeyUsageType)u;
            }

            // 上記を取得後、編章節情報、又は条項号情報をパースする

            HenSyouSetsuInfo henSyouSetsu = null;   // 編章節
            JouKouGouInfo jouKouGou = null;         // 条項号
            string headString = null;               // 目次ヘッダー

            // The position segment is read according to the usage type; for other types, or when
            // the field is missing, all three results stay null.
            if (split.Length > 5)
            {
                switch (usageType)
                {
                    case PoskeyUsageType.HenSyouSetsu:
                        henSyouSetsu = ParseHenSyouSetsu(split[5]);
                        break;

                    case PoskeyUsageType.JouKouGou:
                        jouKouGou = ParseJouKouGou(split[5]);
                        break;

                    case PoskeyUsageType.HeadString:
                        headString = split[5];
                        break;
                }
            }

            // 段落番号
            int danraku = 0;
            // Danraku stays 0 when the field is absent or not an integer.
            if (split.Length > 6 && int.TryParse(split[6], out int d))
            {
                danraku = d;
            }

            // 表情報を表すパースキー
            string tableInfo = split.Length > 7 ? split[7] : string.Empty;

            return new PoskeyInfo(keyType, sozaiBunrui, sozaiSyubetsu, kaiseiFusokuHouCd, kaiseiFusokuSozai,
                usageType, danraku, tableInfo, henSyouSetsu, jouKouGou, headString);
        }

        #region ヘルパーメソッド

        /// <summary>
        /// 文字 c から資材分類を判定する
        /// </summary>
        private static SozaiBunrui ToSozaiBunrui(char c)
        {
            // Maps one lowercase letter to a SozaiBunrui; matching is case-sensitive and any other
            // character gives Unknown.
            switch (c)
            {
                case 'z':
                    return SozaiBunrui.Zendanbu;
                case 'p':
                    return SozaiBunrui.Koufubu;
                case 'd':
                    return SozaiBunrui.DaimeiMokuji;
                case 'm':
                    return SozaiBunrui.Zenbunbu;
                case 'h':
                    return SozaiBunrui.Honsoku;
                case 's':
                    return SozaiBunrui.SeiteiFusoku;
                case 'k':
                    return SozaiBunrui.KaiseiFusoku;
                case 'b':
                    return SozaiBunrui.Beppyou;
                case 'y':
                    return SozaiBunrui.Youshiki;
                case 'f':
                    return SozaiBunrui.Furoku;
            }

            return SozaiBunrui.Unknown;
        }

        /// <summary>
        /// 条項号等のパースキーから編章節情報の項目を解析する
        /// </summary>
        private static HenSyouSetsuInfo ParseHenSyouSetsu(string s)
        {
            // Missing trailing levels become zero branch numbers, which HasValue treats as absent;
            // for example, "2-1" gives Hen 2, Syou 1 and zeros below.
            string[] split = s.Split('-');

            BranchNumber3 hen = split.Length > 0 ? ToBranchNumber3(split[0]) : new BranchNumber3(0, 0, 0);
            BranchNumber3 syou = split.Length > 1 ? ToBranchNumber3(split[1]) : new BranchNumber3(0, 0, 0);
            BranchNumber3 setsu = split.Length > 2 ? ToBranchNumber3(split[2]) : new BranchNumber3(0, 0, 0);

            BranchNumber2 kan = split.Length > 3 ? ToBranchNumber2(split[3]) : new BranchNumber2(0, 0);
            BranchNumber2 moku = split.Length > 4 ? ToBranchNumber2(split[4]) : new BranchNumber2(0, 0);

            return new HenSyouSetsuInfo(hen, syou, setsu, kan, moku);
        }

        /// <summary>
        /// 条項号等のパースキーから条項号情報の項目を解析する
        /// </summary>
        private static JouKouGouInfo ParseJouKouGou(string s)
        {
            // Hyphen positions 0 to 2 hold Jou, Kou and Gou, and positions 3 to 6 hold the
            // subdivisions. For example, "12.2-3-4-1" gives Jou (12,2,0,0), Kou (3,0), Gou (4,0,0)
            // and GouSaibun1 1.
            string[] split = s.Split('-');

            BranchNumber4 jou = split.Length > 0 ? ToBranchNumber4(split[0]) : new BranchNumber4(0, 0, 0, 0);
            BranchNumber2 kou = split.Length > 1 ? ToBranchNumber2(split[1]) : new BranchNumber2(0, 0);
            BranchNumber3 gou = split.Length > 2 ? ToBranchNumber3(split[2]) : new BranchNumber3(0, 0, 0);

            // Subdivisions are plain integers with no dot parts; a non-numeric entry such as "a"
            // leaves 0.
            int gouSaibun1 = 0;
            if (split.Length > 3 && int.TryParse(split[3], out int n))
            {
                gouSaibun1 = n;
            }

            int gouSaibun2 = 0;
            if (split.Length > 4 && int.TryParse(split[4], out int n1))
            {
                gouSaibun2 = n1;
            }

            int gouSaibun3 = 0;
            if (split.Length > 5 && int.TryParse(split[5], out int n2))
            {
                gouSaibun3 = n2;
            }

            int gouSaibun4 = 0;
            if (split.Length > 6 && int.TryParse(split[6], out int n3))
            {
                gouSaibun4 = n3;
            }

            return new JouKouGouInfo(jou, kou, gou, gouSaibun1, gouSaibun2, gouSaibun3, gouSaibun4);
        }

        /// <summary>
        /// 二桁の枝番情報を解析する
        /// </summary>
        private static BranchNumber2 ToBranchNumber2(string s)
        {
            // The text before the first dot is the parent and the next part is the branch; further
            // parts are ignored, so "3.2.9" gives (3, 2).
            string[] split = s.Split('.');

            int oya = 0;
            int eda = 0;

            if (split.Length > 0 && int.TryParse(split[0], out int n))
            {
                oya = n;
            }

            if (split.Length > 1 && int.TryParse(split[1], out int n1))
            {
                eda = n1;
            }

            return new BranchNumber2(oya, eda);
        }

        /// <summary>
        /// 三桁の枝番情報を解析する
        /// </summary>
        private static BranchNumber3 ToBranchNumber3(string s)
        {
            // Reads at most three dot parts; an empty part, as in "3..4", parses as 0 and gives
            // (3, 0, 4).
            string[] split = s.Split('.');

            int oya = 0;
            int eda1 = 0;
            int eda2 = 0;

            if (split.Length > 0 && int.TryParse(split[0], out int n))
            {
                oya = n;
            }

            if (split.Length > 1 && int.TryParse(split[1], out int n1))
            {
                eda1 = n1;
            }

            if (split.Length > 2 && int.TryParse(split[2], out int n2))
            {
                eda2 = n2;
            }

            return new BranchNumber3(oya, eda1, eda2);
        }

        /// <summary>
        /// 四桁の枝番情報を解析する
        /// </summary>
        private static BranchNumber4 ToBranchNumber4(string s)
        {
            // Uses the same scheme with four parts; int.TryParse rejects values outside the int
            // range, so an oversized number becomes 0 rather than throwing.
            string[] split = s.Split('.');

            int oya = 0;
            int eda1 = 0;
            int eda2 = 0;
            int eda3 = 0;

            if (split.Length > 0 && int.TryParse(split[0], out int n))
            {
                oya = n;
            }

            if (split.Length > 1 && int.TryParse(split[1], out int n1))
            {
                eda1 = n1;
            }

            if (split.Length > 2 && int.TryParse(split[2], out int n2))
            {
                eda2 = n2;
            }

            if (split.Length > 3 && int.TryParse(split[3], out int n3))
            {
                eda3 = n3;
            }

            return new BranchNumber4(oya, eda1, eda2, eda3);
        }
        #endregion
    }
}

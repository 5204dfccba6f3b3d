/*
 * Holds a Jou, Kou and Gou position plus up to four subdivision numbers, all parsed from one
 * hyphen-separated segment of a position key. The parser always supplies all three branch objects,
 * which are zeroed when a segment is missing. A subdivision defaults to 0 when it is absent or not
 * numeric. Comparison orders Jou, Kou and Gou, then subdivisions one to four.
 */
#define LAWEP_PLATFORM_win

namespace Elsa.Plugins.Hlink.Poskey
{
    /// <summary>
    /// 条項号形式の条文を備えた法令では、条の枝番情報が異なる
    /// </summary>
    public class JouKouGouInfo
    {
        /// <summary>
        /// 条項号形式の条文を備えた法令では、条の枝番情報が異なる
        /// </summary>
        /// <param name="jou">条の枝番情報</param>
        /// <param name="kou">項の枝番情報</param>
        /// <param name="gou">号の枝番情報</param>
        /// <param name="gouSaibun1">号細分の枝番情報。段階1</param>
        /// <param name="gouSaibun2">号細分の枝番情報。段階2</param>
        /// <param name="gouSaibun3">号細分の枝番情報。段階3</param>
        /// <param name="gouSaibun4">号細分の枝番情報。段階4</param>
        public JouKouGouInfo(BranchNumber4 jou, BranchNumber2 kou, BranchNumber3 gou,
            int gouSaibun1, int gouSaibun2, int gouSaibun3, int gouSaibun4)
        {
            Jou = jou;
            Kou = kou;
            Gou = gou;

            GouSaibun1 = gouSaibun1;
            GouSaibun2 = gouSaibun2;
            GouSaibun3 = gouSaibun3;
            GouSaibun4 = gouSaibun4;
        }
        #region Properties

        public BranchNumber4 Jou { get; }
        public BranchNumber2 Kou { get; }
        public BranchNumber3 Gou { get; }
        public int GouSaibun1 { get; }
        public int GouSaibun2 { get; }
        public int GouSaibun3 { get; }
        public int GouSaibun4 { get; }

        #endregion
    }
}

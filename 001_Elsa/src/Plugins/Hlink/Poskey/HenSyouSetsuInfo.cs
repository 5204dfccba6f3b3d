/*
 * Groups the five levels of a position segment from Hen down to Moku, with three-part numbers for
 * the first three and two-part numbers for the last two. The parser fills every slot and uses
 * zeros for missing segments. Comparison walks the levels in this order.
 */
#define LAWEP_PLATFORM_win

namespace Elsa.Plugins.Hlink.Poskey
{
    /// <summary>
    /// 編章節型の条文を備えた法令では、条の枝番情報が異なる
    /// </summary>
    public class HenSyouSetsuInfo
    {
        /// <summary>
        /// 編章節型の条文を備えた法令では、条の枝番情報が異なる
        /// </summary>
        /// <param name="hen">編の枝番情報</param>
        /// <param name="syou">章の枝番情報</param>
        /// <param name="setsu">節の枝番情報</param>
        /// <param name="kan">款の枝番情報</param>
        /// <param name="moku">目の枝番情報</param>
        public HenSyouSetsuInfo(BranchNumber3 hen, BranchNumber3 syou, BranchNumber3 setsu, BranchNumber2 kan, BranchNumber2 moku)
        {
            Hen = hen;
            Syou = syou;
            Setsu = setsu;
            Kan = kan;
            Moku = moku;
        }
        #region Properties

        public BranchNumber3 Hen { get; }
        public BranchNumber3 Syou { get; }
        public BranchNumber3 Setsu { get; }
        public BranchNumber2 Kan { get; }
        public BranchNumber2 Moku { get; }

        #endregion
    }
}

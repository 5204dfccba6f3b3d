/*
 * Immutable parent number with one branch number, parsed from dot-separated text such as "3.2".
 */
#define LAWEP_PLATFORM_win

namespace Elsa.Plugins.Hlink.Poskey
{
    /// <summary>
    /// 二桁の枝番
    /// </summary>
    public class BranchNumber2
    {
        /// <summary>
        /// 二桁の枝番
        /// </summary>
        /// <param name="oya">親</param>
        /// <param name="eda">枝</param>
        public BranchNumber2(int oya, int eda)
        {
            Oya = oya;
            Eda = eda;
        }

        #region Properties

        public int Oya { get; }
        public int Eda { get; }
        /// <summary>
        /// The formatter writes the level only when this is true, that is, when the parent number
        /// is positive.
        /// </summary>
        public bool HasValue => Oya > 0;

        #endregion Properties
    }
}

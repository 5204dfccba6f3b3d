/*
 * Immutable parent number with two branch numbers, parsed from dot-separated text such as "3.2.1";
 * comparison orders by parent, then by each branch in turn.
 */
#define LAWEP_PLATFORM_win
namespace Elsa.Plugins.Hlink.Poskey
{
    /// <summary>
    /// 三桁の枝番
    /// </summary>
    public class BranchNumber3
    {
        /// <summary>
        /// 三桁の枝番
        /// </summary>
        /// <param name="oya">親</param>
        /// <param name="eda1">枝1</param>
        /// <param name="eda2">枝2</param>
        public BranchNumber3(int oya, int eda1, int eda2)
        {
            Oya = oya;
            Eda1 = eda1;
            Eda2 = eda2;
        }

        #region Properties

        public int Oya { get; }
        public int Eda1 { get; }
        public int Eda2 { get; }
        /// <summary>
        /// True only for a positive parent; branch values alone never make the level present.
        /// </summary>
        public bool HasValue => Oya > 0;

        #endregion Properties
    }
}

#define LAWEP_PLATFORM_win
namespace Elsa.Plugins.Hlink.Poskey
{
    /// <summary>
    /// 四桁の枝番
    /// </summary>
    public class BranchNumber4
    {
        /// <summary>
        /// 四桁の枝番
        /// </summary>
        /// <param name="oya">親</param>
        /// <param name="eda1">枝1</param>
        /// <param name="eda2">枝2</param>
        /// <param name="eda3">枝3</param>
        public BranchNumber4(int oya, int eda1, int eda2, int eda3)
        {
            Oya = oya;
            Eda1 = eda1;
            Eda2 = eda2;
            Eda3 = eda3;
        }
        #region Properties

        public int Oya { get; }
        public int Eda1 { get; }
        public int Eda2 { get; }
        public int Eda3 { get; }
        /// <summary>
        /// Branches are ignored here, so a parent of 0 with nonzero branches still reads as absent.
        /// </summary>
        public bool HasValue => Oya > 0;

        #endregion Properties
    }
}

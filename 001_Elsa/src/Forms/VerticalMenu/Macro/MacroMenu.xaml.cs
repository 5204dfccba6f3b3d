/*
 * Code-behind for a user control that only loads its XAML.
 */
namespace Elsa.Forms.VerticalMenu.Macro
{
    using System.Windows.Controls;

    public partial class MacroMenu : UserControl
    {
        #region 建構

        public MacroMenu()
        {
            // Named XAML elements stay null until this runs.
            this.InitializeComponent();
        }

        #endregion 建構
    }
}

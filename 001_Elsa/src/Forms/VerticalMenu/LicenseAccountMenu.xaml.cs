using System.Windows.Controls;

namespace Elsa.Forms.VerticalMenu
{
    /// <summary>
    /// Interaction logic for LicenseAccountMenu.xaml
    /// </summary>
    public partial class LicenseAccountMenu : UserControl
    {
        /// <summary>
        /// Nothing beyond loading its XAML.
        /// </summary>
        public LicenseAccountMenu()
        {
            InitializeComponent();
        }
    }
}

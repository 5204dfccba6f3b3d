/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elsa.Popover.Forms
{
    public partial class DummyControl : UserControl
    {
        public DummyControl()
        {
            InitializeComponent();
        }
    }
}

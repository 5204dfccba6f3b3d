/*
 * Code-behind for the search menu control; it only loads its XAML component.
 */
using System.Windows.Controls;

namespace Elsa.Forms.VerticalMenu.Search;

public partial class SearchMenu : UserControl
{
  public SearchMenu()
  {
    InitializeComponent();
  }
}

/*
 * Code-behind for the revision history menu control; it only loads its XAML component.
 */
using System.Windows.Controls;

namespace Elsa.Forms.VerticalMenu.RevisionHistory;

public partial class RevisionHistoryMenu : UserControl
{
  public RevisionHistoryMenu()
  {
    InitializeComponent();
  }
}

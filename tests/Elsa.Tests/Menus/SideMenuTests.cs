using System.Linq;
using Elsa.Analytics;
using Elsa.Forms.VerticalMenu;
using Xunit;

namespace Elsa.Tests.Menus;

/// <summary>
/// The add-in's own side menu, as MenuWindow lists it.
/// </summary>
public class SideMenuTests
{
    [Fact]
    public void DiagnosticsEntries_EachShowTheirOwnLabel()
    {
        var diagnostics = new VerticalMenuModel().MenuItems.Single(i => i.ActionId == GaElementIds.MenuTroubleshootingDiagnostics);
        var labels = diagnostics.SubItems.Select(s => s.Text).ToList();

        Assert.Equal(5, labels.Distinct().Count());
    }
}

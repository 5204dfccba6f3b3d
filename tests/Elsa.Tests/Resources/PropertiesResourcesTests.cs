using System.Drawing;
using System.Resources;
using Elsa.Logging;
using Xunit;

namespace Elsa.Tests.Resources;

/// <summary>
/// The ribbon's icons and web links come through Properties/Resources.Designer.cs, whose
/// ResourceManager looks for "Elsa.Properties.Resources" in Elsa.dll.
/// </summary>
public class PropertiesResourcesTests
{
    [Fact]
    public void RibbonIconsAndLinks_AreFoundUnderTheDesignersResourceName()
    {
        var resources = new ResourceManager("Elsa.Properties.Resources", typeof(ElsaLogger).Assembly);

        Assert.IsType<Bitmap>(resources.GetObject("iconRefresh.Image"));
        Assert.StartsWith("http://127.0.0.1", resources.GetString("urlSupportSite"));
        Assert.Null(resources.GetObject("ignedJwks"));
    }
}

using System.Linq;
using Elsa.Plugins.Hlink;

namespace Elsa.Renderer;

public sealed partial class MellatiaRenderer
{
    /// <summary>
    /// The statute-reference plugin, when the add-in made one for this window (it needs the
    /// add-in's web-view manager, so it comes in through the additional plugins).
    /// </summary>
    public HlinkPlugin? HlinkPlugin => _plugins.OfType<HlinkPlugin>().FirstOrDefault();
}

namespace Elsa.Plugins.NumberingPlugin
{
    /// <summary>
    /// The automatic replacement last applied to an anchor (NumberingReferenceAnchor.LastAutoReplacement).
    /// </summary>
    public class ReferenceAutoReplacement
    {
    }
}

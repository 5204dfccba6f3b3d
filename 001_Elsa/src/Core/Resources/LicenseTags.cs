namespace Elsa.Core.Resources;

/// <summary>
/// Tags set on ribbon controls in the ribbon XML.
/// </summary>
public static class LicenseTags
{
    /// <summary>
    /// The tag of the licence menu group, which takes the licence icon.
    /// </summary>
    public const string MenuGroup = "LicenseMenuGroup";
}

namespace Elsa.Core.Resources;

/// <summary>
/// Feature names recorded for every ribbon control whose id starts with the feature's prefix.
/// </summary>
public static class GaFeatureNames
{
    public const string D1Law = "d1_law";
    public const string SharePoint = "sharepoint";
}

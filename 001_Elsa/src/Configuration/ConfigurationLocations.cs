namespace Elsa.Configuration;

/// <summary>
/// Folders and files of the add-in's web pages, relative to the add-in's folder.
/// </summary>
public static class ConfigurationLocations
{
    /// <summary>
    /// The folder the development build serves its pages from.
    /// </summary>
    public const string ElsaStaticFolderHttp = "static";

    public const string Forms = "forms";

    public const string BoxHtml = "box.html";
}

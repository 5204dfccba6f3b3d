namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// One entry of a Box folder listing or search result.
/// </summary>
public class BoxItemEntry
{
    /// <summary>
    /// Box item type: "file", "folder" or "web_link".
    /// </summary>
    public string Type { get; set; } = string.Empty;

    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}

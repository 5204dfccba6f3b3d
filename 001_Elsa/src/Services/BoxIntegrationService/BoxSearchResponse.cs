using System.Collections.Generic;

namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// One page of Box search results.
/// </summary>
public class BoxSearchResponse
{
    public string Status { get; set; } = string.Empty;

    public List<BoxItemEntry> Items { get; set; } = new List<BoxItemEntry>();

    /// <summary>
    /// Number of matches on the server, which may exceed Items.Count; null when not reported.
    /// </summary>
    public long? TotalCount { get; set; }

    public string? Message { get; set; }
}

/*
 * Holds one page of items plus an optional skip token; Value starts as an empty list.
 */
using System.Collections.Generic;

namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// SharePoint検索レスポンスモデル
/// </summary>
public class SharePointSearchResponse
{
    public List<SharePointItemEntry> Value { get; set; } = new List<SharePointItemEntry>();

    public string? NextSkipToken { get; set; }
}

/*
 * Holds one page of advanced search results; Value starts as an empty list rather than null, and
 * NextFrom may be null.
 */
using System.Collections.Generic;

namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// SharePoint高度な検索レスポンスモデル
/// </summary>
public class SharePointAdvancedSearchResponse
{
    public List<SharePointItemEntry> Value { get; set; } = new List<SharePointItemEntry>();

    public long Total { get; set; }

    public int? NextFrom { get; set; }
}

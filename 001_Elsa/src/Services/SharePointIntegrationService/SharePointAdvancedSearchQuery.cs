/*
 * Mutable option bag for an advanced search, with nested range and sort types; each filter is
 * nullable, so an unset field stays distinct from zero or empty.
 */
using System;
using System.Collections.Generic;

namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// SharePoint高度な検索クエリモデル
/// </summary>
public class SharePointAdvancedSearchQuery
{
    public string? Keyword { get; set; }

    public List<string>? FileExtensions { get; set; }

    public SharePointSizeRange? SizeRange { get; set; }

    public SharePointDateTimeRange? CreatedAtRange { get; set; }

    public SharePointDateTimeRange? UpdatedAtRange { get; set; }

    public List<string>? SiteIds { get; set; }

    public SharePointSearchSort? Sort { get; set; }

    public int? From { get; set; }

    public int? Size { get; set; }
}

/// <summary>
/// Min and Max are independent, and either can be left null.
/// </summary>
public class SharePointSizeRange
{
    public long? Min { get; set; }

    public long? Max { get; set; }
}

public class SharePointDateTimeRange
{
    public DateTimeOffset? From { get; set; }

    public DateTimeOffset? To { get; set; }
}

public class SharePointSearchSort
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a new sort names no property.
    /// </summary>
    public string Property { get; set; } = string.Empty;

    public bool IsDescending { get; set; }
}

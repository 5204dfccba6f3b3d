/*
 * Plain settable models for a viewer response: the viewer, its wrapped organization list, and each
 * organization's features and plugins. Non-null strings default to empty and collections to new
 * empty lists, so a freshly built viewer can be walked by ManagedLoginViewerMapper without null
 * checks.
 */
using System.Collections.Generic;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// viewer 応答のスナップショット。
/// </summary>
public sealed class MelsanixViewer
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Avatar is the only viewer field left nullable.
    /// </summary>
    public string? Avatar { get; set; }

    public string PreferredUserId { get; set; } = string.Empty;

    /// <summary>
    /// Items sits inside this wrapper object rather than directly on the viewer, and the mapper
    /// reads it as Organizations.Items.
    /// </summary>
    public MelsanixOrganizations Organizations { get; set; } = new();
}

/// <summary>
/// viewer に含まれる組織一覧。
/// </summary>
public sealed class MelsanixOrganizations
{
    public List<MelsanixOrganization> Items { get; set; } = new();
}

/// <summary>
/// viewer に含まれる個別組織。
/// </summary>
public sealed class MelsanixOrganization
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Type { get; set; } = string.Empty;

    public List<MelsanixFeature> Features { get; set; } = new();

    public List<MelsanixPlugin> Plugins { get; set; } = new();
}

/// <summary>
/// viewer 組織に含まれるプラグイン利用状態。
/// </summary>
public sealed class MelsanixPlugin
{
    public string Type { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string BillingType { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Kept as a raw string; nothing here parses it as a date.
    /// </summary>
    public string? TrialEnd { get; set; }
}

/// <summary>
/// viewer 組織に含まれる機能利用状態。
/// </summary>
public sealed class MelsanixFeature
{
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// If never set, this holds the enum's default value, which MapFeatureStatus turns into Trial
    /// unless that value is Active, Canceled or TrialEnded.
    /// </summary>
    public MelsanixFeatureStatus Status { get; set; }
}

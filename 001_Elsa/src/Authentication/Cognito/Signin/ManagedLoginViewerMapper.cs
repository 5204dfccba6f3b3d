/*
 * Copies a viewer snapshot into the Mellatia viewer model. It walks every organization, rebuilds
 * its features and plugins into new lists, and copies scalar fields as they stand. Feature status
 * is the only value that is translated rather than copied.
 */
using System.Collections.Generic;
using Elsa.Models;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Cognito Managed Login の viewer 応答を Mellatia クライアントのモデルへ変換するマッパー。
/// </summary>
public static class ManagedLoginViewerMapper
{
    /// <summary>
    /// Cognito Managed Login の viewer 応答を <see cref="MellatiaViewer"/> へ変換します。
    /// </summary>
    /// <param name="viewer">Cognito Managed Login から取得した viewer。</param>
    /// <returns>Mellatia クライアントで使う viewer モデル。</returns>
    public static MellatiaViewer MapToMellatiaViewer(MelsanixViewer viewer)
    {
        var organizations = new List<MellatiaOrganization>();
        // Builds fresh lists at each level, so the result shares no list instance with the source
        // viewer; a viewer with no organizations yields an empty Items list.
        foreach (var organization in viewer.Organizations.Items)
        {
            var features = new List<OrganizationFeature>();
            foreach (var feature in organization.Features)
            {
                features.Add(new OrganizationFeature
                {
                    Name = feature.Name,
                    Status = MapFeatureStatus(feature.Status),
                });
            }

            var plugins = new List<MellatiaPlugin>();
            foreach (var plugin in organization.Plugins)
            {
                // Plugin fields, including the nullable TrialEnd string, pass through unchanged
                // and unparsed.
                plugins.Add(new MellatiaPlugin
                {
                    Type = plugin.Type,
                    Name = plugin.Name,
                    BillingType = plugin.BillingType,
                    Status = plugin.Status,
                    TrialEnd = plugin.TrialEnd,
                });
            }

            organizations.Add(new MellatiaOrganization
            {
                Id = organization.Id,
                Name = organization.Name,
                Type = organization.Type,
                Features = features,
                Plugins = plugins,
            });
        }

        // Avatar keeps its null when the source has none.
        return new MellatiaViewer
        {
            Id = viewer.Id,
            Name = viewer.Name,
            Avatar = viewer.Avatar,
            PreferredUserId = viewer.PreferredUserId,
            Organizations = new MellatiaOrganizations
            {
                Items = organizations,
            },
        };
    }

    private static MellatiaOrganizationFeatureStatus MapFeatureStatus(MelsanixFeatureStatus status)
    {
        // The fallback arm catches every status other than Active, Canceled and TrialEnded,
        // including undefined numeric values, and maps it to Trial.
        return status switch
        {
            MelsanixFeatureStatus.Active => MellatiaOrganizationFeatureStatus.Active,
            MelsanixFeatureStatus.Canceled => MellatiaOrganizationFeatureStatus.Canceled,
            MelsanixFeatureStatus.TrialEnded => MellatiaOrganizationFeatureStatus.TrialEnded,
            _ => MellatiaOrganizationFeatureStatus.Trial,
        };
    }
}

/*
 * Decides which product features an organization has turned on, using the feature list read from
 * its JSON. Each entry pairs a feature name with a status. GetEnabledFeatureSet keeps the entries
 * whose status is Active or Trial, maps their names onto the Feature enum through ParseFeature,
 * and drops names it does not recognise. GetEnabledFeatures and the first IsEnabled overload build
 * on that set, while the second IsEnabled overload works on feature arrays that callers supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Elsa.Models
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class OrganizationFeature
    {
        /// <summary>
        /// The JSON key for this property is feature, not name.
        /// </summary>
        [JsonProperty("feature")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("status")]
        public MellatiaOrganizationFeatureStatus Status { get; set; }
    }

    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public static class MellatiaOrganizationFeatureEvaluator
    {
        public static Feature[] GetEnabledFeatures(MellatiaOrganization? organization)
        {
            var enabledFeatures = GetEnabledFeatureSet(organization);
            // When nothing is enabled this returns the shared empty array instead of allocating a
            // new zero-length one.
            return enabledFeatures.Count > 0 ? enabledFeatures.ToArray() : Array.Empty<Feature>();
        }

        public static HashSet<Feature> GetEnabledFeatureSet(MellatiaOrganization? organization)
        {
            // A null organization, a null feature list or an empty one all yield an empty set
            // rather than throwing.
            if (organization?.Features == null || organization.Features.Count == 0)
                return new HashSet<Feature>();

            // Several entries that parse to the same Feature, such as one Active and one Trial,
            // collapse into a single set member.
            return organization.Features
                .Where(IsEffectiveFeature)
                .Select(f => ParseFeature(f.Name))
                .Where((Feature? feature) => feature.HasValue)
                .Select(f => f!.Value)
                .Distinct()
                .ToHashSet();
        }

        public static bool IsEnabled(MellatiaOrganization? organization, Feature feature)
        {
            // Rebuilds the enabled set on each call, then tests membership.
            return GetEnabledFeatureSet(organization).Contains(feature);
        }

        public static bool IsEnabled(Feature[] enabledFeatures, Feature[] organizationFeatures, Feature feature)
        {
            // Returns true when the feature appears in either array; a null array makes
            // Array.Exists throw.
            return Array.Exists(enabledFeatures, enabledFeature => enabledFeature == feature)
                   || Array.Exists(organizationFeatures, enabledFeature => enabledFeature == feature);
        }

        private static bool IsEffectiveFeature(OrganizationFeature feature)
        {
            // Any status other than Active or Trial counts as off.
            return feature.Status == MellatiaOrganizationFeatureStatus.Active
                   || feature.Status == MellatiaOrganizationFeatureStatus.Trial;
        }

        private static Feature? ParseFeature(string? name)
        {
            // Null, empty or whitespace names map to no feature.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // A name must match a FeatureNames constant exactly, including case, because the
            // comparison is ordinal. Anything unmatched falls through to null and is skipped by
            // GetEnabledFeatureSet.
            if (string.Equals(name, FeatureNames.ProofingAssist, StringComparison.Ordinal))
                return Feature.ProofingAssist;

            if (string.Equals(name, FeatureNames.VariantDetect, StringComparison.Ordinal))
                return Feature.VariantDetect;

            if (string.Equals(name, FeatureNames.MissedChangeDetect, StringComparison.Ordinal))
                return Feature.MissedChangeDetect;

            if (string.Equals(name, FeatureNames.DefinedTerm, StringComparison.Ordinal))
                return Feature.DefinedTerm;

            if (string.Equals(name, FeatureNames.ReferenceArticle, StringComparison.Ordinal))
                return Feature.ReferenceArticle;

            if (string.Equals(name, FeatureNames.IndentFormatter, StringComparison.Ordinal))
                return Feature.IndentFormatter;

            if (string.Equals(name, FeatureNames.EnableOtel, StringComparison.Ordinal))
                return Feature.EnableOtel;

            if (string.Equals(name, FeatureNames.EnableSentry, StringComparison.Ordinal))
                return Feature.EnableSentry;

            if (string.Equals(name, FeatureNames.EnableAutoUpdate, StringComparison.Ordinal))
                return Feature.EnableAutoUpdate;

            if (string.Equals(name, FeatureNames.DocumentCompare, StringComparison.Ordinal))
                return Feature.DocumentCompare;

            if (string.Equals(name, FeatureNames.LocalSearch, StringComparison.Ordinal))
                return Feature.LocalSearch;

            if (string.Equals(name, FeatureNames.AuthorChanger, StringComparison.Ordinal))
                return Feature.AuthorChanger;

            if (string.Equals(name, FeatureNames.InlineComment, StringComparison.Ordinal))
                return Feature.InlineComment;

            if (string.Equals(name, FeatureNames.Hlink, StringComparison.Ordinal))
                return Feature.Hlink;

            if (string.Equals(name, FeatureNames.Outline, StringComparison.Ordinal))
                return Feature.Outline;

            if (string.Equals(name, FeatureNames.BoxIntegration, StringComparison.Ordinal))
                return Feature.BoxIntegration;

            return null;
        }
    }
}

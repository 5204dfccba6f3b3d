/*
 * Holds one organization as read from JSON, with its features, plugins and projects. The feature
 * and plugin lists start empty, so JSON that omits them still leaves lists to read; the other
 * fields stay null when absent.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Elsa.Models
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class MellatiaOrganization
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("features")]
        [NotNull]
        public List<OrganizationFeature> Features { get; set; } = new();
        [JsonProperty("plugins")]
        [NotNull]
        public List<MellatiaPlugin> Plugins { get; set; } = new();
        [JsonProperty("projects")]
        public MellatiaProjects Projects { get; set; }
    }
}

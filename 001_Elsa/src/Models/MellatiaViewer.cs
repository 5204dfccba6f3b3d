/*
 * A viewer read from JSON that links down to organizations and, through them, to projects, plugins
 * and features. Any field absent from the JSON stays null.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Elsa.Models
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class MellatiaViewer
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("avatar")]
        public string Avatar { get; set; }
        [JsonProperty("preferredUserId")]
        public string PreferredUserId { get; set; }
        [JsonProperty("organizations")]
        public MellatiaOrganizations Organizations { get; set; }
    }
}

/*
 * One project read from JSON, carrying only its id and name.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Elsa.Models
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class MellatiaProject
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

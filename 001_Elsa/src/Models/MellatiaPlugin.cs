/*
 * One plugin entry read from JSON. Each string field defaults to empty, so a missing field reads
 * as empty rather than null; TrialEnd is the exception and stays null when absent.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Elsa.Models
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class MellatiaPlugin
    {
        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("billingType")]
        public string BillingType { get; set; } = string.Empty;
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;
        [JsonProperty("trialEnd")]
        public string? TrialEnd { get; set; }
    }
}

/*
 * JSON wrapper for a list of projects whose entries may be null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Elsa.Models
{
    public class MellatiaProjects
    {
        [JsonProperty("items")]
        [ItemCanBeNull]
        public List<MellatiaProject?> Items { get; set; }
    }
}

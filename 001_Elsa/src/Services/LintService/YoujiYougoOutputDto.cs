/*
 * Binds a JSON lints array to a LintDto list, which is null if the key is absent.
 */
using System.Collections.Generic;
using Elsa;
using Newtonsoft.Json;

namespace Elsa.Services.LintService
{
    internal class YoujiyougoOutputDto
    {
        [JsonProperty("lints")]
        public List<LintDto>? Lints { get; set; }
    }
}

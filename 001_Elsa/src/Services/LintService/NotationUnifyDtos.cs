/*
 * Newtonsoft.Json targets for two payloads. The first is an output holding a session id and a list
 * of matches, each with an id, a span, from/to text and a message. The second is a rules response
 * giving a status, a session id, registered rule ids and a message.
 */
using System.Collections.Generic;
using Elsa.Services.LintService;
using Newtonsoft.Json;

namespace Elsa.Services.LintService;

internal class NotationUnifyOutputDto
{
    [JsonProperty("serverSessionId")] public string? ServerSessionId { get; set; }

    [JsonProperty("matches")] public List<NotationUnifyMatchDto>? Matches { get; set; }
}

internal class NotationUnifyMatchDto
{
    [JsonProperty("id")] public string? Id { get; set; }

    [JsonProperty("span")] public SpanDto? Span { get; set; }

    /// <summary>
    /// A missing key leaves From, To or Message as an empty string, not null, while Span and the
    /// lists may stay null.
    /// </summary>
    [JsonProperty("from")] public string From { get; set; } = string.Empty;

    [JsonProperty("to")] public string To { get; set; } = string.Empty;

    [JsonProperty("message")] public string Message { get; set; } = string.Empty;
}

internal class NotationUnifyRulesResponseDto
{
    [JsonProperty("status")] public string Status { get; set; } = string.Empty;

    [JsonProperty("serverSessionId")] public string? ServerSessionId { get; set; }

    [JsonProperty("registeredRuleIds")] public List<string>? RegisteredRuleIds { get; set; }

    [JsonProperty("message")] public string? Message { get; set; }
}

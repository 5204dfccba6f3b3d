using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Services.ElsaServer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.LintService;

/// <summary>
/// The linter of the local Elsa server over HTTP: each check posts {"paragraphs": [...]} and
/// reads the answer in the linter's wire shapes (Protos/NorsadexLinter), with spans counted in
/// Unicode scalar values and turned into UTF-16 offsets of the paragraphs sent. A check returns
/// null when the server is not running or unreachable, or answers with a failure status or a body
/// that is unreadable or does not fit the paragraphs; cancellation is thrown.
/// </summary>
public class NorsadexLintService : INorsadexLintService
{
    public const string CheckPath = "/api/lint/check";
    public const string CheckPassiveVoicePath = "/api/lint/check-passive-voice";
    public const string CheckLawNamePath = "/api/lint/check-law-name";

    private readonly IElsaServerService _elsaServerService;
    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(NorsadexLintService));

    public NorsadexLintService(IElsaServerService elsaServerService)
    {
        _elsaServerService = elsaServerService;
    }

    public async Task<CheckOutput?> Check(List<string> paragraphs, CancellationToken cancellationToken = default)
    {
        var proto = await PostAsync<Protos.NorsadexLinter.CheckOutput>(CheckPath, paragraphs, cancellationToken).ConfigureAwait(false);
        return proto == null ? null : Convert(() => CheckOutput.FromProto(proto, paragraphs));
    }

    public async Task<List<PassiveVoiceLint>?> CheckPassiveVoice(List<string> paragraphs, CancellationToken cancellationToken = default)
    {
        var answer = await PostAsync<PassiveVoiceAnswer>(CheckPassiveVoicePath, paragraphs, cancellationToken).ConfigureAwait(false);
        return answer == null
            ? null
            : Convert(() => answer.Lints.Select(l => new PassiveVoiceLint(l.Word, l.Message, l.Span!.ToSpan(block => paragraphs[block]))).ToList());
    }

    public async Task<List<LawNameLintSuggestion>?> CheckLawName(List<string> paragraphs, CancellationToken cancellationToken = default)
    {
        var answer = await PostAsync<LawNameAnswer>(CheckLawNamePath, paragraphs, cancellationToken).ConfigureAwait(false);
        return answer == null
            ? null
            : Convert(() => answer.Suggestions.Select(s => new LawNameLintSuggestion(s.Original, s.Suggestion, s.Message, s.Span!.ToSpan(block => paragraphs[block]))).ToList());
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// A span naming a paragraph that was not sent, or a finding without a span, makes the whole
    /// answer unusable: it is logged and null is returned.
    /// </summary>
    private T? Convert<T>(Func<T> convert) where T : class
    {
        try
        {
            return convert();
        }
        catch (Exception e) when (e is ArgumentException or NullReferenceException)
        {
            _logger.LogWarning(e, "The linter's answer does not fit the paragraphs sent");
            return null;
        }
    }

    private Task<T?> PostAsync<T>(string path, List<string> paragraphs, CancellationToken cancellationToken) where T : class =>
        ElsaServerJson.PostAsync<T>(_elsaServerService, path, new { paragraphs }, _logger, cancellationToken);

    private sealed class PassiveVoiceAnswer
    {
        [JsonProperty("lints")]
        public List<PassiveVoiceLintDto> Lints { get; set; } = [];
    }

    private sealed class PassiveVoiceLintDto
    {
        [JsonProperty("word")]
        public string Word { get; set; } = string.Empty;

        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        [JsonProperty("span")]
        public SpanDto? Span { get; set; }
    }

    private sealed class LawNameAnswer
    {
        [JsonProperty("suggestions")]
        public List<LawNameSuggestionDto> Suggestions { get; set; } = [];
    }

    private sealed class LawNameSuggestionDto
    {
        [JsonProperty("original")]
        public string Original { get; set; } = string.Empty;

        [JsonProperty("suggestion")]
        public string Suggestion { get; set; } = string.Empty;

        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        [JsonProperty("span")]
        public SpanDto? Span { get; set; }
    }
}

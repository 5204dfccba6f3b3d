using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Services.ElsaServer;
using Elsa.Services.LintService;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Elsa.Services.YoujiyougoService;

/// <summary>
/// The youjiyougo check of the local Elsa server's linter: posts {"paragraphs": [...]} to
/// CheckPath and reads {"youjiyougo": {"lints": [...]}} (HttpResponses), spans as the linter
/// counts them (paragraph index, Unicode scalar values). Null when the server cannot answer.
/// </summary>
public class YoujiyougoService : IYoujiyougoService
{
    public const string CheckPath = "/api/lint/check-youjiyougo";

    private readonly IElsaServerService _elsaServerService;
    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(YoujiyougoService));

    public YoujiyougoService(IElsaServerService elsaServerService)
    {
        _elsaServerService = elsaServerService;
    }

    public async Task<YoujiyougoCheckResponse?> YoujiyougoCheckAsync(YoujiyougoCheckArgs args, CancellationToken token)
    {
        var answer = await ElsaServerJson.PostAsync<JObject>(_elsaServerService, CheckPath, new { paragraphs = args.Paragraphs }, _logger, token)
            .ConfigureAwait(false);
        return answer == null ? null : YoujiyougoCheckResponse.Parse(answer.ToString());
    }

    public void Dispose()
    {
    }
}

/*
 * Declares a disposable lint service that checks a list of paragraphs in general, for passive
 * voice and for law names, each with a nullable result; Level lists three severities.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.LintService;

public interface INorsadexLintService : IDisposable
{
    Task<CheckOutput?> Check(List<string> paragraphs, CancellationToken cancellationToken = default);
    Task<List<PassiveVoiceLint>?> CheckPassiveVoice(List<string> paragraphs, CancellationToken cancellationToken = default);
    Task<List<LawNameLintSuggestion>?> CheckLawName(List<string> paragraphs, CancellationToken cancellationToken = default);
}

public enum Level
{
    Error,
    Warning,
    Info,
}

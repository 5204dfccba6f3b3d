/*
 * Declares a disposable service that registers notation rules and runs a notation check, both
 * asynchronous with a required cancellation token and a nullable result.
 */
using System.Threading.Tasks;
using System.Threading;
using Elsa.Models;
using System.Net.Http;
using System;

namespace Elsa.Services.NotationUnifyService;

public interface INotationUnifyService : IDisposable
{
    Task<NotationUnifyRegisterResult?> RegisterRulesAsync(
        NotationUnifyRegisterArgs args,
        CancellationToken cancellationToken);

    Task<NotationUnifyCheckResponse?> NotationUnifyCheckAsync(
        NotationUnifyCheckArgs args,
        CancellationToken cancellationToken);
}

/// <summary>
/// Status of a notation check; the member comments set how each state treats the state panel and
/// the document.
/// </summary>
public enum NotationUnifyCheckStatus
{
    Success,
    /// <summary>rule_version が期限切れ。状態パネルで「最新化してください」を表示し、文書には触らない。</summary>
    StaleRules,
    /// <summary>呼び出し元が CancellationToken を発行して中断。状態パネルには新規出力しない。</summary>
    Cancelled,
    /// <summary>XML パース / body 解決 / 範囲検証 / 決定的 ID 解決の失敗。</summary>
    Error,
}

public enum RuleSource
{
    Personal,
    Organization,
}

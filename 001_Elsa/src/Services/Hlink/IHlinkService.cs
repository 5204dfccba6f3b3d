/*
 * Declares a disposable service whose Parse sends text, with three optional string arguments, and
 * returns an HlinkResponse that may be null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Plugins.Hlink;

namespace Elsa.Services.Hlink;

public interface IHlinkService  : IDisposable
{
    Task<HlinkResponse?> Parse(
        string parseText,
        string? jkgStyle = null,
        string? houCd = null,
        string? naiyoGzYmd = null,
        CancellationToken cancellationToken = default
    );
}

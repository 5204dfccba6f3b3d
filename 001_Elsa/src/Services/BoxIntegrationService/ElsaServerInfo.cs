using System;

namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// The Elsa server the Box requests go to (IElsaServerService.SelectedServer).
/// </summary>
public sealed class ElsaServerInfo
{
    public ElsaServerInfo(Uri baseAddress)
    {
        BaseAddress = baseAddress;
    }

    public Uri BaseAddress { get; }

    /// <summary>
    /// The account id a hosted server is selected by, sent as X-Cog-Uid. The local server has
    /// none, so it stays null there.
    /// </summary>
    public string? Uid { get; init; }
}

using System;

namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// The Box token held in memory for this Word process, next to the stored one.
/// </summary>
public sealed class ElsaPlugin
{
    public static ElsaPlugin Instance { get; } = new ElsaPlugin();

    private ElsaPlugin()
    {
    }

    public string? BoxAccessToken { get; set; }

    /// <summary>
    /// Sent to the server with the next token request when set.
    /// </summary>
    public DateTimeOffset? BoxTokenExpiresAt { get; set; }
}

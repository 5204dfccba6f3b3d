using Elsa.Models;
using Elsa.Services.StyleProofreading;

namespace Elsa.Settings.Interfaces;

/// <summary>
/// The user's settings, kept in a JSON file under the local application-data folder. A setter
/// takes effect at once for readers and is saved in the background.
/// </summary>
public interface ISettings
{
    bool EnableAddin { get; set; }

    bool AutoUpdateEnabled { get; set; }

    bool ZenlalioMacroEnabled { get; set; }

    bool ZenlalioMacroUseThreeCharRank { get; set; }

    bool PasswordAgentEnabled { get; set; }

    DurationWithUnit UpdateCheckInterval { get; set; }

    DurationWithUnit TokenRefreshInterval { get; set; }

    DurationWithUnit AuthenticationExpirationPeriod { get; set; }

    string? SelectedOrganization { get; set; }

    bool WelcomeShown { get; set; }

    bool StartupGuideDismissed { get; set; }

    bool TeamAssistantGuideDismissed { get; set; }

    bool DiffViewerSwapLeftRight { get; set; }

    StyleProofreadingSettings? StyleProofreadingSettings { get; set; }

    /// <summary>
    /// The object stored under <paramref name="key"/>, or null when none is stored or it can't be
    /// read as <typeparamref name="T"/>.
    /// </summary>
    T? GetObject<T>(string key) where T : class;

    /// <summary>
    /// Stores <paramref name="value"/> under <paramref name="key"/>; null removes the key.
    /// </summary>
    void SetObject<T>(string key, T? value) where T : class;
}

/*
 * Holds the add-in's user settings as one JSON-serializable object. Each property has a fixed
 * JsonPropertyName, so renaming a C# property does not change the stored key. Initializers give
 * defaults: version and prefix come from shared constants, the time is taken at construction, and
 * the intervals start at 1 hour, 1 hour and 30 days. Clone produces an independent copy, so
 * callers can edit the copy and keep the original.
 */
using Elsa.Models;
using Elsa.Services.StyleProofreading;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Elsa.Settings.Storage
{
    public class SettingsStorage
    {
        [JsonPropertyName("version")]
        public string Version { get; set; } = Elsa.GlobalVariable.ADDIN_VERSION;

        [JsonPropertyName("lastModified")]
        public DateTimeOffset LastModified { get; set; } = DateTimeOffset.UtcNow;

        [JsonPropertyName("prefix")]
        public string Prefix { get; set; } = Elsa.DataStore.DefaultPrefix;

        [JsonPropertyName("enableAddin")]
        public bool EnableAddin { get; set; }

        [JsonPropertyName("autoUpdateEnabled")]
        public bool AutoUpdateEnabled { get; set; }

        [JsonPropertyName("zenlalioMacroEnabled")]
        public bool ZenlalioMacroEnabled { get; set; }

        [JsonPropertyName("zenlalioMacroUseThreeCharRank")]
        public bool ZenlalioMacroUseThreeCharRank { get; set; }

        [JsonPropertyName("passwordAgentEnabled")]
        public bool PasswordAgentEnabled { get; set; }

        [JsonPropertyName("updateCheckInterval")]
        public DurationWithUnit UpdateCheckInterval { get; set; } = new DurationWithUnit(1d, DurationUnit.Hours);

        [JsonPropertyName("tokenRefreshInterval")]
        public DurationWithUnit TokenRefreshInterval { get; set; } = new DurationWithUnit(1d, DurationUnit.Hours);

        [JsonPropertyName("authenticationExpirationPeriod")]
        public DurationWithUnit AuthenticationExpirationPeriod { get; set; } = new DurationWithUnit(30d, DurationUnit.Days);

        [JsonPropertyName("selectedOrganization")]
        public string? SelectedOrganization { get; set; }

        [JsonPropertyName("welcomeShown")]
        public bool WelcomeShown { get; set; }

        [JsonPropertyName("startupGuideDismissed")]
        public bool StartupGuideDismissed { get; set; }

        [JsonPropertyName("teamAssistantGuideDismissed")]
        public bool TeamAssistantGuideDismissed { get; set; }

        [JsonPropertyName("diffViewerSwapLeftRight")]
        public bool DiffViewerSwapLeftRight { get; set; }

        [JsonPropertyName("styleProofreadingSettings")]
        public StyleProofreadingSettings? StyleProofreadingSettings { get; set; }

        /// <summary>
        /// Null and an empty dictionary stay distinct: Clone keeps null as null instead of creating
        /// an empty map.
        /// </summary>
        [JsonPropertyName("objects")]
        public Dictionary<string, string>? Objects { get; set; }

        /// <summary>
        /// Every property is copied across; only Objects gets a new container, and the other
        /// members, including StyleProofreadingSettings, are assigned directly.
        /// </summary>
        public SettingsStorage Clone()
        {
            return new SettingsStorage
            {
                Version = Version,
                LastModified = LastModified,
                Prefix = Prefix,
                EnableAddin = EnableAddin,
                AutoUpdateEnabled = AutoUpdateEnabled,
                ZenlalioMacroEnabled = ZenlalioMacroEnabled,
                ZenlalioMacroUseThreeCharRank = ZenlalioMacroUseThreeCharRank,
                PasswordAgentEnabled = PasswordAgentEnabled,
                UpdateCheckInterval = UpdateCheckInterval,
                TokenRefreshInterval = TokenRefreshInterval,
                AuthenticationExpirationPeriod = AuthenticationExpirationPeriod,
                SelectedOrganization = SelectedOrganization,
                WelcomeShown = WelcomeShown,
                StartupGuideDismissed = StartupGuideDismissed,
                TeamAssistantGuideDismissed = TeamAssistantGuideDismissed,
                DiffViewerSwapLeftRight = DiffViewerSwapLeftRight,
                StyleProofreadingSettings = StyleProofreadingSettings,
                Objects = this.Objects != null ? new Dictionary<string, string>(this.Objects) : null
            };
        }
    }
}

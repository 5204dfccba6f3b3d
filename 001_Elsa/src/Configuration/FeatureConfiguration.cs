namespace Elsa.Configuration;

/// <summary>
/// The build's feature flags. This build is the public product in licence-key mode: the licence
/// key is checked on activation, the Mellatia sign-in mode and the developer mode are off.
/// </summary>
public static class FeatureConfiguration
{
    /// <summary>
    /// Mellatia (beta) mode: Mellatia sign-in, Mellatia pages and icons, and the settings file
    /// prefix. Off in this build.
    /// </summary>
    public static bool MellatiaAuthentication { get; } = false;

    /// <summary>
    /// Licence-key mode: activation checks the stored licence key, and the licence menus and
    /// ribbon entries are shown.
    /// </summary>
    public static bool UseLicenseKey { get; } = true;

    /// <summary>
    /// Developer mode: dev tools in the web views, development pages and keys, debug logging.
    /// </summary>
    public static bool IsDevMode { get; } = false;

    /// <summary>
    /// When set, auto update is on whatever the user chose and its ribbon toggle is hidden.
    /// </summary>
    public static bool AlwaysEnableAutoUpdate { get; } = false;

    /// <summary>
    /// The online suite, the only one that shows the team-invitation guide.
    /// </summary>
    public static bool MelsanixOnline { get; } = false;

    /// <summary>
    /// Shown in the restart dialog of an update.
    /// </summary>
    public static string ProductName { get; } = "Elsa";

    /// <summary>
    /// The label of the add-in's ribbon tab.
    /// </summary>
    public static string TabLabel { get; } = "Elsa";
}

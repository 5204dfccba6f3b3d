using System;

namespace Elsa.Services.OfficeThemeRegistryService;

/// <summary>
/// The raw theme values read when one of the watched registry keys changed; true means dark.
/// </summary>
public class OfficeThemeChangedEventArgs : EventArgs
{
    /// <summary>Office's own theme (Common\Themes) is dark.</summary>
    public bool IsOfficeThemeDark { get; set; }

    /// <summary>The Windows apps theme (Personalize\AppsUseLightTheme) is dark.</summary>
    public bool IsSystemThemeDark { get; set; }
}

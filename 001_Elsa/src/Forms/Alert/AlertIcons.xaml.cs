/*
 * Exposes a few static icon properties, each looking up a fixed key in one lazily created instance
 * of this XAML resource dictionary.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Elsa.Forms.Alert;

[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
public partial class AlertIcons : ResourceDictionary
{
    /// <summary>
    /// Built on the first access to any icon and shared after that; Lazy's default mode runs the
    /// creation only once, even across threads.
    /// </summary>
    private static readonly Lazy<AlertIcons> _instance = new(() => new AlertIcons());

    public AlertIcons()
    {
        InitializeComponent();
    }

    public static ImageSource? Info
    {
        get
        {
            return _Lookup(Symbols.InformationCircle20Regular);
        }
    }

    public static ImageSource? Warning
    {
        get
        {
            return _Lookup(Symbols.Warning20Regular);
        }
    }

    public static ImageSource? Close
    {
        get
        {
            return _Lookup(Symbols.Dismiss16Regular);
        }
    }

    public static ImageSource? Link
    {
        get
        {
            return _Lookup(Symbols.Link20Regular);
        }
    }

    private static ImageSource? _Lookup(string key)
    {
        // Yields null when the key is missing or holds something other than an ImageSource.
        return _instance.Value[key] as ImageSource;
    }
}

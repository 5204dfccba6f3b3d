/*
 * Loads a XAML resource dictionary of images once, lazily, and looks up image sources in it by
 * key.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Elsa.Forms.HorizontalMenu;

public partial class Icons : ResourceDictionary
{
    private static readonly Lazy<Icons> instance = new(() => new());

    public Icons() => InitializeComponent();

    /// <summary>
    /// Blank keys, missing keys, non-image entries and lookup exceptions all yield null.
    /// </summary>
    public static ImageSource? GetImage(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return null;

        try
        {
            return instance.Value[key] as ImageSource;
        }
        catch
        {
            return null;
        }
    }
}

/*
 * Exposes image resources from the Icons XAML dictionary through static properties. A single Icons
 * instance is created lazily on the first lookup. GetImageSource turns a missing or wrongly typed
 * entry into an exception naming the key instead of returning null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Elsa.Plugins.Hlink
{
    public partial class Icons
    {
        /// <summary>
        /// With its default mode, Lazy loads the XAML once even when it is first read from several
        /// threads.
        /// </summary>
        private static readonly Lazy<Icons> instance = new(() => new Icons());

        public Icons() => InitializeComponent();

        /// <summary>
        /// The entry is looked up again on each read, but every lookup uses the same shared
        /// dictionary.
        /// </summary>
        public static ImageSource ExternalLink => GetImageSource("external_link");

        private static ImageSource GetImageSource(string iconName)
        {
            try
            {
                if (instance.Value[iconName] is ImageSource imageSource)
                {
                    return imageSource;
                }
                else
                {
                    throw new InvalidOperationException($"'{iconName}' が Icons.xaml に存在しません。");
                }
            }
            catch (KeyNotFoundException e)
            {
                // A missing key is raised as ArgumentException, with the original exception kept
                // as the inner exception.
                throw new ArgumentException($"'{iconName}' が Icons.xaml に存在しません。", e);
            }
        }
    }
}

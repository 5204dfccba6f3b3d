/*
 * Code-behind for the popover body that shows a link's name and matched text and opens external
 * pages from its two links. The constructor fills the text blocks and keeps the code, position key
 * and email for the first link's handler, which builds the target URL only when clicked.
 */
using Elsa.Logging;
using Elsa.Popover;
using Elsa.Services.HTMLRenderer;
using Elsa.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace Elsa.Plugins.Hlink
{
    /// <summary>
    /// HlinkPopoverContent.xaml の相互作用ロジック
    /// </summary>
    public partial class HlinkPopoverContent : UserControl
    {
        private const string Service = "法令";

        /// <summary>
        /// Passed to the URL helper as an empty string when null.
        /// </summary>
        private readonly string? email;

        private readonly string houCd;

        private readonly string ichiKey;

        private ILogger? logger;

        public HlinkPopoverContent(
            string text,
            string houName,
            string houCd,
            string ichiKey,
            PopoverManager popoverManager,
            PopoverTextBlockRendererService popoverTextBlockRendererService,
            string? email = null
        )
        {
            InitializeComponent();

            TextBlockHouName.Text = houName;
            TextBlockText.Text = text;

            this.houCd = houCd;
            this.ichiKey = ichiKey;
            this.email = email;

            TextBlockText.LineHeight = 1;
        }

        private ILogger? Logger => logger ??= ElsaLogger.Instance.CreateLogger<HlinkPopoverContent>();

        private void Link1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the helper returns null, nothing opens; the helper's own exception is
                // logged, while a failure from Process.Start is not caught here.
                var url = D1FreeUrlHelper.CreateUrl(houCd, ichiKey, email ?? string.Empty);

                if (url is not null)
                {
                    // UseShellExecute hands the URL to the system's default handler.
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
            }
            catch (D1FreeUrlHelper.D1FreeUrlException ex)
            {
                Logger?.LogWarning("Failed to generate d1-free.net URL: {Message}", ex.Message);
            }
        }

        private void Link2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens a fixed help page; any exception, such as having no registered handler, is
                // only logged.
                Process.Start(new ProcessStartInfo(
                        "https://www.docswell.com/s/jalleza/KG91KG-elsa2#p5"
                    )
                    { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger?.LogWarning("Failed to open Docswell URL: {Message}", ex.Message);
            }
        }
    }
}

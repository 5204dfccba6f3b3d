/*
 * Describes one HLINK popover for the popover manager: its title key, widget id, fixed size,
 * open-list button and how to render its content. HlinkPlugin obtains one from a decoration's
 * CreatePopoverParams when the caret hovers a link. Each Render call builds a new
 * HlinkPopoverContent from the captured link data.
 */
using Elsa.Popover;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.HTMLRenderer;
using Elsa.Services.WebViewManager;
using System.Windows.Controls;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Plugins.Hlink
{
    public class HlinkPopoverParams(
        string text,
        string houName,
        string houCd,
        string ichiKey,
        IWebViewManagerService webViewManagerService,
        Window window,
        HlinkPlugin plugin,
        IDocumentOperationService documentOperationService,
        string? email = null,
        ISizeOptions? sizeOptions = null
    ) : IPopoverParams
    {
        private const string TitleText = "hlink_popover";

        private const string OpenListText = "hlink_popover_list";

        private readonly IDocumentOperationService documentOperationService = documentOperationService;

        private readonly string? email = email;

        private readonly string houName = houName;

        private readonly string houCd = houCd;

        private readonly string ichiKey = ichiKey;

        private readonly HlinkPlugin plugin = plugin;

        private readonly string text = text;

        private readonly IWebViewManagerService webViewManagerService = webViewManagerService;

        private readonly Window window = window;

        /// <summary>
        /// Every instance uses the fixed 360 by 157 size.
        /// </summary>
        private readonly ISizeOptions? sizeOptions = new FixedSizeOptions(360, 157);

        public string Title => TitleText;

        /// <summary>
        /// The widget id is the plugin's class name, which ties the popover to HlinkPlugin.
        /// </summary>
        public string WidgetId => nameof(HlinkPlugin);

        /// <summary>
        /// A new button config bound to OnOpenList is built on each read.
        /// </summary>
        public PopoverButtonConfig OpenListButtonConfig => new(
            HlinkPopoverParams.OpenListText,
            OnOpenList
        );

        public ISizeOptions? SizeOptions => sizeOptions;

        public UserControl Render(
            string popoverKey,
            PopoverManager popoverManager,
            PopoverTextBlockRendererService popoverTextBlockRendererService
        ) => new HlinkPopoverContent(
            text,
            houName,
            houCd,
            ichiKey,
            popoverManager,
            popoverTextBlockRendererService,
            email
        );

        /// <summary>
        /// Opens the HLINK task pane for the window and hands over the plugin that produced this
        /// popover.
        /// </summary>
        public void OnOpenList() => webViewManagerService.OpenHlinkTaskPane(window, plugin, documentOperationService);
    }
}

using System.Collections.Generic;
using System.Drawing;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Popover;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.WebViewManager;
using Document = Microsoft.Office.Interop.Word.Document;
using Range = Microsoft.Office.Interop.Word.Range;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Plugins.Hlink
{
    /// <summary>
    /// One statute reference the hlink service found: where it is in the document, its text and
    /// sentence, and the statute and article it names. It is drawn as a plain highlight; its
    /// popover is opened by the plugin when the mouse rests on it.
    /// </summary>
    public class HlinkDecorationInfo
    {
        private static readonly Color HighlightColor = Color.FromArgb(0x33, 0x25, 0x63, 0xEB);

        private readonly IWebViewManagerService webViewManagerService;
        private readonly IDocumentOperationService documentOperationService;
        private readonly Window window;
        private readonly HlinkPlugin plugin;
        private readonly string? email;

        public HlinkDecorationInfo(
            OffsetRange range,
            string text,
            string sentenceText,
            string houCd,
            string houName,
            string ichiKey,
            string articleNumber,
            IWebViewManagerService webViewManagerService,
            IDocumentOperationService documentOperationService,
            Window window,
            HlinkPlugin plugin,
            string? email)
        {
            Range = range;
            Text = text;
            SentenceText = sentenceText;
            HouCd = houCd;
            HouName = houName;
            IchiKey = ichiKey;
            ArticleNumber = articleNumber;
            this.webViewManagerService = webViewManagerService;
            this.documentOperationService = documentOperationService;
            this.window = window;
            this.plugin = plugin;
            this.email = email;
        }

        /// <summary>
        /// The document offsets of the reference.
        /// </summary>
        public OffsetRange Range { get; }

        public string Text { get; }

        public string SentenceText { get; }

        public string HouCd { get; }

        public string HouName { get; }

        /// <summary>
        /// The position key of the article referred to.
        /// </summary>
        public string IchiKey { get; }

        public string ArticleNumber { get; }

        /// <summary>
        /// A highlight without a border and without a popover of its own (the plugin opens it).
        /// </summary>
        public DecorationRange CreateColorNoBorder(Document document) => new(
            document.Range(Range.Start, Range.End),
            null,
            new List<RenderParam> { new(OverlayStyle.Highlight, HighlightColor) },
            autoPopover: false);

        public IPopoverParams CreatePopoverParams(Range range) =>
            new HlinkPopoverParams(Text, HouName, HouCd, IchiKey, webViewManagerService, window, plugin, documentOperationService, email);
    }
}

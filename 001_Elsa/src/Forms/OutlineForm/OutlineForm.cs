using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.IndentFormatterService;
using Newtonsoft.Json;

namespace Elsa.Forms.OutlineForm
{
    /// <summary>
    /// The outline pane's form: the outline page at one <see cref="OutlineRouteType"/>. The page
    /// reads the document and acts on it through the shared messages (request the document's
    /// text, select a range, insert HTML, replace text); the indent route's page also asks for the
    /// indents of the numbered paragraphs (<see cref="ApplyIndentSettingsMessageType"/>), which its
    /// indent formatter sets.
    /// </summary>
    public sealed class OutlineForm : PageTaskPaneForm
    {
        private const string PageEntry = "outline/index.html";
        public const string ApplyIndentSettingsMessageType = "ApplyIndentSettings";

        private readonly IIndentFormatterService? _indentFormatterService;

        public OutlineForm(
            OutlineRouteType route,
            UserId.UserId userId,
            FormSettings settings,
            IDocumentOperationService documentOperationService,
            IMessageDispatcher messageDispatcher,
            ExceptionCatcher exceptionCatcher,
            IIndentFormatterService? indentFormatterService = null)
            : base(userId, settings, documentOperationService, messageDispatcher, exceptionCatcher,
                PageEntry + "?route=" + route)
        {
            Route = route;
            _indentFormatterService = indentFormatterService;
        }

        public OutlineRouteType Route { get; }

        protected override void HandleMessage(string messageType, string jsonString)
        {
            if (messageType != ApplyIndentSettingsMessageType || _indentFormatterService is null)
            {
                return;
            }

            var message = JsonConvert.DeserializeObject<ApplyIndentSettingsMessage>(jsonString, SharedJsonSerializerSettings.UpperCase);
            _ = ExceptionCatcher.RunAsync(nameof(IIndentFormatterService.ApplyIndentSettingsAsync),
                () => _indentFormatterService.ApplyIndentSettingsAsync(message?.Payload?.Items ?? new()));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _indentFormatterService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

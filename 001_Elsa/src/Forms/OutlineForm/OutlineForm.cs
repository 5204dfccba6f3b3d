using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;

namespace Elsa.Forms.OutlineForm
{
    /// <summary>
    /// The outline pane's form: the outline page at one <see cref="OutlineRouteType"/>. The page
    /// reads the document and acts on it through the shared messages (request the document's
    /// text, select a range, insert HTML, replace text).
    /// </summary>
    public sealed class OutlineForm : PageTaskPaneForm
    {
        private const string PageEntry = "outline/index.html";

        public OutlineForm(
            OutlineRouteType route,
            UserId.UserId userId,
            FormSettings settings,
            IDocumentOperationService documentOperationService,
            IMessageDispatcher messageDispatcher,
            ExceptionCatcher exceptionCatcher)
            : base(userId, settings, documentOperationService, messageDispatcher, exceptionCatcher,
                PageEntry + "?route=" + route)
        {
            Route = route;
        }

        public OutlineRouteType Route { get; }
    }
}

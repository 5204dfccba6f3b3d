using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Models;
using Elsa.Plugins;
using Elsa.Plugins.LintPlugin;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.NotationUnifyService;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Forms.CheckForm
{
    /// <summary>
    /// The check pane's form: the check page at one <see cref="RouteType"/>. Besides the shared
    /// messages it answers the page's "check" request: the plugins behind the route check the
    /// document again, and the page gets what they found (each finding's document range, text and
    /// popover key) under the request's message id. On a lint route the lint plugin answers only
    /// the findings of that route's kinds; on the unlinked numbering anchors route the numbering
    /// plugin answers only the references whose target is not found.
    /// With a rule file store (the notation unify route's) it also handles the page's rule file messages.
    /// </summary>
    public sealed partial class CheckForm : PageTaskPaneForm
    {
        public const string CheckMessageType = "check";

        private const string PageEntry = "check/index.html";

        /// <summary>
        /// The lint findings each lint route shows; on the other routes the lint plugin shows all.
        /// </summary>
        private static readonly Dictionary<RouteType, LintKinds> LintRouteKinds = new()
        {
            [RouteType.OrthographicVariation] = LintKinds.Inconsistency,
            [RouteType.MissedCorrection] = LintKinds.NgWord,
            [RouteType.Definition] = LintKinds.Definition | LintKinds.UndefinedReferrer,
            [RouteType.UnusedDefinition] = LintKinds.UnusedDefinition,
        };

        private readonly IReadOnlyList<IPlugin> _plugins;
        private CancellationTokenSource? _checkCancellation;

        /// <param name="plugins">The plugins whose findings the route shows; a null one is left out.</param>
        /// <param name="ruleFileStore">The notation unify rule files the page manages; null for the other routes.</param>
        public CheckForm(
            RouteType route,
            IEnumerable<IPlugin?> plugins,
            UserId.UserId userId,
            FormSettings settings,
            IDocumentOperationService documentOperationService,
            IMessageDispatcher messageDispatcher,
            ExceptionCatcher exceptionCatcher,
            INotationUnifyRuleFileStore? ruleFileStore = null)
            : base(userId, settings, documentOperationService, messageDispatcher, exceptionCatcher,
                PageEntry + "?route=" + route)
        {
            Route = route;
            _plugins = plugins.Where(plugin => plugin is not null).Select(plugin => plugin!).ToList();
            _ruleFileStore = ruleFileStore;
        }

        public RouteType Route { get; }

        protected override void HandleMessage(string messageType, string jsonString)
        {
            if (messageType != CheckMessageType)
            {
                HandleRuleFileMessage(messageType, jsonString);
                return;
            }

            var request = JsonConvert.DeserializeObject<CheckMessage>(jsonString, SharedJsonSerializerSettings.UpperCase);
            _ = ExceptionCatcher.RunAsync(nameof(CheckAsync), () => CheckAsync(request?.Payload?.MessageId ?? 0));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _checkCancellation?.Cancel();
                _checkCancellation?.Dispose();
                _checkCancellation = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A new request cancels the one still running, which then answers nothing.
        /// </summary>
        private async Task CheckAsync(int messageId)
        {
            _checkCancellation?.Cancel();
            _checkCancellation?.Dispose();
            var cancellation = new CancellationTokenSource();
            _checkCancellation = cancellation;
            var token = cancellation.Token;

            foreach (var plugin in _plugins)
            {
                await plugin.OnUpdate(token);
                if (token.IsCancellationRequested)
                {
                    return;
                }
            }

            var wholeDocument = new OffsetRange(0, int.MaxValue);
            var results = _plugins
                .SelectMany(plugin => plugin switch
                {
                    LintPlugin lintPlugin when LintRouteKinds.TryGetValue(Route, out var kinds) => lintPlugin.GetDecorationRanges(wholeDocument, kinds),
                    NumberingPlugin numberingPlugin when Route == RouteType.UnlinkedNumberingAnchors
                        => numberingPlugin.GetDecorationRanges(wholeDocument, unresolvedOnly: true),
                    _ => plugin.GetDecorationRanges(wholeDocument)
                })
                .Select(decoration => new
                {
                    start = decoration.Range.Start,
                    end = decoration.Range.End,
                    text = decoration.Range.Text,
                    popoverKey = decoration.PopoverKey
                })
                .ToList();

            Send(CheckMessageType, new { messageId, route = Route.ToString(), results });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elsa.OpenTelemetry;
using Elsa.Plugins;
using Elsa.Services.VirtualDocumentService;
using R3;

namespace Elsa.Services
{
    /// <summary>
    /// Manages plugin OnUpdate calls and notifies the renderParam BehaviorSubject when updates occur.
    /// Listens to VirtualParagraphs for document changes and starts OnUpdate processing.
    /// </summary>
    public class PluginRenderParamSubjectService
    {
        private const int OnUpdateDebounceMS = 100;

        private readonly DirectDecorationManager? _directDecorationManager;
        private readonly VirtualDocumentService.VirtualDocumentService _documentDataService;

        public PluginRenderParamSubjectService(VirtualDocumentService.VirtualDocumentService documentDataService,
            List<IPlugin> plugins, DirectDecorationManager? directDecorationManager = null)
        {
            _documentDataService = documentDataService;
            _directDecorationManager = directDecorationManager;
            // The initial value covers all plugins, so subscribers get an evaluator before any
            // update has run.
            LazyRenderParams = new BehaviorSubject<WithActivityValue<LazyRenderParamEvaluator>>(
                new WithActivityValue<LazyRenderParamEvaluator>(
                    new LazyRenderParamEvaluator(plugins, directDecorationManager,
                        documentDataService.RenderParamGeneration), null));

            documentDataService.VirtualParagraphsStatus.SubscribeAwaitWithSwitch(async (status, cancellationToken) =>
            {
                if (status == VirtualDocumentStatus.Valid)
                {
                    await UpdatePluginsAsync(plugins, cancellationToken);
                }
            }, OpenTelemetry.Instrumentation.Instance, nameof(PluginRenderParamSubjectService));
        }

        /// <summary>
        /// Stream that notifies when renderParam is updated.
        /// </summary>
        public BehaviorSubject<WithActivityValue<LazyRenderParamEvaluator>> LazyRenderParams { get; }

        private async Task UpdatePluginsAsync(List<IPlugin> plugins,
            System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // This is the debounce: if the token is cancelled during the delay, this run ends
                // before any plugin is called.
                await Task.Delay(OnUpdateDebounceMS, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            using var activity = Instrumentation.Instance.StartActivity("UpdatePluginsAsync");

            // Cancellation can still arrive after the delay completes, so it is checked again
            // before plugins start.
            if (cancellationToken.IsCancellationRequested)
                return;

            // Captured before plugins run. If the generation has moved on by the time they finish,
            // no notification is published; for example, captured 5 and now 6 sends nothing.
            var renderParamGeneration = _documentDataService.RenderParamGeneration;

            // Split into fast plugins and slow plugins
            var fastPlugins = new List<IPlugin>(plugins.Count);
            var slowPlugins = new List<IPlugin>();
            foreach (var plugin in plugins)
            {
                if (plugin.IsSlowPlugin)
                    slowPlugins.Add(plugin);
                else
                    fastPlugins.Add(plugin);
            }

            // Call fast plugins: notify immediately upon completion
            var fastPluginTasks = fastPlugins.Select(p => Task.Run(() => p.OnUpdate(cancellationToken))).ToArray();

            // Call slow plugins: notify again once they have completed
            var slowPluginTasks = slowPlugins.Select(p => Task.Run(() => p.OnUpdate(cancellationToken))).ToArray();

            // Both groups were started above, so slow plugins are already running while this waits
            // on the fast ones.
            try
            {
                // A TaskCanceledException ends the run without notifying; any other plugin
                // exception is swallowed and the notification still goes out.
                await Task.WhenAll(fastPluginTasks);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Exception)
            {
                // Plugin failures do not prevent notification
            }

            // Filter stale results when the render param generation has advanced
            if (renderParamGeneration < _documentDataService.RenderParamGeneration)
                return;

            // Notify for fast plugin results only
            LazyRenderParams.OnNext(new LazyRenderParamEvaluator(fastPlugins,
                _directDecorationManager, renderParamGeneration));

            // The fast evaluator leaves out slow plugins whose OnUpdate may still be running. With
            // no slow plugins, that first notification is the only one.
            if (slowPluginTasks.Length == 0)
                return;

            try
            {
                await Task.WhenAll(slowPluginTasks);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Exception)
            {
                // Plugin failures do not prevent notification
            }

            // Filter stale results
            if (renderParamGeneration < _documentDataService.RenderParamGeneration)
                return;

            // Notify for all plugin results once all slow plugins have completed
            LazyRenderParams.OnNext(new LazyRenderParamEvaluator(plugins,
                _directDecorationManager, renderParamGeneration));
        }
    }
}

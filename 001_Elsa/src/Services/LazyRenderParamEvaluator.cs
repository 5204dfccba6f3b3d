using System.Collections.Generic;
using System.Threading;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Plugins;

namespace Elsa.Services
{
    /// <summary>
    /// Treats a plugin as a readonly evaluator.
    /// Identity is managed by object reference itself (callers can use reference equality).
    /// </summary>
    public class LazyRenderParamEvaluator
    {
        private readonly DirectDecorationManager? _directDecorationManager;
        private readonly List<IPlugin> _plugins;

        public int RenderParamGeneration { get; }

        public LazyRenderParamEvaluator(List<IPlugin> plugins,
            DirectDecorationManager? directDecorationManager = null,
            int renderParamGeneration = 0)
        {
            // The list is kept by reference, not copied, so later changes the caller makes to it
            // show up in Invoke.
            _plugins = plugins;
            _directDecorationManager = directDecorationManager;
            RenderParamGeneration = renderParamGeneration;
        }

        /// <summary>
        /// Collects decoration ranges for the target range from all plugins and DirectDecoration.
        /// Consumers use this when overlay display is needed for a rectangle.
        /// </summary>
        public List<DecorationRange> Invoke(OffsetRange range, CancellationToken token)
        {
            var decorations = new List<DecorationRange>();

            foreach (var plugin in _plugins)
            {
                // Count is read on each plugin's result, so it must not be null; DirectDecoration
                // results may be null.
                var pluginDecorations = plugin.GetDecorationRanges(range);
                if (pluginDecorations.Count > 0)
                    decorations.AddRange(pluginDecorations);
            }

            // Direct decorations come after all plugin ranges, which keep plugin list order.
            if (_directDecorationManager != null)
            {
                var directDecorations = _directDecorationManager.GetDecorations(range);
                if (directDecorations != null && directDecorations.Count > 0)
                    decorations.AddRange(directDecorations);
            }

            return decorations;
        }

        /// <summary>
        /// Has no plugins and no DirectDecorationManager, so Invoke always returns an empty list.
        /// </summary>
        public static LazyRenderParamEvaluator Empty = new LazyRenderParamEvaluator(new List<IPlugin>());
    }
}

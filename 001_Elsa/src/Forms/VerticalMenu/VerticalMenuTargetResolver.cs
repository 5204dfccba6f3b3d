/*
 * Finds the Word window and renderer that a vertical-menu action should work on. Both come from
 * the two delegates passed to the constructor. Each candidate is null-checked, then probed by
 * reading COM properties that throw once the object is gone, then matched to the same document by
 * full name, or by name when the full name is blank. Each rejection is logged with a description
 * of both candidates and returned as false with null outs. TryResolveDocumentTarget builds on the
 * renderer pair, and TryResolveWindow checks the window alone.
 */
namespace Elsa.Forms.VerticalMenu
{
    using System;
    using Elsa.Logging;
    using Elsa.Renderer;
    using Elsa.Services.DocumentOperationService;
    using Microsoft.Extensions.Logging;
    using Microsoft.Office.Interop.Word;

    /// <summary>
    /// サイドメニューの装飾アクションで使用するターゲットを解決する。
    /// active window と active renderer の各リゾルバから、現存しかつ同一文書を指す
    /// Word.Window / MellatiaRenderer / DocumentOperationService の組を返す。
    /// 解決できない場合は false を返し、呼び出し側でユーザー通知を出すことを前提とする。
    /// </summary>
    internal sealed class VerticalMenuTargetResolver : IVerticalMenuTargetResolver
    {
        /// <summary>
        /// Declared nullable, so every log call goes through ?. and logging is skipped when no
        /// logger was created.
        /// </summary>
        private static readonly ILogger? _logger =
            ElsaLogger.Instance.CreateLogger(nameof(VerticalMenuTargetResolver));

        /// <summary>
        /// Receives a caller tag built from the action name, for example action "Indent" becomes
        /// "VerticalMenu.Indent".
        /// </summary>
        private readonly Func<string?, MellatiaRenderer?> _activeRendererResolver;
        private readonly Func<Window?> _activeWindowResolver;

        public VerticalMenuTargetResolver(
            Func<Window?> activeWindowResolver,
            Func<string?, MellatiaRenderer?> activeRendererResolver)
        {
            _activeWindowResolver = activeWindowResolver;
            _activeRendererResolver = activeRendererResolver;
        }

        public bool TryResolveRendererTarget(string action, out Window? window, out MellatiaRenderer? renderer)
        {
            // Outs are cleared first, so every false return leaves both window and renderer null.
            window = null;
            renderer = null;

            var candidateWindow = _activeWindowResolver();
            var candidateRenderer = _activeRendererResolver("VerticalMenu." + action);

            // Null is checked before probing because the probe and describe helpers take non-null
            // arguments; a null candidate is logged as the literal "null".
            if (candidateWindow is null || candidateRenderer is null)
            {
                _logger?.LogWarning(
                    "target resolution failed: action={Action}, window={Window}, renderer={Renderer}",
                    action,
                    candidateWindow is null ? "null" : DescribeWindow(candidateWindow),
                    candidateRenderer is null ? "null" : DescribeRenderer(candidateRenderer));
                return false;
            }

            // Probing runs before the document comparison, so a dead COM object is logged as a
            // rejection rather than a mismatch; the || short-circuits, so the renderer is not
            // probed when the window already fails.
            if (!CanUseWindow(candidateWindow) || !CanUseRenderer(candidateRenderer))
            {
                _logger?.LogWarning(
                    "target resolution rejected before COM use: action={Action}, window={Window}, renderer={Renderer}",
                    action,
                    DescribeWindow(candidateWindow),
                    DescribeRenderer(candidateRenderer));
                return false;
            }

            // Both objects are alive at this point; false here means they refer to different
            // documents, or a document identity could not be read.
            if (!IsSameDocument(candidateWindow, candidateRenderer))
            {
                _logger?.LogWarning(
                    "target resolution mismatch: action={Action}, window={Window}, renderer={Renderer}",
                    action,
                    DescribeWindow(candidateWindow),
                    DescribeRenderer(candidateRenderer));
                return false;
            }

            window = candidateWindow;
            renderer = candidateRenderer;
            return true;
        }

        public bool TryResolveDocumentTarget(
            string action,
            out Window? window,
            out IDocumentOperationService? documentOperationService)
        {
            documentOperationService = null;

            // The inner call assigns window, which is null on failure.
            if (!TryResolveRendererTarget(action, out window, out var renderer))
            {
                return false;
            }

            // The ! holds because the inner call returns true only after setting renderer to a
            // non-null candidate.
            documentOperationService = renderer!.DocumentOperationService;
            return true;
        }

        public bool TryResolveWindow(string action, out Window? window)
        {
            window = null;

            // Only the window delegate is called here, so neither the renderer nor a document
            // match is required.
            var candidateWindow = _activeWindowResolver();
            if (candidateWindow is null || !CanUseWindow(candidateWindow))
            {
                _logger?.LogWarning(
                    "window-only resolution failed: action={Action}, window={Window}",
                    action,
                    candidateWindow is null ? "null" : DescribeWindow(candidateWindow));
                return false;
            }

            window = candidateWindow;
            return true;
        }

        /// <summary>
        /// Reading Hwnd and Document touches the live COM object; a closed or released window
        /// throws one of the two caught exceptions and yields false, while any other exception type
        /// propagates.
        /// </summary>
        private static bool CanUseWindow(Window window)
        {
            try
            {
                _ = window.Hwnd;
                _ = window.Document;
                return true;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return false;
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reaching the document name goes through the renderer's service into Word, so a renderer
        /// whose document is gone fails the same way a dead window does.
        /// </summary>
        private static bool CanUseRenderer(MellatiaRenderer renderer)
        {
            try
            {
                _ = renderer.DocumentOperationService.GetDocument().Name;
                return true;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return false;
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
                return false;
            }
        }

        /// <summary>
        /// Window と Renderer が同一 Word.Document を指しているかを FullName（なければ Name）で判定する。
        /// </summary>
        private static bool IsSameDocument(Window window, MellatiaRenderer renderer)
        {
            // Each identity is read independently; if either is null, the result is false.
            // Identities that differ only in letter case, such as "A.docx" and "a.DOCX", count as
            // the same document.
            var windowDoc = TryGetDocumentIdentity(() => window.Document);
            var rendererDoc = TryGetDocumentIdentity(() => renderer.DocumentOperationService.GetDocument());

            return windowDoc is not null
                && rendererDoc is not null
                && string.Equals(windowDoc, rendererDoc, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The factory runs inside the try, so exceptions raised while obtaining the document, not
        /// only while reading its properties, are turned into null.
        /// </summary>
        private static string? TryGetDocumentIdentity(Func<Document> documentFactory)
        {
            try
            {
                var document = documentFactory();
                var fullName = document.FullName;
                if (!string.IsNullOrWhiteSpace(fullName))
                {
                    return fullName;
                }

                // Name is used only when FullName is null or whitespace; a blank Name also yields
                // null, so such a document never matches.
                var name = document.Name;
                return string.IsNullOrWhiteSpace(name) ? null : name;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
                return null;
            }
        }

        /// <summary>
        /// Used only to build log text. Each part is read through SafeGet, so a dead COM object
        /// appears as its exception type name, for example "Hwnd=COMException", instead of throwing
        /// out of the logging path.
        /// </summary>
        private static string DescribeWindow(Window window) =>
            $"Hwnd={SafeGet(() => window.Hwnd.ToString())}, Document={SafeGet(() => window.Document?.Name ?? "null")}";

        private static string DescribeRenderer(MellatiaRenderer renderer) =>
            $"DocumentOperationService.Document={SafeGet(() => renderer.DocumentOperationService.GetDocument()?.Name ?? "null")}";

        private static string SafeGet(Func<string> valueFactory)
        {
            try
            {
                return valueFactory();
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException
                || ex is System.Runtime.InteropServices.InvalidComObjectException)
            {
                // Only the two COM-related exception types are swallowed; any other exception
                // still propagates from the description helpers.
                return ex.GetType().Name;
            }
        }
    }
}

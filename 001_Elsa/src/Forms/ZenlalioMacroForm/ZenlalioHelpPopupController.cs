/*
 * Keeps at most one help popup window alive and rebuilds it only when the requested help kind
 * changes. A show message is parsed and its kind string is mapped to a ZenlalioHelpPopupKind. The
 * matching popup is then created or reused, and the element rectangle is converted from anchor
 * client coordinates to a screen rectangle before ShowAtAnchor is called with the anchor's DPI.
 * Hide only hides the current popup, so the next show of the same kind reuses that window; Dispose
 * closes it and clears the state.
 */
using Elsa.Lib;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elsa.Forms.ZenlalioMacroForm
{
    /// <summary>
    /// 「番号付・共通」画面の UI ヘルプ ポップアップの寿命・配置管理。
    /// 親 WebView2Ex から橋渡しされた `help:show` / `help:hide` JSON メッセージを受けて
    /// <see cref="ZenlalioHelpPopupForm"/> を表示・非表示し、必ず Elsa.exe 親フォームの
    /// 専用アンカー <see cref="Control"/> 基準で座標変換する。
    /// </summary>
    public sealed class ZenlalioHelpPopupController : IDisposable
    {
        private static readonly JsonSerializerSettings s_jsonSettings = SharedJsonSerializerSettings.CamelCase;

        /// <summary>
        /// Called on every show instead of being resolved once, so whatever anchor is current at
        /// that moment is used; if it returns null, the show is skipped.
        /// </summary>
        private readonly Func<Control> _anchorControlAccessor;
        private ZenlalioHelpPopupForm _popup;
        /// <summary>
        /// Kind of the popup held in _popup; null when none has been created or after Dispose.
        /// </summary>
        private ZenlalioHelpPopupKind? _currentKind;

        public ZenlalioHelpPopupController(Func<Control> anchorControlAccessor)
        {
            _anchorControlAccessor = anchorControlAccessor ?? throw new ArgumentNullException(nameof(anchorControlAccessor));
        }

        public void Dispose()
        {
            var popup = _popup;
            if (popup != null && !popup.IsDisposed)
            {
                // Close and Dispose failures are swallowed so that disposal always completes and
                // the fields below are reset; a second call finds _popup null and does nothing.
                try
                {
                    popup.Close();
                    popup.Dispose();
                }
                catch
                {
                }
            }

            _popup = null;
            _currentKind = null;
        }

        public void HandleShowMessage(string jsonString)
        {
            HelpShowPayload payload;
            try
            {
                var message = JsonConvert.DeserializeObject<ZenlalioHelpShowMessage>(jsonString, s_jsonSettings);
                payload = message?.Payload;
            }
            catch (Exception)
            {
                // Malformed JSON is ignored rather than thrown into the message handler.
                return;
            }

            if (payload == null || payload.Rect == null)
            {
                return;
            }

            var kind = ParseKind(payload.Kind);
            EnsurePopupForKind(kind);
            if (_popup == null)
            {
                return;
            }

            // When the anchor is unusable, the popup for this kind has already been created but is
            // not shown.
            var anchor = _anchorControlAccessor();
            if (anchor == null || anchor.IsDisposed || !anchor.IsHandleCreated)
            {
                return;
            }

            // Edges use Math.Round's default round-half-to-even rule, so a left of 10.5 becomes 10
            // and 11.5 becomes 12. Width and height are rounded from the edge differences: left
            // 10.4 and right 130.6 give 120.
            var clientPoint = new Point((int)Math.Round(payload.Rect.Left), (int)Math.Round(payload.Rect.Top));
            var screenPoint = anchor.PointToScreen(clientPoint);
            var width = (int)Math.Round(payload.Rect.Right - payload.Rect.Left);
            var height = (int)Math.Round(payload.Rect.Bottom - payload.Rect.Top);
            var anchorRect = new Rectangle(screenPoint.X, screenPoint.Y, width, height);

            _popup.ShowAtAnchor(anchorRect, anchor.DeviceDpi);
        }

        public void HandleHideMessage()
        {
            // Does nothing if no popup exists yet; the popup is hidden, not disposed.
            _popup?.HidePopup();
        }

        private void EnsurePopupForKind(ZenlalioHelpPopupKind kind)
        {
            // Reuse happens only while the same kind is requested and the window is still alive; a
            // popup disposed elsewhere is recreated.
            if (_popup != null && !_popup.IsDisposed && _currentKind == kind)
            {
                return;
            }

            var previous = _popup;
            if (previous != null && !previous.IsDisposed)
            {
                try
                {
                    previous.Close();
                    previous.Dispose();
                }
                catch
                {
                }
            }

            _popup = new ZenlalioHelpPopupForm(kind);
            _currentKind = kind;
        }

        private static ZenlalioHelpPopupKind ParseKind(string raw)
        {
            // Null, empty and unrecognised strings all fall back to Macro, and matching is
            // case-sensitive, so "Rank" also yields Macro.
            if (string.IsNullOrEmpty(raw))
            {
                return ZenlalioHelpPopupKind.Macro;
            }

            switch (raw)
            {
                case "rank":
                    return ZenlalioHelpPopupKind.Rank;
                case "reindex":
                    return ZenlalioHelpPopupKind.Reindex;
                case "contractClause":
                    return ZenlalioHelpPopupKind.ContractClause;
                case "contractClauseReverse":
                    return ZenlalioHelpPopupKind.ContractClauseReverse;
                case "deleteLineBreaks":
                    return ZenlalioHelpPopupKind.DeleteLineBreaks;
                case "disableTrackFormatting":
                    return ZenlalioHelpPopupKind.DisableTrackFormatting;
                case "configureRank":
                    return ZenlalioHelpPopupKind.ConfigureRank;
                case "repairNumberingRanks":
                    return ZenlalioHelpPopupKind.RepairNumberingRanks;
                default:
                    return ZenlalioHelpPopupKind.Macro;
            }
        }

        private sealed class ZenlalioHelpShowMessage
        {
            [JsonProperty("payload")]
            public HelpShowPayload Payload { get; set; }
        }

        public sealed class HelpShowPayload
        {
            [JsonProperty("rect")]
            public HelpRect Rect { get; set; }

            [JsonProperty("kind")]
            public string Kind { get; set; }
        }

        public sealed class HelpRect
        {
            [JsonProperty("left")]
            public double Left { get; set; }

            [JsonProperty("top")]
            public double Top { get; set; }

            [JsonProperty("right")]
            public double Right { get; set; }

            [JsonProperty("bottom")]
            public double Bottom { get; set; }
        }
    }
}

/*
 * Shows alerts over Word windows and keeps those sharing a root window stacked in one vertical row
 * that is re-laid out whenever an alert opens, closes or changes size. The three public Show
 * variants all go through ShowOrganizationAlertCore, which checks its arguments, creates the
 * Alert, records it in both the flat list and its parent's row, and hooks Closed and
 * LayoutMetricsChanged so that any later change marks that parent dirty. MarkParentDirty drains
 * the dirty set one parent at a time on the calling thread, and a flag keeps a second caller from
 * starting its own drain loop. _sync guards the lists, the row dictionary, the dirty set and the
 * flag, while restacking runs on a snapshot taken under that lock. One shared instance is handed
 * out by GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using static System.Math;
using System.Threading.Tasks;
using Elsa.Constants;
using Elsa.Extensions;
using Elsa.Forms.Alert;
using Elsa.Windows;
using Microsoft.Office.Interop.Word;
using Task = System.Threading.Tasks.Task;

namespace Elsa.Services.AlertService
{
    public class AlertService : IAlertService
    {
        /// <summary>
        /// Minimum gap in pixels between stacked alerts; the gap is scaled by each alert's
        /// WordScale but is never allowed below this value.
        /// </summary>
        private const int ALERT_SPACING_PX = 8;

        /// <summary>
        /// Flag for GetAncestor that asks for the root window, so every alert under one top-level
        /// window resolves to the same row key.
        /// </summary>
        private const uint GA_ROOT = 2;

        /// <summary>
        /// All tracked alerts across all parents; CloseAll closes a copy of this list.
        /// </summary>
        private readonly List<Alert> _alerts = new List<Alert>();

        /// <summary>
        /// Rows keyed by root window handle, kept in stacking order: the first alert gets offset 0
        /// and later ones sit further down. A key is removed as soon as its list becomes empty.
        /// </summary>
        private readonly Dictionary<int, List<Alert>> _alertRowsByParent = new Dictionary<int, List<Alert>>();

        private readonly object _sync = new object();

        /// <summary>
        /// Parents waiting for a restack; being a set, repeated marks for one parent before the
        /// drain reaches it collapse into a single restack.
        /// </summary>
        private readonly HashSet<int> _dirtyParents = new HashSet<int>();

        /// <summary>
        /// True while some thread is inside the drain loop of MarkParentDirty; only read or changed
        /// under _sync.
        /// </summary>
        private bool _restackRunning;

        private static readonly object _instanceLock = new object();

        private static IAlertService? _instance;

        /// <summary>
        /// Private so the only way to get an instance is GetInstance.
        /// </summary>
        private AlertService()
        {
        }

        /// <inheritdoc />
        public void Show(Window window, string message, AlertKind kind = AlertKind.Default)
        {
            // Plain alert: empty button label and no callback.
            ShowOrganizationAlertCore(window, message, kind, null, false, null);
        }

        /// <inheritdoc />
        public void ShowWithLinkButton(Window window, string message, string buttonLabel, string url, AlertKind kind = AlertKind.Default)
        {
            ShowOrganizationAlertCore(
                window,
                message,
                kind,
                buttonLabel,
                true,
                () =>
                {
                    // The callback opens the link and finishes synchronously, so the returned task
                    // is already complete.
                    OpenUrlInBrowser(url);
                    return Task.CompletedTask;
                });
        }

        /// <inheritdoc />
        public void ShowWithActionButton(Window window, string message, string buttonLabel, Func<Task> callbackAsync, AlertKind kind = AlertKind.Default)
        {
            // Unlike the link variant, this uses the normal button style and hands the caller's
            // callback straight to ActionRequested.
            ShowOrganizationAlertCore(window, message, kind, buttonLabel, false, callbackAsync);
        }

        /// <inheritdoc />
        public void OnWindowDestroyed(int parentHwnd)
        {
            try
            {
                List<Alert> toClose;

                lock (_sync)
                {
                    // Rows are keyed by the root handle from ResolveTopLevelHandle, so parentHwnd
                    // must be that same handle or nothing is found.
                    if (!_alertRowsByParent.TryGetValue(parentHwnd, out List<Alert> row))
                    {
                        return;
                    }

                    // Copied under the lock so closing runs without holding _sync, and the Closed
                    // handler, which removes entries from this same row, cannot change the list
                    // being iterated.
                    toClose = new List<Alert>(row);
                }

                for (int i = 0; i < toClose.Count; i++)
                {
                    Alert a = toClose[i];

                    try
                    {
                        // A failure on one alert is swallowed so the rest still close.
                        a.BeginClose(immediate: true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <inheritdoc />
        public void CloseAll()
        {
            try
            {
                List<Alert> snapshot;

                lock (_sync)
                {
                    // Same snapshot reasoning as OnWindowDestroyed: the Closed handler edits
                    // _alerts.
                    snapshot = new List<Alert>(_alerts);
                }

                for (int i = 0; i < snapshot.Count; i++)
                {
                    Alert a = snapshot[i];

                    try
                    {
                        a.BeginClose(immediate: true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the argument checks can throw to the caller; anything failing after them is
        /// swallowed. A callback without a label is accepted, but a non-blank label without a
        /// callback is rejected.
        /// </summary>
        private void ShowOrganizationAlertCore(
            Window wordWindow,
            string message,
            AlertKind kind,
            string? actionLabel,
            bool useLinkVisualStyle,
            Func<Task>? actionCallback)
        {
            if (wordWindow == null)
            {
                throw new ArgumentNullException(nameof(wordWindow));
            }

            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("alertMessage を空にできません。", nameof(message));
            }

            if (!string.IsNullOrWhiteSpace(actionLabel) && actionCallback == null)
            {
                throw new ArgumentException("ボタンラベルを指定する場合はコールバックも必要です。", nameof(actionCallback));
            }

            try
            {
                IntPtr wordHwnd = new IntPtr(wordWindow.Hwnd);
                IntPtr editorHwnd = wordWindow.GetEditorHandle();
                // Position against the editor pane when GetEditorHandle returns one, otherwise
                // against the Word window itself.
                IntPtr positioningHwnd = editorHwnd != IntPtr.Zero ? editorHwnd : wordHwnd;

                // Row key is the root ancestor, so alerts placed over the editor pane and over the
                // frame of the same window share one row.
                int topLevelHwnd = ResolveTopLevelHandle(positioningHwnd);

                // Created at offset 0; its real offset is assigned by the restack triggered once
                // it is registered.
                Alert alert = Alert.ShowOnWord(positioningHwnd, message, kind, actionLabel ?? string.Empty, useLinkVisualStyle, 0);

                Action<Alert> onLayoutMetricsChanged = _ => MarkParentDirty(topLevelHwnd);
                // Declared as null first so the lambda can refer to itself and unsubscribe.
                EventHandler? onClosed = null;

                // On close: detach both handlers, drop the alert from the flat list and its row,
                // delete the row if it is now empty, then restack so the remaining alerts close
                // the gap.
                onClosed = (_, __) =>
                {
                    alert.LayoutMetricsChanged -= onLayoutMetricsChanged;
                    alert.Closed -= onClosed;

                    lock (_sync)
                    {
                        _alerts.Remove(alert);

                        if (_alertRowsByParent.TryGetValue(topLevelHwnd, out List<Alert> rowRemove))
                        {
                            rowRemove.Remove(alert);

                            if (rowRemove.Count == 0)
                            {
                                _alertRowsByParent.Remove(topLevelHwnd);
                            }
                        }
                    }

                    MarkParentDirty(topLevelHwnd);
                };

                alert.LayoutMetricsChanged += onLayoutMetricsChanged;
                alert.Closed += onClosed;

                if (actionCallback != null)
                {
                    alert.ActionRequested += actionCallback;
                }

                // Appended at the end of its row, so the newest alert gets the largest offset.
                lock (_sync)
                {
                    _alerts.Add(alert);

                    if (!_alertRowsByParent.TryGetValue(topLevelHwnd, out List<Alert> row))
                    {
                        row = new List<Alert>();
                        _alertRowsByParent[topLevelHwnd] = row;
                    }

                    row.Add(alert);
                }

                // Restacks the row so the new alert gets its position.
                MarkParentDirty(topLevelHwnd);
            }
            catch (Exception)
            {
                // アラートが出せなくても本文処理は止めない
            }
        }

        /// <summary>
        /// UseShellExecute hands the URL to the shell's default handler; the returned Process,
        /// possibly null, is disposed at once and any failure is ignored.
        /// </summary>
        private static void OpenUrlInBrowser(string url)
        {
            try
            {
                var psi = new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                };

                using (Process.Start(psi))
                {
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the parent to the dirty set; the first caller to find the flag clear becomes the
        /// runner and drains the set, while others just add and return. Example: thread A marks 5
        /// and starts restacking it; meanwhile B marks 7 and returns; A then restacks 7, finds the
        /// set empty, clears the flag and exits. The flag is cleared in the same lock that saw the
        /// set empty, so a mark arriving afterwards starts a new loop instead of being lost.
        /// </summary>
        private void MarkParentDirty(int parentHwnd)
        {
            bool shouldRun = false;

            lock (_sync)
            {
                _dirtyParents.Add(parentHwnd);

                if (!_restackRunning)
                {
                    _restackRunning = true;
                    shouldRun = true;
                }
            }

            if (!shouldRun)
            {
                return;
            }

            while (true)
            {
                int p = 0;
                bool has = false;

                lock (_sync)
                {
                    // Takes whichever element the set yields first; the order in which parents are
                    // restacked is not defined.
                    foreach (int x in _dirtyParents)
                    {
                        p = x;
                        has = true;
                        break;
                    }

                    if (has)
                    {
                        _dirtyParents.Remove(p);
                    }
                    else
                    {
                        _restackRunning = false;
                    }
                }

                if (!has)
                {
                    break;
                }

                // A failing restack is swallowed so the loop goes on and eventually clears the
                // flag.
                try
                {
                    RestackAlertsAfterChange(p);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Prunes null or hidden alerts from the flat list and this row, snapshots the row, then
        /// gives each alert the sum of the heights and gaps above it. Example: heights 40 and 60 at
        /// WordScale 1.5 give a gap of Round(12) = 12, so offsets 0 and 52; at WordScale 0.5 the
        /// gap Round(4) is raised to 8.
        /// </summary>
        private void RestackAlertsAfterChange(int parentHwnd)
        {
            List<Alert> snapshot;

            lock (_sync)
            {
                _alerts.RemoveAll(static c => c == null || !c.IsVisible);

                if (_alertRowsByParent.TryGetValue(parentHwnd, out List<Alert> row))
                {
                    row.RemoveAll(static c => c == null || !c.IsVisible);

                    if (row.Count == 0)
                    {
                        _alertRowsByParent.Remove(parentHwnd);

                        snapshot = new List<Alert>();
                    }
                    else
                    {
                        snapshot = new List<Alert>(row);
                    }
                }
                else
                {
                    snapshot = new List<Alert>();
                }
            }

            int accumulatedPx = 0;

            for (int i = 0; i < snapshot.Count; i++)
            {
                Alert alert = snapshot[i];

                alert.UpdateStackOffsetPx(accumulatedPx);

                int g = (int)Round(ALERT_SPACING_PX * alert.WordScale);

                if (g < ALERT_SPACING_PX)
                {
                    g = ALERT_SPACING_PX;
                }

                accumulatedPx += alert.StackHeight + g;
            }
        }

        /// <summary>
        /// 同一ドキュメントの縦積み行を束ねるための基準ハンドル（GetAncestor(GA_ROOT)。取得できない場合は渡されたハンドル）。
        /// </summary>
        private static int ResolveTopLevelHandle(IntPtr hwnd)
        {
            IntPtr parent = Win32.GetAncestor(hwnd, GA_ROOT);
            if (parent == IntPtr.Zero)
            {
                parent = hwnd;
            }

            // This int is the key used in the row dictionary and expected by OnWindowDestroyed.
            return parent.ToInt32();
        }

        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static IAlertService GetInstance()
        {
            // Fast path without the lock; the second check inside the lock ensures two first
            // callers still create only one instance.
            if (_instance != null)
            {
                return _instance;
            }

            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new AlertService();
                }

                return _instance;
            }
        }
    }
}

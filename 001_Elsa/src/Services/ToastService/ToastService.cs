/*
 * Shows toasts over a Word window, stacking each new one below all visible toasts in a single list
 * shared by all windows. The offset is computed once when a toast opens; toasts are not moved when
 * another closes, and a closed toast is only removed from the list. One shared instance is handed
 * out by GetInstance.
 */
using System;
using System.Collections.Generic;
using static System.Math;
using Elsa.Constants;
using Elsa.Forms.Toast;
using Microsoft.Office.Interop.Word;

namespace Elsa.Services.ToastService
{
    public class ToastService : IToastService
    {
        /// <summary>
        /// Minimum gap in pixels between toasts, scaled by WordScale but never below this value.
        /// </summary>
        private const int TOAST_VERTICAL_OFFSET_PX = 5;

        private readonly List<Toast> _toasts = new List<Toast>();

        private readonly object _lock = new object();

        private static readonly object _instanceLock = new object();

        private static IToastService? _instance;

        private ToastService()
        {
        }

        /// <inheritdoc />
        public void Show(Window window, string message, ToastKind kind)
        {
            // Ignores the bool result of TryShow.
            TryShow(new IntPtr(window.Hwnd), message, kind);
        }

        /// <inheritdoc />
        public bool TryShow(IntPtr hwnd, string message, ToastKind kind)
        {
            // Any failure, including in Toast.ShowOnWord, gives false instead of throwing.
            try
            {
                int stackOffsetPx;

                lock (_lock)
                {
                    _toasts.RemoveAll(static c => c == null || !c.IsVisible);

                    int accumulatedPadding = 0;

                    for (int i = 0; i < _toasts.Count; i++)
                    {
                        Toast t = _toasts[i];

                        // Example: two visible toasts of heights 30 and 50 at WordScale 1 give
                        // offset 30+5+50+5 = 90 for the new one.
                        int gap = (int)Round(TOAST_VERTICAL_OFFSET_PX * t.WordScale);

                        if (gap < TOAST_VERTICAL_OFFSET_PX)
                        {
                            gap = TOAST_VERTICAL_OFFSET_PX;
                        }

                        accumulatedPadding += t.StackHeight + gap;
                    }

                    stackOffsetPx = accumulatedPadding;
                }

                // Created outside the lock using the offset computed above.
                Toast toast = Toast.ShowOnWord(hwnd, message, kind, stackOffsetPx);

                toast.Closed += (_, __) =>
                {
                    lock (_lock)
                    {
                        _toasts.Remove(toast);
                    }
                };

                lock (_lock)
                {
                    _toasts.Add(toast);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static IToastService GetInstance()
        {
            // Double-checked creation, as in AlertService.GetInstance.
            if (_instance != null)
            {
                return _instance;
            }

            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new ToastService();
                }

                return _instance;
            }
        }
    }
}

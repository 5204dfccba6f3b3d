/*
 * Static in-process event that tells listeners which window's document had its comments change;
 * Notify raises it and keeps subscriber exceptions from the caller.
 */
using System;

namespace Elsa.Services.TeamComments
{
    /// <summary>
    /// 文書のコメントが更新されたことを本体内で知らせる通知チャネル。
    /// </summary>
    public static class TeamCommentChangeNotifier
    {
        /// <summary>引数はウィンドウの Win32 hwnd。</summary>
        public static event Action<int> Changed;

        /// <summary>
        /// 購読者が例外を出しても通知元へは伝えない。
        /// </summary>
        public static void Notify(int windowHwnd)
        {
            // The local copy stops a handler removed between the null check and the call from
            // causing a null reference.
            var handler = Changed;
            if (handler == null)
            {
                return;
            }
            try
            {
                handler(windowHwnd);
            }
            catch
            {
            }
        }
    }
}

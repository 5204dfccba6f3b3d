/*
 * Shows a toast of a given kind on a Word window, or by window handle through TryShow, which
 * returns a bool.
 */
using Elsa.Forms.Toast;
using System;
using R3;

namespace Elsa.Services.ToastService;

/// <summary>
/// ToastForm の API。
/// </summary>
public interface IToastService
{
    void Show(Microsoft.Office.Interop.Word.Window window, string message, ToastKind kind);
    bool TryShow(nint hwnd, string message, ToastKind kind);
}

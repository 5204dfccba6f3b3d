/*
 * Shows alerts on a Word window in three forms: a plain message, a message with a button tied to a
 * URL, or a message with a button that runs an async callback. Each form takes an AlertKind.
 * OnWindowDestroyed takes a parent window handle, and CloseAll acts on all alerts.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Office.Interop.Word;

using System.Diagnostics.CodeAnalysis;
using Elsa.ExternalCommand;
using Size = System.Drawing.Size;
using Elsa.Forms.Alert;

namespace Elsa.Services.AlertService;

public interface IAlertService
{
    void Show(Window window, string message, AlertKind kind = AlertKind.Default);
    void ShowWithLinkButton(Window window, string message, string buttonLabel, string url, AlertKind kind = AlertKind.Default);
    void ShowWithActionButton(Window window, string message, string buttonLabel, Func<System.Threading.Tasks.Task> callbackAsync, AlertKind kind = AlertKind.Default);
    void OnWindowDestroyed(int parentHwnd);
    void CloseAll();
}

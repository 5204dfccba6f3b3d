using System;
using System.IO;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.D1LawForm;
using Elsa.Forms.Messages;
using Elsa.Forms.PasswordListForm;
using Elsa.Lib;
using Elsa.Services.WebViewManager;
using Elsa.Tests.Panes;
using Xunit;

namespace Elsa.Tests.WebView;

using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// Panes opened through WebViewManagerService as the ribbon opens them, for a window of the Word
/// stand-in, with the task panes an add-in gets from the VSTO stand-in.
/// </summary>
[Collection("User data folders")]
public class WebViewManagerTests
{
    [Fact]
    public void RibbonPanes_OpenVisibleAndNavigated_ComeBackWhenOpenedAgain_AndCloseAllRemovesThem()
    {
        string path = Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(path, "Article 1\n");

        UiThread.Run(() =>
        {
            var document = new Word.Application().Documents.Open(path);
            var addIn = new WordAddIn();
            // The add-in has to be started before the manager is handed its CustomTaskPanes.
            addIn.Start(document.Application);
            try
            {
                var manager = new WebViewManagerService(addIn.CustomTaskPanes, new UserId.UserId("user"),
                    new FormSettings(), new ExceptionCatcher(), new MessageDispatcher(null, null));
                var window = document.ActiveWindow;

                manager.OpenD1LawTaskPane(window);
                manager.OpenPasswordListForm(window);

                // Panes are looked up by the window's handle, so each window has its own set.
                var d1Law = manager.GetTaskPane<D1LawTaskPane>(window.Hwnd)!;
                var passwords = manager.GetTaskPane<PasswordListTaskPane>(window.Hwnd)!;
                Assert.True(d1Law.FindForm()!.Visible);
                Assert.True(passwords.FindForm()!.Visible);
                UiThread.PumpUntil(() => PaneOverlay.PageOf(d1Law).Source == "https://app.local/d1law/index.html");
                // Only navigation away from about:blank is awaited here, not a particular page.
                UiThread.PumpUntil(() => PaneOverlay.PageOf(passwords).Source != "about:blank");

                // Hidden as the pane's close button hides it; the ribbon button shows the same pane again.
                d1Law.FindForm()!.Hide();
                manager.OpenD1LawTaskPane(window);
                // Opening a hidden pane again reuses the same instance instead of making a new
                // one.
                Assert.Same(d1Law, manager.GetTaskPane<D1LawTaskPane>(window.Hwnd));
                Assert.True(d1Law.FindForm()!.Visible);

                manager.CloseAllForms(null);
                // CloseAllForms disposes every pane, and they are no longer found for the window.
                Assert.True(d1Law.IsDisposed);
                Assert.True(passwords.IsDisposed);
                Assert.Null(manager.GetTaskPane<D1LawTaskPane>(window.Hwnd));
            }
            finally
            {
                // The add-in is stopped before the document closes, so its panes go away while
                // their window still exists.
                addIn.Stop();
                document.Close();
            }
        });
    }
}

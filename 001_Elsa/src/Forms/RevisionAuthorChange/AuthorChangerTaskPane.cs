/*
 * Hosts a RevisionAuthorChangeForm overlay for one Word document inside a task pane. The
 * constructor must store the document and the host window handle before it builds the overlay,
 * because building reads both. When the overlay is activated in the fixed pane, the window layer
 * coordinator is told about the top-level Word window.
 */
using Elsa.Forms.BaseTaskPane;
using Elsa.UserId;
using System;
using Elsa.Forms.BaseWebViewForm;
using Microsoft.Office.Interop.Word;
using Elsa.Lib;
using Elsa.Forms.Messages;
using Elsa.Windows;
using Elsa.Services.WindowLayer;

namespace Elsa.Forms.RevisionAuthorChange
{
    // Revision author name change TaskPane.
    public class AuthorChangerTaskPane : BaseTaskPane.BaseTaskPane
    {
        private readonly Document _word_document = null;

        public AuthorChangerTaskPane(UserId.UserId userId, Document document, ExceptionCatcher exceptionCatcher, IMessageDispatcher messageDispatcher, int hostWindowHwnd) : base(userId, exceptionCatcher, messageDispatcher)
        {
            // The overlay factory lambda reads this field when it runs, so it must be set before
            // InitializeTaskPaneComponent is called.
            _word_document = document;

            Name = "修订视图详情";

            // InitializeTaskPaneComponent passes HostWindowHandle to InitializeOverlay, so the
            // handle has to be set first.
            SetHostWindowHandle(hostWindowHwnd);
            InitializeTaskPaneComponent();
        }

        protected override void InitializeTaskPaneComponent()
        {
            InitializeOverlay(() => new RevisionAuthorChangeForm(_word_document, ExceptionCatcher), HostWindowHandle);
        }

        protected override void DisposeTaskPaneResources()
        {
            DisposeOverlayHost();
        }

        protected override void OnOverlayActivatedInFixedPane()
        {
            try
            {
                // Top-level Word window does not change after transform,
                // so it can be safely used for cross-scene zero-Owner composition.
                var hostHwnd = HostWindowHandle;
                var wordTopLevel = Win32.GetAncestor(hostHwnd, Win32.GA_ROOT);
                // If no root window is found, the host handle itself is passed on, so the
                // coordinator always receives a value.
                if (wordTopLevel == System.IntPtr.Zero) wordTopLevel = hostHwnd;
                WindowLayerCoordinator.NotifyTaskPaneOverlayChanged(wordTopLevel);
            }
            catch
            {
            }
        }
    }
}

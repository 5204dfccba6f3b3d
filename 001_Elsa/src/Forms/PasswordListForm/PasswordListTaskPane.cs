/*
 * Shows the saved-password list inside a task pane that is 620 wide and titled "Saved Passwords".
 * The constructor records the host window handle and then builds a WebView overlay from a factory
 * that creates a PasswordListForm over the shared password store and exception catcher. Disposing
 * the pane tears down that overlay host.
 */
using Elsa.Authentication.Storage;
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.UserId;
using Microsoft.Office.Core;

namespace Elsa.Forms.PasswordListForm
{
    /// <summary>
    /// Task pane hosting the saved password list
    /// </summary>
    public sealed class PasswordListTaskPane : BaseTaskPane.BaseTaskPane
    {
        private readonly DpapiPasswordStore _passwordStore;
        private readonly TaskPaneSettings _taskPaneSettings = new(width: 620);

        public PasswordListTaskPane(UserId.UserId userId, 
            DpapiPasswordStore passwordStore,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            int hostWindowHwnd)
            : base(userId, exceptionCatcher, messageDispatcher)
        {
            _passwordStore = passwordStore;

            Name = "Saved Passwords";

            // Set the host window handle from the document interface
            SetHostWindowHandle(hostWindowHwnd);

            // Must run after SetHostWindowHandle, because the overlay is attached to
            // HostWindowHandle and would otherwise get no handle.
            InitializeTaskPaneComponent();
        }

        public override TaskPaneSettings TaskPaneSettings => this._taskPaneSettings;

        protected override void InitializeTaskPaneComponent()
        {
            // Initialize the WebView overlay
            InitializeOverlay(() => new PasswordListForm(_passwordStore, ExceptionCatcher), HostWindowHandle);
        }

        protected override void DisposeTaskPaneResources()
        {
            DisposeOverlayHost();
        }
    }
}

using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Windows;
using Microsoft.Office.Core;
using System;
using System.Drawing;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Elsa.Forms.BaseTaskPane
{
    /// <summary>
    /// Base of the add-in's task panes: the user control Word shows in a custom task pane. Most panes
    /// do not host their web page inside the control but in an overlay, a borderless
    /// TaskPaneWebViewForm kept over the pane's area on screen (owned by the Word window, shown and
    /// hidden with the pane, moved and sized with it); see <see cref="InitializeOverlay"/>.
    /// </summary>
    public abstract class BaseTaskPane : UserControl
    {
        /// <summary>
        /// How often the overlay checks where the pane is while it is shown: Word moves the pane
        /// with its window without telling the control.
        /// </summary>
        private const int FollowIntervalMilliseconds = 100;

        private readonly TaskPaneSettings _defaultTaskPaneSettings = new();

        private Func<TaskPaneWebViewForm>? _overlayFactory;
        private TaskPaneWebViewForm? _overlayForm;
        private Timer? _followTimer;
        private Rectangle _lastOverlayBounds = Rectangle.Empty;
        private bool _overlayOwnerSet;
        private bool _disposed;

        protected BaseTaskPane(UserId.UserId userId, ExceptionCatcher exceptionCatcher, IMessageDispatcher messageDispatcher)
        {
            UserId = userId;
            ExceptionCatcher = exceptionCatcher;
            MessageDispatcher = messageDispatcher;
        }

        protected UserId.UserId UserId { get; }

        protected ExceptionCatcher ExceptionCatcher { get; }

        protected IMessageDispatcher MessageDispatcher { get; }

        /// <summary>
        /// Dock, size and visibility the custom task pane is created with; the defaults unless the
        /// pane overrides it.
        /// </summary>
        public virtual TaskPaneSettings TaskPaneSettings => _defaultTaskPaneSettings;

        /// <summary>
        /// The Word window the pane belongs to; zero until <see cref="SetHostWindowHandle"/>.
        /// </summary>
        protected IntPtr HostWindowHandle { get; private set; }

        /// <summary>
        /// Builds the pane's content. Called by the pane's constructor.
        /// </summary>
        protected abstract void InitializeTaskPaneComponent();

        /// <summary>
        /// Releases what <see cref="InitializeTaskPaneComponent"/> built. Called once, when the pane
        /// is disposed.
        /// </summary>
        protected abstract void DisposeTaskPaneResources();

        /// <summary>
        /// The overlay was activated while the pane is docked to the Word window. Nothing is done
        /// unless a pane overrides it.
        /// </summary>
        protected virtual void OnOverlayActivatedInFixedPane()
        {
        }

        protected void SetHostWindowHandle(int hostWindowHwnd)
        {
            HostWindowHandle = new IntPtr(hostWindowHwnd);
        }

        /// <summary>
        /// Creates the overlay form with <paramref name="createForm"/> and keeps it over the pane:
        /// hidden while the pane is, owned by the top-level window of
        /// <paramref name="hostWindowHandle"/>. A form the page closes is created again the next
        /// time the pane is shown.
        /// </summary>
        protected void InitializeOverlay(Func<TaskPaneWebViewForm> createForm, IntPtr hostWindowHandle)
        {
            _overlayFactory = createForm ?? throw new ArgumentNullException(nameof(createForm));
            HostWindowHandle = hostWindowHandle;
            CreateOverlayForm();

            _followTimer = new Timer { Interval = FollowIntervalMilliseconds };
            _followTimer.Tick += OnFollowTimerTick;
            VisibleChanged += OnPaneVisibleChanged;
            SizeChanged += OnPaneLayoutChanged;
            LocationChanged += OnPaneLayoutChanged;
            HandleCreated += OnPaneLayoutChanged;
        }

        /// <summary>
        /// Stops following the pane and closes the overlay form.
        /// </summary>
        protected void DisposeOverlayHost()
        {
            VisibleChanged -= OnPaneVisibleChanged;
            SizeChanged -= OnPaneLayoutChanged;
            LocationChanged -= OnPaneLayoutChanged;
            HandleCreated -= OnPaneLayoutChanged;

            if (_followTimer is not null)
            {
                _followTimer.Stop();
                _followTimer.Tick -= OnFollowTimerTick;
                _followTimer.Dispose();
                _followTimer = null;
            }

            var form = _overlayForm;
            _overlayForm = null;
            _overlayFactory = null;
            if (form is null)
            {
                return;
            }

            DetachOverlayForm(form);
            if (!form.IsDisposed)
            {
                form.Close();
                form.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                ExceptionCatcher.Run(nameof(DisposeTaskPaneResources), DisposeTaskPaneResources, false);
            }

            base.Dispose(disposing);
        }

        private void CreateOverlayForm()
        {
            var form = _overlayFactory!.Invoke();
            form.DpiChangedCallback = OnOverlayDpiChanged;
            form.Activated += OnOverlayActivated;
            form.FormClosed += OnOverlayClosed;
            _overlayForm = form;
            _overlayOwnerSet = false;
            _lastOverlayBounds = Rectangle.Empty;
        }

        private void DetachOverlayForm(TaskPaneWebViewForm form)
        {
            form.DpiChangedCallback = null;
            form.Activated -= OnOverlayActivated;
            form.FormClosed -= OnOverlayClosed;
        }

        private void OnOverlayClosed(object? sender, FormClosedEventArgs e)
        {
            if (sender is TaskPaneWebViewForm form)
            {
                DetachOverlayForm(form);
                if (ReferenceEquals(form, _overlayForm))
                {
                    _overlayForm = null;
                }
            }
        }

        private void OnPaneVisibleChanged(object? sender, EventArgs e)
        {
            if (Visible && (_overlayForm is null || _overlayForm.IsDisposed) && _overlayFactory is not null)
            {
                ExceptionCatcher.Run(nameof(CreateOverlayForm), CreateOverlayForm, false);
            }

            UpdateOverlayBounds();
        }

        private void OnPaneLayoutChanged(object? sender, EventArgs e) => UpdateOverlayBounds();

        /// <summary>
        /// The overlay moved to a monitor of another scale: its bounds are set again even when the
        /// pane's did not change.
        /// </summary>
        private void OnOverlayDpiChanged()
        {
            _lastOverlayBounds = Rectangle.Empty;
            UpdateOverlayBounds();
        }

        private void OnFollowTimerTick(object? sender, EventArgs e) => UpdateOverlayBounds();

        /// <summary>
        /// Puts the overlay over the pane's client area on screen, or hides it while the pane is
        /// hidden, has no size or has no window yet.
        /// </summary>
        private void UpdateOverlayBounds()
        {
            ExceptionCatcher.Run(nameof(UpdateOverlayBounds), () =>
            {
                var form = _overlayForm;
                if (form is null || form.IsDisposed)
                {
                    return;
                }

                if (!IsHandleCreated || !Visible || ClientSize.Width <= 0 || ClientSize.Height <= 0)
                {
                    _followTimer?.Stop();
                    _lastOverlayBounds = Rectangle.Empty;
                    form.UpdateBoundsFromPhysicalRect(Rectangle.Empty);
                    return;
                }

                _followTimer?.Start();
                var bounds = RectangleToScreen(ClientRectangle);
                if (bounds == _lastOverlayBounds && form.Visible)
                {
                    return;
                }

                var wasVisible = form.Visible;
                _lastOverlayBounds = bounds;
                SetOverlayOwner(form);
                form.UpdateBoundsFromPhysicalRect(bounds);
                form.EnsureAboveTaskPane(Handle);
                if (!wasVisible && TaskPaneSettings.DockPosition != MsoCTPDockPosition.msoCTPDockPositionFloating)
                {
                    OnOverlayActivatedInFixedPane();
                }
            }, false);
        }

        /// <summary>
        /// The overlay is owned by the Word window, so it stays above it and is minimized with it.
        /// </summary>
        private void SetOverlayOwner(TaskPaneWebViewForm form)
        {
            if (_overlayOwnerSet || HostWindowHandle == IntPtr.Zero)
            {
                return;
            }

            var owner = Win32.GetAncestor(HostWindowHandle, Win32.GA_ROOT);
            if (owner == IntPtr.Zero)
            {
                owner = HostWindowHandle;
            }

            Win32.SetWindowLong(form.Handle, Win32.GWLP_HWNDPARENT, owner.ToInt32());
            _overlayOwnerSet = true;
        }

        private void OnOverlayActivated(object? sender, EventArgs e)
        {
            if (TaskPaneSettings.DockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
            {
                return;
            }

            ExceptionCatcher.Run(nameof(OnOverlayActivatedInFixedPane), OnOverlayActivatedInFixedPane, false);
        }
    }
}

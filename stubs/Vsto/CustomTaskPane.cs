// Stands in for the VSTO runtime's Microsoft.Office.Tools.CustomTaskPane and CustomTaskPaneCollection: an
// add-in's task panes. A pane shows its user control in a WinForms window owned by the Word window it
// belongs to, docked beside it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    /// <summary>The add-in's task panes.</summary>
    public sealed class CustomTaskPaneCollection : IDisposable
    {
        private readonly Microsoft.Office.Interop.Word.Application _application;
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection(Microsoft.Office.Interop.Word.Application application)
        {
            _application = application;
        }

        /// <summary>A hidden pane showing <paramref name="control"/> in the active Word window.</summary>
        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, _application.ActiveWindow);

        /// <summary>A hidden pane showing <paramref name="control"/> in <paramref name="window"/> (a Word window).</summary>
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            var pane = new CustomTaskPane(control, title, window as Microsoft.Office.Interop.Word.Window);
            _panes.Add(pane);
            return pane;
        }

        /// <summary>Removes the pane and disposes it; false when it isn't one of these.</summary>
        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (!_panes.Remove(customTaskPane)) return false;
            customTaskPane.Dispose();
            return true;
        }

        public void Dispose()
        {
            foreach (var pane in _panes) pane.Dispose();
            _panes.Clear();
        }
    }

    /// <summary>One task pane.</summary>
    public sealed class CustomTaskPane : IDisposable
    {
        // Office's MsoCTPDockPosition and MsoCTPDockPositionRestrict values.
        private const int Left = 0, Top = 1, Right = 2, Bottom = 3;
        private const int RestrictNoChange = 1, RestrictNoHorizontal = 2, RestrictNoVertical = 3;

        private readonly Form _form;
        private readonly Microsoft.Office.Interop.Word.Window _window;
        private object _dockPosition = Right;
        private object _dockPositionRestrict = 0;
        private bool _disposed;

        internal CustomTaskPane(UserControl control, string title, Microsoft.Office.Interop.Word.Window window)
        {
            Control = control;
            Title = title;
            _window = window;
            _form = new Form
            {
                Text = title,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Width = 300,
                Height = 500
            };
            control.Dock = DockStyle.Fill;
            _form.Controls.Add(control);
            // Closing the pane's window hides the pane, as Office's close button does.
            _form.FormClosing += (_, e) =>
            {
                if (e.CloseReason != CloseReason.UserClosing || _disposed) return;
                e.Cancel = true;
                Visible = false;
            };
        }

        public UserControl Control { get; }

        public string Title { get; }

        /// <summary>The Word window the pane belongs to.</summary>
        public object Window => _window;

        public event EventHandler VisibleChanged;

        public bool Visible
        {
            get => _form.Visible;
            set
            {
                Alive();
                if (_form.Visible == value) return;
                if (value)
                {
                    var owner = OwnerForm();
                    if (owner != null) _form.Owner = owner;
                    Arrange();
                    _form.Show();
                }
                else
                {
                    _form.Hide();
                }
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Width
        {
            get => _form.Width;
            set
            {
                Alive();
                _form.Width = value;
                Arrange();
            }
        }

        public int Height
        {
            get => _form.Height;
            set
            {
                Alive();
                _form.Height = value;
                Arrange();
            }
        }

        /// <summary>Where the pane docks: an Office MsoCTPDockPosition (typed dynamic, as Elsa declares that enum itself).</summary>
        public dynamic DockPosition
        {
            get => _dockPosition;
            set
            {
                Alive();
                int position = Convert.ToInt32((object)value);
                int current = Convert.ToInt32(_dockPosition);
                int restrict = Convert.ToInt32(_dockPositionRestrict);
                bool refused = position != current &&
                    (restrict == RestrictNoChange
                     || (restrict == RestrictNoHorizontal && (position == Top || position == Bottom))
                     || (restrict == RestrictNoVertical && (position == Left || position == Right)));
                if (refused) throw new COMException("The task pane's dock position is restricted.", unchecked((int)0x80004005));
                _dockPosition = (object)value;
                Arrange();
            }
        }

        /// <summary>Which dock changes are refused: an Office MsoCTPDockPositionRestrict.</summary>
        public dynamic DockPositionRestrict
        {
            get => _dockPositionRestrict;
            set
            {
                Alive();
                _dockPositionRestrict = (object)value;
            }
        }

        private Form OwnerForm() =>
            _window == null ? null : System.Windows.Forms.Control.FromHandle(new IntPtr(_window.Hwnd)) as Form;

        /// <summary>Puts the pane's window beside its Word window, on the docked side (floating panes stay where they are).</summary>
        private void Arrange()
        {
            var owner = OwnerForm();
            if (owner == null) return;
            Rectangle o = owner.Bounds;
            switch (Convert.ToInt32(_dockPosition))
            {
                case Left:
                    _form.Bounds = new Rectangle(o.Left - _form.Width, o.Top, _form.Width, o.Height);
                    break;
                case Top:
                    _form.Bounds = new Rectangle(o.Left, o.Top - _form.Height, o.Width, _form.Height);
                    break;
                case Right:
                    _form.Bounds = new Rectangle(o.Right, o.Top, _form.Width, o.Height);
                    break;
                case Bottom:
                    _form.Bounds = new Rectangle(o.Left, o.Bottom, o.Width, _form.Height);
                    break;
            }
        }

        private void Alive()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(CustomTaskPane));
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _form.Dispose();
        }
    }
}

/*
 * Builds a Windows Forms window that can be shown and clicked without taking focus from the active
 * window, and that the user can drag by holding the left button anywhere on its client area. The
 * no-activate and tool-window extended styles, ShowWithoutActivation and the WM_MOUSEACTIVATE
 * reply work together to keep activation away.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Elsa.Forms.VerticalMenu;

public class NonActivatingForm : Form
{
    private const int WM_MOUSEACTIVATE = 0x0021;
    private const int MA_NOACTIVATE = 0x0003;

    private const int WS_EX_TOOLWINDOW = 0x80;
    private const int WS_EX_NOACTIVATE = 0x08000000;
    private Point _dragStartPoint;
    private bool _isDragging;

    public NonActivatingForm()
    {
        // Disable selection
        SetStyle(ControlStyles.Selectable, false);
        TabStop = false;

        AutoScaleMode = AutoScaleMode.Dpi;
        // Auto-scaling compares the current DPI against this 96 DPI design baseline.
        AutoScaleDimensions = new SizeF(96, 96);
    }

    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;

            cp.ExStyle |= WS_EX_NOACTIVATE;
            cp.ExStyle |= WS_EX_TOOLWINDOW;
            return cp;
        }
    }

    protected override bool ShowWithoutActivation => true;

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            _isDragging = true;
            _dragStartPoint = e.Location;
            // Capturing the mouse keeps move and up events arriving when the pointer outruns the
            // form.
            Capture = true;
        }

        base.OnMouseDown(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (_isDragging && e.Button == MouseButtons.Left)
        {
            // Mouse coordinates are client-relative and the form moves with the pointer, so the
            // grab point stays the reference. Pressing at (10,10) and moving to (15,12) shifts the
            // form by (5,2).
            var diffX = e.X - _dragStartPoint.X;
            var diffY = e.Y - _dragStartPoint.Y;
            Location = new Point(Location.X + diffX, Location.Y + diffY);
        }

        base.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left && _isDragging)
        {
            _isDragging = false;
            Capture = false;
        }

        base.OnMouseUp(e);
    }

    protected override void WndProc(ref Message m)
    {
        switch (m.Msg)
        {
            case WM_MOUSEACTIVATE:
                // Answering MA_NOACTIVATE tells Windows not to activate the window on a click,
                // while the click itself is still delivered.
                m.Result = (nint)MA_NOACTIVATE;
                break;
            default:
                base.WndProc(ref m);
                break;
        }
    }
}

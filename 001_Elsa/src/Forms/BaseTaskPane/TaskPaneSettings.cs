using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using System;

namespace Elsa.Forms.BaseTaskPane
{
    /// <summary>
    /// Holds pane options and applies them to a CustomTaskPane. Defaults are right dock, 480x560 at
    /// 96 DPI, no horizontal docking, visible.
    /// </summary>
    public class TaskPaneSettings
    {
        private MsoCTPDockPosition dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
        private int width = 480;
        private int height = 560;
        private MsoCTPDockPositionRestrict dockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
        private bool visible = true;

        /// <summary>
        /// Initializes task pane settings with default values.
        /// </summary>
        public TaskPaneSettings() { }

        /// <summary>
        /// Initializes task pane settings with optional overrides.
        /// Any parameter left as null will retain its default value.
        /// </summary>
        /// <param name="dockPosition">Where the pane should dock.</param>
        /// <param name="width">Default pane width in pixels (used for vertical docking).</param>
        /// <param name="height">Default pane height in pixels (used for horizontal docking).</param>
        /// <param name="dockPositionRestrict">Restrict resizing based on dock position.</param>
        /// <param name="visible">Begin visible (true) or hidden (false).</param>
        public TaskPaneSettings(
            MsoCTPDockPosition? dockPosition = null,
            int? width = null,
            int? height = null,
            MsoCTPDockPositionRestrict? dockPositionRestrict = null,
            bool? visible = null)
        {
            if (dockPosition.HasValue) this.dockPosition = dockPosition.Value;
            if (width.HasValue) this.width = width.Value;
            if (height.HasValue) this.height = height.Value;
            if (dockPositionRestrict.HasValue) this.dockPositionRestrict = dockPositionRestrict.Value;
            if (visible.HasValue) this.visible = visible.Value;
        }

        public MsoCTPDockPosition DockPosition
        {
            get { return dockPosition; }
            set { dockPosition = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public MsoCTPDockPositionRestrict DockPositionRestrict
        {
            get { return dockPositionRestrict; }
            set { dockPositionRestrict = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>
        /// Convert DPI to a scale factor (96 DPI == 100%).
        /// </summary>
        private static double ScaleFromDpi(int dpi)
        {
            // A zero or negative DPI is treated as 96, so the scale falls back to 1.0 rather than
            // zero or negative.
            if (dpi <= 0) dpi = 96;
            return (double)dpi / 96.0;
        }

        /// <summary>
        /// Apply settings to the CustomTaskPane with DPI awareness.
        /// initialDpi should be the DPI for the monitor where the pane should open.
        /// </summary>
        public void ApplyToTaskPane(CustomTaskPane taskPane, int initialDpi)
        {
            // The dock is set before sizing so the size is applied to the pane in its final dock
            // mode.
            taskPane.DockPosition = dockPosition;
            double scale = ScaleFromDpi(initialDpi);

            // Sizes are in 96-DPI units. At 144 DPI the scale is 1.5, so 480 becomes 720 and 560
            // becomes 840. Rounding keeps 120 DPI exact: 480 becomes 600.
            int scaledWidth = (int)System.Math.Round(width * scale);
            int scaledHeight = (int)System.Math.Round(height * scale);

            // Any exception here is swallowed, and the pane keeps whatever size it already had.
            try
            {
                // For vertical docking (Left/Right) use Width; for horizontal docking (Top/Bottom) use Height.
                if (dockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft ||
                    dockPosition == MsoCTPDockPosition.msoCTPDockPositionRight)
                {
                    taskPane.Width = scaledWidth;
                }
                else if (dockPosition == MsoCTPDockPosition.msoCTPDockPositionTop ||
                         dockPosition == MsoCTPDockPosition.msoCTPDockPositionBottom)
                {
                    taskPane.Height = scaledHeight;
                }
                else
                {
                    // Floating or unknown: set both where possible
                    taskPane.Width = scaledWidth;
                    taskPane.Height = scaledHeight;
                }
            }
            catch
            {
                // Setting sizes in some dock modes may throw; sizing is best-effort.
            }

            // These run after and outside the try, so they still apply when sizing fails. Their
            // own exceptions propagate.
            taskPane.DockPositionRestrict = dockPositionRestrict;
            taskPane.Visible = visible;
        }
    }
}

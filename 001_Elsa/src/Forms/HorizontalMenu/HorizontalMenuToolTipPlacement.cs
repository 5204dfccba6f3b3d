using System.Windows;
using System.Windows.Controls.Primitives;

namespace Elsa.Forms.HorizontalMenu
{
    public static class HorizontalMenuToolTipPlacement
    {
        private const double PaddingPx = 6.0; // distance between sub-menu and tooltip

        /// <summary>
        /// WPF tries the placements in array order, so the tooltip sits above the anchor and falls
        /// back to below when above does not fit on screen.
        /// </summary>
        private static CustomPopupPlacement[] PlaceCenterAboveOrBelow(Size popupSize, Size targetSize, Point offset)
        {
            // horizontally center the tooltip relative to the anchor
            double x = System.Math.Round((targetSize.Width - popupSize.Width) / 2.0);

            // Place ABOVE the anchor
            var above = new CustomPopupPlacement(new Point(x, -popupSize.Height - PaddingPx), PopupPrimaryAxis.Horizontal);

            // Place BELOW the anchor
            var below = new CustomPopupPlacement(new Point(x, targetSize.Height + PaddingPx), PopupPrimaryAxis.Horizontal);

            return new[] { above, below };
        }

        public static readonly CustomPopupPlacementCallback CenterAboveOrBelow = new CustomPopupPlacementCallback(PlaceCenterAboveOrBelow);
    }
}

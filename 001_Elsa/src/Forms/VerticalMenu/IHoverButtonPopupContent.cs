/*
 * Popup content that exposes its hover state as a boolean BehaviorSubject.
 */
using System.Windows;
using System.Windows.Controls;
using R3;
using Size = System.Windows.Size;

namespace Elsa.Forms.VerticalMenu;
internal interface IHoverButtonPopupContent
{
    BehaviorSubject<bool> HoverSubject { get; }
}

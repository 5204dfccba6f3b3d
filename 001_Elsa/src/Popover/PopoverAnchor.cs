/*
 * Computes an anchor point from a Word window, a DPI factor and the system DPI; the result may be
 * null.
 */
using Elsa.Services;
using Microsoft.Office.Interop.Word;

namespace Elsa.Popover;

/// <summary>
/// 起動元を指すアンカー。起動元に応じて座標を計算する。
/// </summary>
public interface PopoverAnchor
{
    PopoverAnchorPoint? getPoint(Window window, double dpiFactor, int systemDpi);
}

/*
 * Card-body contract: raises the primary action and reports its reference-DPI height.
 */
using System;

namespace Elsa.Forms.Guide;

public interface IGuideContent
{
    event EventHandler? PrimaryActionRequested;

    double BaseHeightPx { get; }
}

namespace Elsa.Popover;

/// <summary>
/// Where a popover opens, in WPF units (device-independent pixels) on the screen, and on which
/// side of that point.
/// </summary>
public readonly record struct PopoverAnchorPoint(double X, double Y, PopoverPlacement Placement);

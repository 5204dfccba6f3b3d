/*
 * Overlay render states: Normal, Selecting and Active.
 */
namespace Elsa.Overlay;

public enum RenderState
{
    Normal,
    Selecting,
    Active
}

/*
 * Implemented by things that can be asked to render again.
 */
namespace Elsa.Overlay;

public interface IReRenderable
{
    void ReRender();
}

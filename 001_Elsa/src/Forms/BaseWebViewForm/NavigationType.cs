/*
 * Kinds of navigation target: HTML, a path, or a URL.
 */
namespace Elsa.Forms.BaseWebViewForm;

public enum NavigationType
{
    Html,
    Path,
    URL
}

/*
 * Toast kinds: success or error.
 */
namespace Elsa.Forms.Toast;

public enum ToastKind
{
    Success,
    Error
}

/*
 * Alert kinds; the IAlertService methods use Default unless told otherwise.
 */
namespace Elsa.Forms.Alert;

public enum AlertKind
{
    Default,
    Warning
}

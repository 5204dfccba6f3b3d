/*
 * Three numbering levels, in order Jou, Kou, Gou.
 */
namespace Elsa.Models;

public enum NumberingLevel
{
    Jou,
    Kou,
    Gou,
}

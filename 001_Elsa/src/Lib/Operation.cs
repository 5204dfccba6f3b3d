/*
 * Edit operation kinds: DELETE, INSERT and EQUAL.
 */
namespace Elsa.Lib;

public enum Operation
{
    DELETE,
    INSERT,
    EQUAL
}

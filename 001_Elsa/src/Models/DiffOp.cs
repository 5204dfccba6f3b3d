/*
 * Two diff operation kinds: Insert and Remove.
 */
namespace Elsa.Models;

public enum DiffOp
{
    Insert,
    Remove,
}

/*
 * Factory that returns a new Ulid on each call.
 */
namespace Elsa.Lib;

public interface IUlidFactory
{
    Ulid NewUlid();
}

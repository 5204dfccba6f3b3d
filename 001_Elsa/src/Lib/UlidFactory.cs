/*
 * Produces a fresh Ulid on each call through the IUlidFactory interface.
 */
namespace Elsa.Lib;

public sealed class UlidFactory : IUlidFactory
{
    public Ulid NewUlid() => Ulid.NewUlid();
}

/*
 * Declares the async stream abstractions for moving typed objects. A deserializer reads one T from
 * a readable stream and may yield null. A serializer writes one T to a writable stream. Both work
 * through byte-buffer read and write calls and take optional cancellation tokens.
 */
using System.Threading.Tasks;
using System.Threading;

namespace Elsa.ExternalCommand;

public interface IDeserializer<T> where T : class
{
    Task<T?> ReadFromStreamAsync(IReadableStream stream, CancellationToken cancellationToken = default);
}

public interface IReadableStream
{
    Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default);
}

public interface ISerializer<T> where T : class
{
    Task WriteToStreamAsync(T input, IWritableStream stream, CancellationToken cancellationToken = default);
}

public interface IWritableStream
{
    Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default);
}

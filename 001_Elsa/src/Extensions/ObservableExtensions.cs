using System;
using System.Threading;
using System.Threading.Tasks;
using R3;

namespace Elsa.Extensions;

/// <summary>
/// Subscription helpers over R3 observables.
/// </summary>
public static class ObservableExtensions
{
    /// <summary>
    /// Runs onNextAsync for each value. When a new value arrives while the previous handler is
    /// still running, the previous handler's token is cancelled and the new one starts, so only
    /// the latest value is carried through.
    /// </summary>
    public static IDisposable SubscribeAwaitWithSwitch<T>(
        this Observable<T> source, Func<T, CancellationToken, Task> onNextAsync)
    {
        return source.SubscribeAwait(
            async (value, cancellationToken) => await onNextAsync(value, cancellationToken),
            AwaitOperation.Switch);
    }
}

using System;
using System.Threading.Tasks;
using Elsa.Extensions;
using R3;
using Xunit;

namespace Elsa.Tests.Reactive;

/// <summary>
/// The switch subscription the settings writer, the plugin updates and the hover menu rest on: a
/// newer value cancels the handler still running for an older one.
/// </summary>
public class SwitchSubscriptionTests
{
    [Fact]
    public async Task LatestWins_NewValueCancelsTheRunningHandler()
    {
        using var subject = new Subject<int>();
        var cancelled = new TaskCompletionSource<int>();
        var completed = new TaskCompletionSource<int>();

        using var subscription = subject.SubscribeAwaitWithSwitch(async (value, token) =>
        {
            try
            {
                await Task.Delay(value == 1 ? 10000 : 10, token);
                completed.TrySetResult(value);
            }
            catch (OperationCanceledException)
            {
                cancelled.TrySetResult(value);
            }
        });

        subject.OnNext(1);
        subject.OnNext(2);

        var both = Task.WhenAll(cancelled.Task, completed.Task);
        Assert.Same(both, await Task.WhenAny(both, Task.Delay(5000)));
        Assert.Equal(1, await cancelled.Task);
        Assert.Equal(2, await completed.Task);
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Extensions;

/// <summary>
/// Task.WaitAsync(CancellationToken) as newer .NET has it, for .NET Framework 4.8.
/// </summary>
public static class TaskExtensions
{
    /// <summary>
    /// Completes with the task, or throws OperationCanceledException when the token is cancelled
    /// first. The task itself runs on.
    /// </summary>
    public static async Task WaitAsync(this Task task, CancellationToken cancellationToken)
    {
        if (!task.IsCompleted && cancellationToken.CanBeCanceled)
        {
            var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
            {
                await Task.WhenAny(task, cancelled.Task).ConfigureAwait(false);
            }

            if (!task.IsCompleted)
            {
                throw new OperationCanceledException(cancellationToken);
            }
        }

        await task.ConfigureAwait(false);
    }

    /// <summary>
    /// The same wait for a task with a result.
    /// </summary>
    public static async Task<T> WaitAsync<T>(this Task<T> task, CancellationToken cancellationToken)
    {
        await ((Task)task).WaitAsync(cancellationToken).ConfigureAwait(false);
        return await task.ConfigureAwait(false);
    }
}

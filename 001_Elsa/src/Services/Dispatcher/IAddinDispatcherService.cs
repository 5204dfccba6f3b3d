/*
 * Declares a service that exposes one IInvokable, which runs synchronous or asynchronous delegates
 * and returns tasks, or posts actions as a task without a result value.
 */
using System;
using System.Threading.Tasks;

namespace Elsa.Services.Dispatcher
{
    public interface IAddinDispatcherService
    {
        IInvokable Dispatcher { get; }
    }

    public interface IInvokable
    {
        Task<T> InvokeAsync<T>(Func<Task<T>> func);
        Task InvokeAsync(Func<Task> func);
        Task<T> InvokeBlocked<T>(Func<T> func);
        Task InvokeBlocked(Action func);
        Task PostAsync(Action func);
    }
}

using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Extensions;
using R3;

namespace Elsa.OpenTelemetry;

/// <summary>
/// Generic wrapper that encapsulates reactive stream value and current activity.
/// Enables context propagation across reactive streams.
/// </summary>
/// <typeparam name="T">Type of wrapped value</typeparam>
/// <param name="value">Wrapped value.</param>
/// <param name="parentActivity">The parent activity.</param>
public readonly struct WithActivityValue<T>(T value, Activity? parentActivity = null)
{
    /// <summary>
    /// Gets the wrapped value.
    /// </summary>
    public T Value { get; } = value;

    /// <summary>
    /// Gets the parent activity.
    /// </summary>
    public Activity? ParentActivity { get; } = parentActivity;
}

/// <summary>
/// Extension factory that creates and subscribes instrumented reactive streams. Supports Subject and BehaviorSubject.
/// </summary>
public static class WithActivityValueExtensions
{
    #region Subject<WithActivityValue<T>> Members

    /// <summary>
    /// Pushes a new value to the stream, captures current activity.
    /// Must be called within an active span scope.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="subject">The subject.</param>
    /// <param name="value">The value.</param>
    public static void OnNext<T>(this Subject<WithActivityValue<T>> subject, T value)
    {
        // Captured at push time because a subscriber can run later or on another thread, where
        // Activity.Current differs. When no span is active this is null. The subscriber's activity
        // then takes whatever is current where the handler runs.
        var withActivityValue = new WithActivityValue<T>(value, Activity.Current);
        subject.OnNext(withActivityValue);
    }

    /// <summary>
    /// Subscribes to the stream with instrumentation and context propagation.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="subject">The subject.</param>
    /// <param name="onNext">Subscribing code.</param>
    /// <param name="instrumentation">Instance of global OTEL instrumentation.</param>
    /// <param name="activityName">Name of the instrumented activity.</param>
    /// <returns>Subscription that should be disposed upon unsubscribing from the subject.</returns>
    public static IDisposable Subscribe<T>(
        this Subject<WithActivityValue<T>> subject, Action<T> onNext, IInstrumentation instrumentation,
        string activityName = "Subject.Subscribe")
    {
        // One activity per value. The using ends it when onNext returns or throws.
        return subject.Subscribe(withActivityValue =>
        {
            using Activity? _ = instrumentation.StartActivity(activityName, withActivityValue.ParentActivity);

            onNext(withActivityValue.Value);
        });
    }

    /// <summary>
    /// Subscribes to the stream with asynchronous instrumented code allowing awaiting operations.
    /// Allows waiting for previous value to finish processing.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="subject">The subject.</param>
    /// <param name="onNextAsync">Asynchronous subscription code.</param>
    /// <param name="instrumentation">Instance of global OTEL instrumentation.</param>
    /// <param name="activityName">Name of the instrumented activity.</param>
    /// <returns>Subscription that should be disposed upon unsubscribing from the subject.</returns>
    public static IDisposable SubscribeAwait<T>(
        this Subject<WithActivityValue<T>> subject,
        Func<T, CancellationToken, ValueTask> onNextAsync, IInstrumentation instrumentation,
        string activityName = "Subject.SubscribeAwait")
    {
        // The activity stays current across the await and ends when the handler's task completes,
        // not when the first await yields.
        return subject.SubscribeAwait(async (withActivityValue, cancellationToken) =>
        {
            using Activity? _ = instrumentation.StartActivity(activityName, withActivityValue.ParentActivity);

            await onNextAsync(withActivityValue.Value, cancellationToken);
        });
    }

    /// <summary>
    /// Subscribes to the stream with asynchronous instrumented code put onto the switchable queue.
    /// Allows cancelling previous asynchronous code in favor of the last queued code.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="subject">The subject.</param>
    /// <param name="onNextAsync">Asynchronous subscription code.</param>
    /// <param name="instrumentation">Instance of global OTEL instrumentation.</param>
    /// <param name="activityName">Name of the instrumented activity.</param>
    /// <returns>Subscription that should be disposed upon unsubscribing from the subject.</returns>
    public static IDisposable SubscribeAwaitWithSwitch<T>(
        this Subject<WithActivityValue<T>> subject,
        Func<T, CancellationToken, ValueTask> onNextAsync, IInstrumentation instrumentation,
        string activityName = "Subject.SubscribeAwaitWithSwitch")
    {
        // When a newer value arrives, the token of the running handler is cancelled. Its activity
        // still ends when that handler unwinds, so cancelled work also leaves a finished span. A
        // handler that ignores the token runs to completion.
        return subject.SubscribeAwaitWithSwitch(async (withActivityValue, cancellationToken) =>
        {
            using Activity? _ = instrumentation.StartActivity(activityName, withActivityValue.ParentActivity);

            await onNextAsync(withActivityValue.Value, cancellationToken);
        });
    }

    #endregion

    #region BehaviorSubject<WithActivityValue<T>>

    /// <summary>
    /// Pushes a new value to the stream, captures current activity.
    /// Must be called within an active span scope.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="subject">The subject.</param>
    /// <param name="value">The value.</param>
    public static void OnNext<T>(this BehaviorSubject<WithActivityValue<T>> subject, T value)
    {
        // A BehaviorSubject replays its current value to each new subscriber. That first call is
        // parented to the activity captured when the value was pushed, which may already have
        // ended. Only its Context is used, and it stays readable after the activity stops.
        var withActivityValue = new WithActivityValue<T>(value, Activity.Current);
        subject.OnNext(withActivityValue);
    }

    /// <summary>
    /// Subscribes to the stream with instrumentation and context propagation.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="subject">The subject.</param>
    /// <param name="onNext">Subscribing code.</param>
    /// <param name="instrumentation">Instance of global OTEL instrumentation.</param>
    /// <param name="activityName">Name of the instrumented activity.</param>
    /// <returns>Subscription that should be disposed upon unsubscribing from the subject.</returns>
    public static IDisposable Subscribe<T>(
        this BehaviorSubject<WithActivityValue<T>> subject, Action<T> onNext, IInstrumentation instrumentation,
        string activityName)
    {
        // Unlike the Subject overloads, these have no default activity name, so callers must pass
        // one.
        return subject.Subscribe(withActivityValue =>
        {
            using Activity? _ = instrumentation.StartActivity(activityName, withActivityValue.ParentActivity);
            onNext(withActivityValue.Value);
        });
    }

    /// <summary>
    /// Subscribes to the stream with asynchronous instrumented code allowing awaiting operations.
    /// Allows waiting for previous value to finish processing.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="subject">The subject.</param>
    /// <param name="onNextAsync">Asynchronous subscription code.</param>
    /// <param name="instrumentation">Instance of global OTEL instrumentation.</param>
    /// <param name="activityName">Name of the instrumented activity.</param>
    /// <returns>Subscription that should be disposed upon unsubscribing from the subject.</returns>
    public static IDisposable SubscribeAwait<T>(
        this BehaviorSubject<WithActivityValue<T>> subject,
        Func<T, CancellationToken, ValueTask> onNextAsync, IInstrumentation instrumentation,
        string activityName)
    {
        return subject.SubscribeAwait(async (withActivityValue, cancellationToken) =>
        {
            using Activity? _ = instrumentation.StartActivity(activityName, withActivityValue.ParentActivity);
            await onNextAsync(withActivityValue.Value, cancellationToken);
        });
    }

    /// <summary>
    /// Subscribes to the stream with asynchronous instrumented code put onto the switchable queue.
    /// Allows cancelling previous asynchronous code in favor of the last queued code.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="subject">The subject.</param>
    /// <param name="onNextAsync">Asynchronous subscription code.</param>
    /// <param name="instrumentation">Instance of global OTEL instrumentation.</param>
    /// <param name="activityName">Name of the instrumented activity.</param>
    /// <returns>Subscription that should be disposed upon unsubscribing from the subject.</returns>
    public static IDisposable SubscribeAwaitWithSwitch<T>(
        this BehaviorSubject<WithActivityValue<T>> subject,
        Func<T, CancellationToken, ValueTask> onNextAsync, IInstrumentation instrumentation,
        string activityName)
    {
        return subject.SubscribeAwaitWithSwitch(async (withActivityValue, cancellationToken) =>
        {
            using Activity? _ = instrumentation.StartActivity(activityName, withActivityValue.ParentActivity);
            await onNextAsync(withActivityValue.Value, cancellationToken);
        });
    }

    #endregion

    #region Observable<WithActivityValue<T>>

    /// <summary>
    /// Subscribes to the stream with instrumentation and context propagation.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="observable">The observable.</param>
    /// <param name="onNext">Subscribing code.</param>
    /// <param name="instrumentation">Instance of global OTEL instrumentation.</param>
    /// <param name="activityName">Name of the instrumented activity.</param>
    /// <returns>Subscription that should be disposed upon unsubscribing from the observable.</returns>
    public static IDisposable Subscribe<T>(
        this Observable<WithActivityValue<T>> observable, Action<T> onNext, IInstrumentation instrumentation,
        string activityName)
    {
        // Accepts any chain that still emits the wrapper. Operators that build a new
        // WithActivityValue must copy ParentActivity across, or the link to the pushing span is
        // lost.
        return observable.Subscribe(withActivityValue =>
        {
            using Activity? _ = instrumentation.StartActivity(activityName, withActivityValue.ParentActivity);
            onNext(withActivityValue.Value);
        });
    }

    /// <summary>
    /// Subscribes to the stream with asynchronous instrumented code allowing awaiting operations.
    /// Allows waiting for previous value to finish processing.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="observable">The observable.</param>
    /// <param name="onNextAsync">Asynchronous subscription code.</param>
    /// <param name="instrumentation">Instance of global OTEL instrumentation.</param>
    /// <param name="activityName">Name of the instrumented activity.</param>
    /// <returns>Subscription that should be disposed upon unsubscribing from the observable.</returns>
    public static IDisposable SubscribeAwait<T>(
        this Observable<WithActivityValue<T>> observable,
        Func<T, CancellationToken, ValueTask> onNextAsync, IInstrumentation instrumentation,
        string activityName)
    {
        // Same rules as the Subject version: the activity is current during the await and ends
        // when the handler's task completes.
        return observable.SubscribeAwait(async (withActivityValue, cancellationToken) =>
        {
            using Activity? _ = instrumentation.StartActivity(activityName, withActivityValue.ParentActivity);
            await onNextAsync(withActivityValue.Value, cancellationToken);
        });
    }

    /// <summary>
    /// Subscribes to the stream with asynchronous instrumented code put onto the switchable queue.
    /// Allows cancelling previous asynchronous code in favor of the last queued code.
    /// </summary>
    /// <typeparam name="T">Type of wrapped value.</typeparam>
    /// <param name="observable">The observable.</param>
    /// <param name="onNextAsync">Asynchronous subscription code.</param>
    /// <param name="instrumentation">Instance of global OTEL instrumentation.</param>
    /// <param name="activityName">Name of the instrumented activity.</param>
    /// <returns>Subscription that should be disposed upon unsubscribing from the observable.</returns>
    public static IDisposable SubscribeAwaitWithSwitch<T>(
        this Observable<WithActivityValue<T>> observable,
        Func<T, CancellationToken, ValueTask> onNextAsync, IInstrumentation instrumentation,
        string activityName)
    {
        // The cancelled handler's activity still ends when it unwinds, as in the Subject version.
        return observable.SubscribeAwaitWithSwitch(async (withActivityValue, cancellationToken) =>
        {
            using Activity? _ = instrumentation.StartActivity(activityName, withActivityValue.ParentActivity);
            await onNextAsync(withActivityValue.Value, cancellationToken);
        });
    }

    #endregion
}

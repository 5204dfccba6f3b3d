#nullable enable

using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Elsa.Logging;
using Elsa.OpenTelemetry;

namespace Elsa.Lib;

public class ExceptionCatcher
{
    private static ILogger Log()
    {
        return ElsaLogger.Instance.CreateLogger<ExceptionCatcher>();
    }

    /** <summary>
     * Creates a message from the exception.
     * </summary>
     * <param name="ex">The exception to create the message from.</param>
     * <returns>The created message.</returns>
     */
    private string MessageFromException(Exception ex)
    {
        return ex.Message + "\n" + ex.StackTrace;
    }
    /** <summary>
     * Runs the specified action and catches any exceptions that occur during its execution. A
     * name is required for tracing.
     * </summary>
     * <param name="name">The name of the action.</param>
     * <param name="action">The action to run.</param>
     */
    public void Run(string name, Action action, bool trace = true, bool root = false)
    {
        // The outer try keeps failures in the error handling itself from escaping; those are only
        // captured, not logged. Cancellation is swallowed silently at both levels.
        try
        {
            Activity? activity = null;
            // Suppression applies only for root and disposal happens only when tracing; both end
            // in the finally block, the activity first, so a failure is recorded on it before it
            // stops and the suppressed activity is current again afterwards.
            var suppression = root ? Instrumentation.Instance.SuppressCurrentActivity() : null;
            try
            {
                // Without tracing, a failure is recorded on the ambient activity, which is
                // left undisposed.
                activity = trace ? Instrumentation.Instance.StartActivity(name) : Activity.Current;
                action();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                activity?.AddException(ex);
                Log()?.LogError(MessageFromException(ex));
                Instrumentation.Instance.CaptureException(ex);
            }
            finally { if (trace) activity?.Dispose(); suppression?.Dispose(); }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Instrumentation.Instance.CaptureException(ex);
            return;
        }
    }
    /** <summary>
     * Asynchronously runs the specified action and catches any exceptions that occur during its
     * execution. A name is required for tracing.
     * </summary>
     * <param name="name">The name of the action.</param>
     * <param name="action">The action to run asynchronously.</param>
     */
    public async Task RunAsync(string name, Func<Task> action, bool trace = true, bool root = false)
    {
        try
        {
            Activity? activity = null;
            var suppression = root ? Instrumentation.Instance.SuppressCurrentActivity() : null;
            try
            {
                // Unlike Run, no ambient activity is used when trace is false, so a failure is
                // only logged and captured.
                activity = trace ? Instrumentation.Instance.StartActivity(name) : null;
                await action();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                MessageFromException(ex);
                activity?.AddException(ex);
                Log()?.LogError(MessageFromException(ex));
                activity?.SetStatus(ActivityStatusCode.Error, "Content inaccessible or invalid!");
                Instrumentation.Instance.CaptureException(ex);
            }
            finally { if (trace) activity?.Dispose(); suppression?.Dispose(); }
            activity = null;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Instrumentation.Instance.CaptureException(ex);
            return;
        }
    }

    public void RunInBackground(string name, Action action, bool trace = false)
    {
        // Fire-and-forget: the task is dropped, and Run already handles every exception. Tracing
        // is off by default here.
        Task.Run(() => Run(name, action, trace));
    }

    public void RunAsyncInBackground(string name, Func<Task> action, bool trace = false)
    {
        // Task.Run keeps the action's synchronous part off the caller's thread. RunAsync still
        // starts its activity on the caller's thread.
        _ = RunAsync(name, async () => await Task.Run(async () => await action()), trace);
    }
}

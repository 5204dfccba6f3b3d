using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Elsa.Tests.WebView;

/// <summary>
/// Runs a test on its own STA thread with a context posting to it, as the add-in's forms run on
/// Word's UI thread, and pumps that thread's messages while waiting.
/// </summary>
internal static class UiThread
{
    public static void Run(Action body)
    {
        Exception? failure = null;
        var thread = new Thread(() =>
        {
            var autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
            WindowsFormsSynchronizationContext.AutoInstall = false;
            try
            {
                using var control = new Control();
                control.CreateControl();
                SynchronizationContext.SetSynchronizationContext(new ControlSynchronizationContext(control));
                body();
            }
            catch (Exception e)
            {
                failure = e;
            }
            finally
            {
                WindowsFormsSynchronizationContext.AutoInstall = autoInstall;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (failure != null)
        {
            ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }

    /// <summary>Pumps messages until <paramref name="condition"/> holds, for at most five seconds or as many as given.</summary>
    public static void PumpUntil(Func<bool> condition, int seconds = 5)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < deadline)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }

        Assert.True(condition());
    }
}

/// <summary>
/// Posts through a control of the thread that made it: Mono's WindowsFormsSynchronizationContext
/// posts through the first thread that used it, which a later test's thread outlives.
/// </summary>
internal sealed class ControlSynchronizationContext(Control control) : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object? state) => control.BeginInvoke(d, state);

    public override void Send(SendOrPostCallback d, object? state) => control.Invoke(d, state);

    public override SynchronizationContext CreateCopy() => this;
}

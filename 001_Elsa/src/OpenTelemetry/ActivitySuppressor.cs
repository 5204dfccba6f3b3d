/*
 * Detaches the ambient Activity so work inside a using block runs with no parent; disposing the
 * returned store restores the saved parent as Activity.Current and clears its own reference.
 */
using System.Diagnostics;

namespace Elsa.OpenTelemetry;

public static class ActivitySuppressor
{
    public static ActivitySuppressorStore SuppressCurrentActivity()
    {
        var parentActivity = Activity.Current;
        Activity.Current = null;

        return new ActivitySuppressorStore(parentActivity);
    }
}

public class ActivitySuppressorStore : IDisposable
{
    public Activity? ParentActivity { get; private set; }

    public ActivitySuppressorStore(Activity? parentActivity)
    {
        ParentActivity = parentActivity;
    }

    public void Dispose()
    {
        Activity.Current = ParentActivity;
        ParentActivity = null;
    }
}

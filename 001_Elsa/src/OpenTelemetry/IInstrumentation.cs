/*
 * Declares a disposable telemetry facade. It can start diagnostic activities, optionally under a
 * parent, and suppress the current activity. It reports exceptions and leveled messages with
 * optional data to Sentry, and tracks GA UI events through a settable tracker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Elsa.Analytics;
using Sentry;

namespace Elsa.OpenTelemetry;

public interface IInstrumentation: IDisposable
{
    Activity? StartActivity(string name, Activity? parent = null);
    ActivitySuppressorStore? SuppressCurrentActivity();
    void CaptureException(Exception e);

    void CaptureMessage(string message, SentryLevel level = SentryLevel.Info,
        IDictionary<string, object>? additionalData = null);

    void SetGaUiEventTracker(Action<GaMeasurementProtocolUiEvent> tracker);
    void TrackGaUiEvent(GaMeasurementProtocolUiEvent gaEvent);
}

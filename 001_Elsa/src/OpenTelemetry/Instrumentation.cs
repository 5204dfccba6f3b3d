/*
 * Collects process-wide telemetry behind one shared instance. Configure runs once under a lock: it
 * builds the resource attributes, points the log sink and an OTLP trace exporter at either a
 * configured URL or a local endpoint, and creates the ActivitySource that StartActivity uses, so
 * StartActivity returns null until then. CaptureException and CaptureMessage forward to Sentry
 * only when it is enabled, and CaptureMessage reuses the attributes saved by Configure as scope
 * tags. When a feature flag is on, both also attach the tail of the newest log files. Dispose
 * releases the source, then flushes and shuts down the tracer provider on a background task.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using Elsa.Analytics;
using Elsa.Configuration;
using Elsa.Logging;
using Elsa.UserId;
using Elsa.Mellatia;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Sentry;
using Serilog;

namespace Elsa.OpenTelemetry;

/// <summary>
/// Singleton class that allows using a same ActivitySource across repositories, services, etc.
/// Manages global instrumentation configuration
/// </summary>
public sealed class Instrumentation : IInstrumentation, IDisposable
{
    /// <summary>
    /// Null until Configure runs, so every StartActivity call before that yields null.
    /// </summary>
    private ActivitySource? activitySource;
    private static readonly string? TelemetryUrl = ConfigurationManager.AppSettings["TelemetryUrl"];
    private static readonly string? ElsaEdgesEmail = ConfigurationManager.AppSettings["ElsaEdgesEmail"];
    private static readonly string? ElsaEdgesPassword = ConfigurationManager.AppSettings["ElsaEdgesPassword"];
    /// <summary>
    /// Serializes Configure so that two concurrent first calls cannot both build exporters.
    /// </summary>
    private readonly object syncRoot = new();
    /// <summary>
    /// Once true, later Configure calls return at once, so the arguments of the first call win.
    /// </summary>
    private bool isConfigured;
    private Action<GaMeasurementProtocolUiEvent>? gaUiEventTracker;
    private IMellatiaUserInfoService? mellatiaUserInfoService;
    /// <summary>
    /// Copy of the resource attributes from Configure, written as Sentry tags on each captured
    /// message.
    /// </summary>
    private Dictionary<string, object>? sentryContext;
    private TracerProvider? tracerProvider;
    
    /// <summary>
    /// Get the single instance.
    /// </summary>
    public static Instrumentation Instance { get; } = new Instrumentation();

    /// <summary>
    /// Combination of private class constructor and static initializer guarantee the singleton status.
    /// </summary>
    private Instrumentation()
    {
    }

    #region IInstrumentation Members

    public Activity? StartActivity(string name, Activity? parent = null)
    {
        // With a parent, the new activity takes the parent's context so the trace continues across
        // threads; otherwise ActivitySource parents it to Activity.Current. The result is null
        // when the source is unset or no listener samples it.
        var activity = parent is null
            ? activitySource?.StartActivity(name)
            : activitySource?.StartActivity(name, ActivityKind.Internal, parent.Context);

        // Add MELLATIA organization info
        var mellatiaInfo = mellatiaUserInfoService;

        // Organization tags are added only when an activity exists and Configure has stored the
        // user-info service.
        if (activity != null && mellatiaInfo != null)
        {
            try
            {
                var selectedOrganization = mellatiaInfo.CurrentSelectedOrganization;
                if (selectedOrganization != null)
                {
                    // Null or empty id and name are skipped, so no blank tag is ever written.
                    if (!string.IsNullOrEmpty(selectedOrganization.Id))
                    {
                        activity.SetTag("mellatia.organization.id", selectedOrganization.Id);
                    }

                    if (!string.IsNullOrEmpty(selectedOrganization.Name))
                    {
                        activity.SetTag("mellatia.organization.name", selectedOrganization.Name);
                    }
                }
            }
            catch (Exception)
            {
                // Don't let org info retrieval break activity creation
                // Scopes might be disposed or other issues
            }
        }

        return activity;
    }

    public ActivitySuppressorStore SuppressCurrentActivity()
    {
        return ActivitySuppressor.SuppressCurrentActivity();
    }

    public void CaptureException(Exception e)
    {
        if (!SentrySdk.IsEnabled)
        {
            return;
        }

        // The is-check also matches derived types such as TaskCanceledException.
        if (e is OperationCanceledException)
        {
            // Do not log cancellation.
            return;
        }

        // Attachments go onto the scope before the capture so this event carries them.
        AddAttachments();
        SentrySdk.CaptureException(e);
    }

    public void CaptureMessage(
        string message, SentryLevel level = SentryLevel.Info,
        IDictionary<string, object>? additionalData = null)
    {
        if (!SentrySdk.IsEnabled)
        {
            return;
        }

        // Local copy so the scope callback reads one reference throughout.
        var sc = sentryContext;
        SentrySdk.ConfigureScope(scope =>
        {
            if (sc != null)
            {
                foreach (KeyValuePair<string, object> kvp in sc)
                {
                    // Null values become empty-string tags rather than being dropped.
                    scope.SetTag(kvp.Key, kvp.Value?.ToString() ?? string.Empty);
                }
            }

            // Applied after the stored context, so a key present in both ends with the caller's
            // value.
            if (additionalData != null)
            {
                foreach (KeyValuePair<string, object> kvp in additionalData)
                {
                    scope.SetTag(kvp.Key, kvp.Value?.ToString() ?? string.Empty);
                }
            }
        });
        AddAttachments();
        SentrySdk.CaptureMessage(message, level);
    }

    public void SetGaUiEventTracker(Action<GaMeasurementProtocolUiEvent> tracker)
    {
        // Replaces any earlier tracker; TrackGaUiEvent does nothing until one is set.
        gaUiEventTracker = tracker;
    }

    public void TrackGaUiEvent(GaMeasurementProtocolUiEvent gaEvent)
    {
        gaUiEventTracker?.Invoke(gaEvent);
    }

    public void Dispose()
    {
        activitySource?.Dispose();

        // The flush and shutdown are not awaited, so Dispose returns before they finish.
        _ = Task.Run(HandleTelemetryExporter);
    }

    public void Configure(
        string serviceName, string serviceVersion, bool enableOtel, bool sendTelemetryToExternalServer, UserId.UserId userId,
        string wordVersion, IMellatiaUserInfoService mellatiaUserInfoService)
    {
        lock (syncRoot)
        {
            if (isConfigured)
            {
                return;
            }

            // Store MELLATIA service for later use in StartActivity
            this.mellatiaUserInfoService = mellatiaUserInfoService;

            // The configured URL is used only when both flags are true; for example, enableOtel
            // true with sendTelemetryToExternalServer false selects the local endpoint.
            var endpoint = enableOtel && sendTelemetryToExternalServer ? TelemetryUrl! : Constants.LocalhostExporterEndpoint;
            // Basic-style credential: the configured email and password joined by a colon, then
            // Base64-encoded. It is shared by the log sink and the trace exporter.
            var token = Convert.ToBase64String(Encoding.ASCII.GetBytes(ElsaEdgesEmail! + ":" + ElsaEdgesPassword));
            var attributes = new Dictionary<string, object>
            {
                { "system.os.name", RuntimeInformation.OSDescription },
                { "word.version", wordVersion },
                { "system.os.architecture", RuntimeInformation.ProcessArchitecture.ToString() },
                { "user.id", userId.ToString() },
                { "app.version", FeatureConfiguration.MellatiaAuthentication ? "beta" : "public" }
            };
            // Separate copy, so later changes to attributes do not alter the Sentry tags.
            sentryContext = new Dictionary<string, object>(attributes);

            if (enableOtel)
            {
                ElsaLogger.Instance.EnableOtelSink(endpoint, token, attributes);
            }

            Log.Information("Instrumentation configured with {Attributes}", attributes);

            if (enableOtel)
            {
                tracerProvider = Sdk.CreateTracerProviderBuilder()
                    .SetResourceBuilder(
                        ResourceBuilder.CreateDefault()
                            .AddService(serviceName, serviceVersion: serviceVersion)
                            .AddAttributes(attributes))
                    .AddSource(serviceName, serviceVersion)
                    .AddOtlpExporter(options =>
                    {
                        options.Endpoint = new Uri(endpoint + Constants.TelemetryControllerEndpoint);
                        options.Protocol = OtlpExportProtocol.HttpProtobuf;
                        options.Headers = Constants.TelemetryControllerAuthorizationType + " " + token;
                    })
                    .Build();
            }

            // Created whether or not OTLP export is on, so activities can still be started for any
            // other listener of this source name.
            activitySource = new ActivitySource(serviceName, serviceVersion);

            // Set last, so a call that throws earlier leaves the instance unconfigured and a later
            // call can retry.
            isConfigured = true;
        }
    }

    /// <summary>
    /// Attaches log tails to the Sentry scope for the next event, only when the feature flag is on
    /// and Sentry is enabled. Any failure is logged and swallowed so the capture still goes out.
    /// </summary>
    private void AddAttachments()
    {
        if (!FeatureConfiguration.MellatiaAuthentication)
        {
            return;
        }

        if (!SentrySdk.IsEnabled)
        {
            return;
        }

        try
        {
            var logFiles = GetLogFiles();
            if (logFiles.Count == 0)
            {
                return;
            }

            // 102400 = 100 × 1024 bytes kept from the end of each file.
            const int maxAttachmentSize = 102400; // 100 KB per file limit

            SentrySdk.ConfigureScope(scope =>
            {
                // Cleared first so that repeated captures replace the attachments instead of
                // piling them up.
                scope.ClearAttachments();
                foreach (var logFile in logFiles)
                {
                    byte[] lastBytes = ReadLastBytes(logFile, maxAttachmentSize);
                    // ReadLastBytes returns an empty array for empty or unreadable files, and
                    // these are not attached.
                    if (lastBytes.Length == 0)
                    {
                        continue;
                    }

                    var fileName = Path.GetFileName(logFile);
                    scope.AddAttachment(lastBytes, fileName, AttachmentType.Default, Constants.TextAttachmentContentType);
                }
            });
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to add log attachments to Sentry");
            // Swallow exceptions and continue with the send; log reading is best-effort.
        }
    }

    /// <summary>
    /// Returns at most two paths: the newest file matching the logger prefix and the newest
    /// bootstrap_ file. The result is empty when the directory is unset, missing or cannot be
    /// listed.
    /// </summary>
    private List<string> GetLogFiles()
    {
        var result = new List<string>();
        try
        {
            var logDirectory = ElsaLogger.Instance.LogDirectory;
            var logPrefix = ElsaLogger.Instance.LogPrefix;

            if (string.IsNullOrEmpty(logDirectory) || !Directory.Exists(logDirectory))
            {
                return result;
            }

            // Best-effort: pick the most recently written file that matches the prefix pattern
            if (!string.IsNullOrEmpty(logPrefix))
            {
                var prefixFiles = Directory.GetFiles(logDirectory, logPrefix + "*");
                // Newest by last write time, so only the current log file is chosen when several
                // exist.
                var candidate = prefixFiles.OrderByDescending(f => new FileInfo(f).LastWriteTime).FirstOrDefault();
                if (candidate != null && File.Exists(candidate))
                {
                    result.Add(candidate);
                }
            }

            // Searched even when the prefix is empty, so a bootstrap log can be attached on its
            // own.
            var bootstrapFiles = Directory.GetFiles(logDirectory, "bootstrap_*");
            var bootstrap = bootstrapFiles.OrderByDescending(f => new FileInfo(f).LastWriteTime).FirstOrDefault();
            if (bootstrap != null && File.Exists(bootstrap))
            {
                result.Add(bootstrap);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to select log file for attachment");
            // Swallow, we can't return the log for debugging...
        }

        return result;
    }

    /// <summary>
    /// Returns the whole file when it is at most maxBytes; otherwise returns the last maxBytes. For
    /// example, a 250,000-byte file is read from offset 147,600 to its end.
    /// </summary>
    private byte[] ReadLastBytes(string path, int maxBytes)
    {
        try
        {
            // FileShare.ReadWrite lets the file open while the logger still holds it for writing.
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (fs.Length <= maxBytes)
            {
                var all = new byte[fs.Length];
                // Read may return fewer bytes than requested, so the array is trimmed to what was
                // actually read.
                var read = fs.Read(all, 0, all.Length);
                if (read < all.Length)
                {
                    Array.Resize(ref all, read);
                }

                return all;
            }

            var buffer = new byte[maxBytes];
            // A negative offset from the end positions the stream exactly maxBytes before the end
            // of the file.
            fs.Seek(-maxBytes, SeekOrigin.End);
            var bytesRead = fs.Read(buffer, 0, maxBytes);
            if (bytesRead < maxBytes)
            {
                Array.Resize(ref buffer, bytesRead);
            }

            return buffer;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to read log file {Path} for attachment");
            return [];
        }
    }

    /// <summary>
    /// Best-effort handling of telemetry exporter.
    /// </summary>
    private void HandleTelemetryExporter()
    {
        try
        {
            var flushStopwatch = Stopwatch.StartNew();
            // Each step is capped at 50 ms so the background task ends quickly even if the
            // endpoint does not respond.
            tracerProvider?.ForceFlush(timeoutMilliseconds: 50);

            var shutdownStopwatch = Stopwatch.StartNew();
            tracerProvider?.Shutdown(timeoutMilliseconds: 50);
        }
        catch (Exception)
        {
            // Swallow
        }
    }
    #endregion
}

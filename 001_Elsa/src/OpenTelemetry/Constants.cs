namespace Elsa.OpenTelemetry;

/// <summary>
/// Endpoints and header values of the telemetry exporters (Instrumentation).
/// </summary>
public static class Constants
{
    /// <summary>
    /// The local collector, used unless telemetry goes to the configured server.
    /// </summary>
    public const string LocalhostExporterEndpoint = "http://127.0.0.1:4318";

    /// <summary>
    /// OTLP/HTTP path of traces, appended to the endpoint.
    /// </summary>
    public const string TelemetryControllerEndpoint = "/v1/traces";

    /// <summary>
    /// Start of the OTLP exporter's header string ("key=value"); the Base64 credentials follow
    /// after a space.
    /// </summary>
    public const string TelemetryControllerAuthorizationType = "Authorization=Basic";

    /// <summary>
    /// Content type of the log files attached to error reports.
    /// </summary>
    public const string TextAttachmentContentType = "text/plain";
}

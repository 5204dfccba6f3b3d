using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Elsa.AutoUpdate;
using Elsa.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Serilog.Sinks.OpenTelemetry;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Elsa.Logging;

/// <summary>
/// The add-in's one logging pipeline: Microsoft.Extensions.Logging loggers over Serilog, writing to
/// a daily file under the local application-data folder. The same Serilog logger is installed as
/// <see cref="Log.Logger"/>, so lines written through the static Serilog API land in the same file.
/// </summary>
public sealed class ElsaLogger
{
    /// <summary>
    /// Appended to the endpoint given to <see cref="EnableOtelSink"/>; the OTLP/HTTP path for logs.
    /// </summary>
    private const string OtelLogsPath = "/v1/logs";

    /// <summary>
    /// One line per event, with the logger's category (SourceContext).
    /// </summary>
    private const string FileOutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}";

    private static readonly Lazy<ElsaLogger> _instance = new(() => new ElsaLogger(), LazyThreadSafetyMode.ExecutionAndPublication);

    private readonly ILoggerFactory _factory;
    private readonly ReplaceableSink _otelSink = new();

    /// <summary>
    /// The first access creates the log folder's file sink; nothing is written until a logger logs.
    /// </summary>
    public static ElsaLogger Instance => _instance.Value;

    /// <summary>
    /// %LOCALAPPDATA%\Elsa\Logs: the folder the update script also writes its logs to.
    /// </summary>
    public string LogDirectory { get; }

    /// <summary>
    /// Start of every log file name; the file sink adds the date, e.g. elsa_20250131.log.
    /// </summary>
    public string LogPrefix { get; } = "elsa_";

    private ElsaLogger()
    {
        LogDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            AutoUpdateConfig.AppDirName,
            AutoUpdateConfig.LogDirName);

        var logger = new LoggerConfiguration()
            .MinimumLevel.Is(FeatureConfiguration.IsDevMode ? LogEventLevel.Debug : LogEventLevel.Information)
            .WriteTo.File(
                Path.Combine(LogDirectory, LogPrefix + ".log"),
                outputTemplate: FileOutputTemplate,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 7,
                shared: true,
                flushToDiskInterval: TimeSpan.FromSeconds(1))
            .WriteTo.Sink(_otelSink)
            .CreateLogger();

        Log.Logger = logger;
        _factory = new LoggerFactory(new[] { new SerilogLoggerProvider(logger) });
    }

    public ILogger CreateLogger(string categoryName) => _factory.CreateLogger(categoryName);

    public ILogger CreateLogger(Type type) => _factory.CreateLogger(type);

    public ILogger<T> CreateLogger<T>() => _factory.CreateLogger<T>();

    /// <summary>
    /// From this call on, every log event is also sent to the OpenTelemetry collector at
    /// <paramref name="endpoint"/> (OTLP over HTTP, basic authentication with <paramref name="token"/>),
    /// tagged with <paramref name="attributes"/> as resource attributes. A second call replaces the
    /// first one's target.
    /// </summary>
    public void EnableOtelSink(string endpoint, string token, IDictionary<string, object> attributes)
    {
        var otelLogger = new LoggerConfiguration()
            .MinimumLevel.Verbose()
            .WriteTo.OpenTelemetry(options =>
            {
                options.Endpoint = endpoint + OtelLogsPath;
                options.Protocol = OtlpProtocol.HttpProtobuf;
                options.Headers = new Dictionary<string, string> { ["Authorization"] = "Basic " + token };
                options.ResourceAttributes = new Dictionary<string, object>(attributes);
            })
            .CreateLogger();

        _otelSink.Replace(otelLogger);
    }

    /// <summary>
    /// A sink in the file pipeline that forwards to a logger set later, or drops events while none
    /// is set.
    /// </summary>
    private sealed class ReplaceableSink : ILogEventSink
    {
        private Logger? _target;

        public void Emit(LogEvent logEvent) => Volatile.Read(ref _target)?.Write(logEvent);

        public void Replace(Logger target) => Interlocked.Exchange(ref _target, target)?.Dispose();
    }
}

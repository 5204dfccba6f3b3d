/*
 * Writes settings snapshots to a JSON file in the background. Save pushes a snapshot into a
 * behavior subject, and the constructor subscribes an async handler to it through
 * SubscribeAwaitWithSwitch. That handler serializes the snapshot and overwrites the file.
 * Serializer options and the logger come from callbacks, so they are looked up at write time
 * rather than fixed at construction.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Extensions;
using Elsa.Settings.Storage;
using Microsoft.Extensions.Logging;
using R3;

namespace Elsa.Settings.Services;

/// <summary>
/// 設定ファイルをバックグラウンドで書き込むライター（最新の要求のみを処理）
/// </summary>
internal sealed class SettingsFileWriter
{
    private readonly Func<JsonSerializerOptions> _getSerializerOptions;
    private readonly Func<ILogger?> _getLogger;
    private readonly string _filePath;
    /// <summary>
    /// Starts with null, so the subscription receives that null at once; OnSaveRequestedAsync
    /// ignores it, so no write happens until Save is called.
    /// </summary>
    private readonly BehaviorSubject<SettingsStorage?> _saveRequests = new(null);

    public SettingsFileWriter(string filePath, Func<JsonSerializerOptions> getSerializerOptions, Func<ILogger?> getLogger)
    {
        _filePath = filePath;
        _getSerializerOptions = getSerializerOptions;
        _getLogger = getLogger;
        // The handler gets a cancellation token from the subscription helper along with each
        // snapshot, and WriteAsync checks it before writing.
        Elsa.Extensions.ObservableExtensions.SubscribeAwaitWithSwitch<SettingsStorage?>(_saveRequests, OnSaveRequestedAsync);
    }

    public void Save(SettingsStorage settings)
    {
        _saveRequests.OnNext(settings);
    }

    private async Task WriteAsync(SettingsStorage settings, CancellationToken cancellationToken)
    {
        try
        {
            var directory = Path.GetDirectoryName(_filePath);
            // Creates the target folder on demand, so a write still succeeds if the folder was
            // removed after the service started.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var json = JsonSerializer.Serialize(settings, _getSerializerOptions());
            using (var writer = new StreamWriter(_filePath))
            {
                // A cancelled request stops here before any text is written; the resulting
                // OperationCanceledException is dropped below without logging.
                cancellationToken.ThrowIfCancellationRequested();
                await writer.WriteAsync(json).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Failures in folder creation, serialization or I/O are only logged with their
            // message; nothing is retried and Save's caller is never told.
            _getLogger()?.LogError(Elsa.Strings.SettingsWriteFailedLogPrefix, ex.Message);
        }
    }

    private async Task OnSaveRequestedAsync(SettingsStorage? settings, CancellationToken cancellationToken)
    {
        if (settings == null)
        {
            return;
        }

        await WriteAsync(settings, cancellationToken).ConfigureAwait(false);
    }
}

/*
 * Runs a WebView-based document search pane that trades JSON messages with its web page through
 * window.postMessage. The constructor starts navigation to the HTML page with a start-up script.
 * Each incoming message goes first to the shared dispatcher, and the types it leaves unhandled run
 * in the background through the exception catcher. When the page reports ready, the saved or
 * default search condition is posted to it. A search request cancels any earlier search, calls the
 * search service and posts back results or an error tagged with the request's messageId. File
 * paths returned as results are kept in a set guarded by a lock, and only those paths may later be
 * opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Controls;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services;
using Elsa.Services.DocumentOperationService;
using Elsa.Settings.Interfaces;
using Elsa.UserId;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Microsoft.WindowsAPICodePack.Dialogs;
// @file DocumentSearchForm.cs
// @brief ドキュメントサーチフォーム
//
// このファイルの主な機能:
// - ドキュメントサーチUI (WebView2ベース)
// - ドキュメント内容の全文検索
// - 検索条件の保存と復元
// - フォルダ選択
// - 検索結果ドキュメントを開く機能

namespace Elsa.Forms.DocumentSearchForm;

/// <summary>
///     ドキュメントサーチフォーム
/// </summary>
public class DocumentSearchForm : TaskPaneWebViewForm
{
    // Newtonsoft.Json設定
    private static readonly JsonSerializerSettings JsonSerializerSettingsForOutgoing = SharedJsonSerializerSettings.CamelCasePropertyNamesIgnoreNull;
    /// <summary>
    /// Outgoing messages use the previous settings, which drop null properties, so a success
    /// response carries no errorCode field; incoming messages are read with camel-case names only.
    /// </summary>
    private static readonly JsonSerializerSettings JsonSerializerSettingsForIncoming = SharedJsonSerializerSettings.CamelCasePropertyNames;
    private readonly ExceptionCatcher _exceptionCatcher;
    /// <summary>
    /// Guards both the swap of _kwicCts and _resultFilePaths, because searches run as background
    /// tasks and can overlap each other and open requests.
    /// </summary>
    private readonly object _searchLock = new object();
    private readonly FormSettings _settings;
    private readonly ISettings _appSettings;
    /// <summary>
    /// Completed on the first iframe_ready message; TrySetResult lets later ready messages pass
    /// without throwing.
    /// </summary>
    private readonly TaskCompletionSource<bool> _windowReadyTcs = new();
    private readonly RgoService _rgoService;
    private readonly IMessageDispatcher _messageDispatcher;
    private readonly UserId.UserId _userId;
    /// <summary>
    /// Token source of the most recent search; each new search swaps in its own source and cancels
    /// the one held here before.
    /// </summary>
    private CancellationTokenSource _kwicCts;
    /// <summary>
    /// Holds every non-empty path returned by any search, compared case-insensitively; entries
    /// build up across searches and no code in this class removes them.
    /// </summary>
    private readonly HashSet<string> _resultFilePaths = new(StringComparer.OrdinalIgnoreCase);
    private readonly IDocumentOperationService _documentOperationService;

    // Dispose設計パターン
    private readonly IContainer? components = null;
    /// <summary>
    /// Backing field for Logger, created the first time Logger is read.
    /// </summary>
    private ILogger _logger;
    #region 初期化

    /// <summary>
    /// Stores the services and then starts InitializeAsync without awaiting it, so navigation
    /// continues after the constructor returns.
    /// </summary>
    public DocumentSearchForm(UserId.UserId userId, IDocumentOperationService documentOperationService, FormSettings settings, ExceptionCatcher exceptionCatcher, IMessageDispatcher messageDispatcher, RgoService rgoService, ISettings appSettings)
        : base(exceptionCatcher)
    {
        _userId = userId;
        _settings = settings;
        _messageDispatcher = messageDispatcher;
        _documentOperationService = documentOperationService;
        _rgoService = rgoService;
        _exceptionCatcher = exceptionCatcher;
        _appSettings = appSettings;
        InitializeAsync();
    }

    private ILogger Logger
    {
        get { return _logger ??= ElsaLogger.Instance.CreateLogger<DocumentSearchForm>(); }
    }

    /// <summary>
    ///     リソースを破棄する。
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Releases the component container only when disposing managed resources and one exists;
        // base disposal always runs.
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    ///     初期化。
    /// </summary>
    protected override void InitializeThis()
    {
        // Font-based auto scaling with a 6x13 base unit, as in designer-generated forms.
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        Name = "DocumentSearchForm";
        Text = "DocumentSearchForm";
    }

    /// <summary>
    /// The WebView is docked to fill the whole pane and accepts files dropped from outside.
    /// </summary>
    protected override void InitializeWebView()
    {
        // 
        // WebViewControl
        // 
        baseWebView.AllowExternalDrop = true;
        baseWebView.CreationProperties = null;
        baseWebView.DefaultBackgroundColor = System.Drawing.Color.White;
        baseWebView.Location = new System.Drawing.Point(-1, -1);
        baseWebView.Name = "WebView";
        baseWebView.TabIndex = 0;
        baseWebView.Dock = System.Windows.Forms.DockStyle.Fill;
        baseWebView.ZoomFactor = 1D;
    }

    /// <summary>
    /// Any exception is caught and discarded, since an async void method has no caller to report
    /// to. Off the UI thread it hands ReloadPanel to Invoke, which calls this method again on the
    /// UI thread.
    /// </summary>
    private async void InitializeAsync()
    {
        try
        {
            if (InvokeRequired)
            {
                Invoke(new Action(ReloadPanel));
                return;
            }

            // A feature flag picks which HTML page is loaded.
            var filename = FeatureConfiguration.MellatiaAuthentication ? "Web/DocumentSearch/index_mellatia.html" : "Web/DocumentSearch/index_v2.html";

            var htmlPath = filename;
            // With a debugger attached, the relative page path is replaced by an absolute path
            // under the build base directory and the download folder.
            if (Debugger.IsAttached)
            {
                htmlPath = Path.Combine(BuildPath.BaseDirectory, ElsaDownloadDirName, filename);
            }

            // The start-up script is registered before navigation so it runs as the new document
            // starts and can see the user id and form settings.
            RegisterDocumentStartScript(BuildInitScript(_userId, _settings));
            // ConfigureAwait(true) keeps the continuation on the UI thread.
            await NavigateTo(NavigationType.Path, htmlPath).ConfigureAwait(true);
        }
        catch (Exception)
        {
        }
    }

    public override void MessageReceived(string jsonString)
    {
        // Deserialized only to read the message type; the full JSON string is passed on so each
        // handler can parse its own payload type.
        var message = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, SharedJsonSerializerSettings.UpperCaseIndented);
        if (message == null)
        {
            return;
        }

        // The shared dispatcher gets the first chance; a true result means it handled the message
        // and nothing here runs.
        if (_messageDispatcher.Dispatch(message, jsonString, SendMessage, _documentOperationService))
        {
            return;
        }

        // Unhandled types run in the background under the exception catcher; any type not listed
        // below is ignored.
        _exceptionCatcher.RunAsyncInBackground(ErrorMessage.ExecuteMessageDispatcher, async () =>
        {
            switch (message.Type)
            {
                case "iframe_ready":
                    _windowReadyTcs.TrySetResult(true);
                    InitializeSearch();
                    break;
                case "request_folder_selection":
                    SendFolderSelection(jsonString);
                    break;
                case "open_local_document":
                    OpenLocalDocument(jsonString);
                    break;
                case "save_search_conditions":
                    SaveSearchConditions(jsonString);
                    break;
                case "execute_search":
                    await ExecuteSearchAsync(jsonString);
                    break;
            }
        });
    }

    private void InitializeSearch()
    {
        // 保存された検索条件を取得
        var savedCondition = _appSettings.GetObject<SearchCondition>(SaveKeys.DocumentSearchConditions);

        // 保存された検索条件がない場合は、デフォルトの検索フォルダを使用
        if (savedCondition == null)
        {
            var defaultFolder = GetDefaultSearchFolder();
            savedCondition = new SearchCondition
            {
                TargetFolders = new[]
                {
                    new FolderInfo
                    {
                        // The label is the last path segment, so a default folder of
                        // C:\Users\x\Documents gets the label Documents.
                        Label = Path.GetFileName(defaultFolder) ?? defaultFolder,
                        Path = defaultFolder
                    }
                }
            };
        }

        var message = JsonConvert.SerializeObject(new DocumentSearchInitMessage
        {
            Payload = new DocumentSearchInitPayload
            {
                SavedCondition = savedCondition
            }
        }, JsonSerializerSettingsForOutgoing);

        // The serialized JSON is embedded directly as a JavaScript object literal and posted with
        // target origin '*'.
        ExecuteScript($"window.postMessage({message}, '*')");
    }

    /// <summary>
    ///     デフォルトの検索フォルダ（ドキュメントフォルダ）を取得する
    /// </summary>
    private static string GetDefaultSearchFolder()
    {
        // まずマイドキュメントを試す
        var defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        // Fallback order: the Personal folder, then UserProfile\Documents, then the USERPROFILE
        // variable plus Documents, and finally the profile path itself, which is returned even if
        // it is empty or missing.
        if (!string.IsNullOrEmpty(defaultPath) && Directory.Exists(defaultPath))
        {
            return defaultPath;
        }

        // マイドキュメントが存在しない場合は、ホームディレクトリ配下のDocumentsを試す
        var homePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (!string.IsNullOrEmpty(homePath))
        {
            var firstFolder = Path.Combine(homePath, "Documents");
            if (Directory.Exists(firstFolder))
            {
                return firstFolder;
            }
        }

        // USERPROFILE環境変数を直接試す
        var userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
        if (!string.IsNullOrEmpty(userProfile))
        {
            var documentsPath = Path.Combine(userProfile, "Documents");
            if (Directory.Exists(documentsPath))
            {
                return documentsPath;
            }
        }

        // 最後のフォールバック
        return homePath;
    }

    private async Task ExecuteSearchAsync(string jsonString)
    {
        // Declared outside the try so every catch block can tag its error with the request id.
        int? messageId = null;
        CancellationTokenSource cancellationTokenSource = null;
        try
        {
            var message = JsonConvert.DeserializeObject<ExecuteDocumentSearchMessage>(jsonString, JsonSerializerSettingsForIncoming);
            messageId = message?.Payload?.MessageId;

            if (message?.Payload?.Condition == null)
            {
                SendSearchError(messageId, Errors.InvalidRequest, Errors.InvalidCondition);
                return;
            }

            var condition = message.Payload.Condition;
            var keyword = condition.Keyword;
            var excludeKeyword = condition.ExcludeKeyword;
            // Defaults apply only when FileTypes is null; an empty array is passed to the search
            // as it is.
            var fileTypes = condition.FileTypes ?? new[] { ".txt", ".csv", ".log", ".json" };
            // Blank paths are dropped, and the Personal folder default applies only when
            // TargetFolders is null. A list holding just one folder with an empty path therefore
            // gives an empty array, not the default.
            var targetFolders = condition.TargetFolders?
                .Select(f => f.Path ?? "")
                .Where(p => !string.IsNullOrEmpty(p))
                .ToArray() ?? new[] { Environment.GetFolderPath(Environment.SpecialFolder.Personal) };
            var lastUpdatedAfter = condition.LastUpdatedAfter;

            if (string.IsNullOrWhiteSpace(keyword))
            {
                SendSearchError(messageId, Errors.InvalidRequest, Errors.KeywordRequired);
                return;
            }

            string searchQuery = keyword;
            // The exclude text is sent as one whole keyword and is not split on spaces.
            string[] excludeKeywords = string.IsNullOrWhiteSpace(excludeKeyword)
                ? Array.Empty<string>()
                : new[] { excludeKeyword };
            
            // 除外フォルダを取得
            var excludedFolders = condition.ExcludedFolders?
                .Select(f => f.Path ?? "")
                .Where(p => !string.IsNullOrEmpty(p))
                .ToArray() ?? Array.Empty<string>();
            
            // The search is always case-insensitive and limited to depth 10, and hidden items are
            // skipped unless the condition sets SkipHidden to false.
            var options = new RgoSearchOptions(
                caseSensitive: false,
                maxDepth: 10,
                extensions: fileTypes,
                modifiedAfter: lastUpdatedAfter,
                excludeKeywords: excludeKeywords,
                excludeFolders: excludedFolders,
                skipHidden: (condition.SkipHidden ?? true)
            );

            var args = new RgoSearchArgs(searchQuery, targetFolders, options);
            
            // 新しいCancellationTokenSourceを作成し、前回の検索をキャンセル
            CancellationTokenSource oldCts;
            // The swap happens under the lock so two overlapping requests cannot both take the
            // same old source. The old source is cancelled outside the lock.
            lock (_searchLock)
            {
                oldCts = _kwicCts;
                cancellationTokenSource = new CancellationTokenSource();
                _kwicCts = cancellationTokenSource;
            }

            if (oldCts != null)
            {
                try
                {
                    // The old source may already be disposed by its own search's finally block, so
                    // that exception is ignored.
                    oldCts.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // Already disposed, ignore
                }
            }
            
            var result = await _rgoService.SearchDocumentsCancellableAsync(args, cancellationTokenSource.Token);
            
            // A null result means cancellation or failure, and the token tells them apart: a newer
            // search cancels this token, which produces the Cancelled error.
            if (result == null)
            {
                if (cancellationTokenSource.Token.IsCancellationRequested)
                {
                    SendSearchError(messageId, Errors.Cancelled, Errors.SearchCancelled);
                }
                else
                {
                    SendSearchError(messageId, Errors.SearchFailed, Errors.RgoCallFailed);
                }
                return;
            }

            // Per-file errors reported by the service are only logged; matches found elsewhere are
            // still returned.
            if (result.Errors != null)
            {
                foreach (var error in result.Errors)
                {
                    Logger?.LogWarning("RGO search error: {Error}", error);
                }
            }

            var documents = new List<DocumentInfo>();
            var index = 0;

            var results = result.Results ?? Array.Empty<RgoSearchResult>();
            foreach (var item in results)
            {
                // Items without a first match are skipped. Ids count only the kept items, so for
                // results [A without a match, B, C], B gets "0" and C gets "1".
                if (item.FirstMatch == null)
                {
                    continue;
                }

                var filePath = item.FilePath;
                var filename = Path.GetFileName(filePath);
                // Only the first line of the first match is shown, and it is trimmed of
                // surrounding whitespace.
                var matchedLine = item.FirstMatch?.Lines?.FirstOrDefault() ?? "";
                var updatedAt = item.ModifiedAt;

                documents.Add(new DocumentInfo
                {
                    Id = index++.ToString(),
                    Filename = filename,
                    Filepath = filePath,
                    MatchedLine = matchedLine.Trim(),
                    UpdatedAt = updatedAt
                });
            }

            // Paths are added under the lock so OpenLocalDocument can read the set while searches
            // finish.
            lock (_searchLock)
            {
                foreach (var document in documents)
                {
                    if (!string.IsNullOrEmpty(document.Filepath))
                    {
                        _resultFilePaths.Add(document.Filepath);
                    }
                }
            }

            var resultMessage = JsonConvert.SerializeObject(new DocumentSearchResultMessage
            {
                MessageId = messageId,
                Payload = new DocumentSearchResultPayload
                {
                    Status = AppSettingsKeys.Ok,
                    Documents = documents,
                    TotalCount = documents.Count
                }
            }, JsonSerializerSettingsForOutgoing);

            ExecuteScript($"window.postMessage({resultMessage}, '*')");
        }
        catch (OperationCanceledException)
        {
            SendSearchError(messageId, Errors.Cancelled, Errors.SearchCancelled);
        }
        catch (Exception ex)
        {
            SendSearchError(messageId, Errors.SearchFailed, ex.Message);
        }
        finally
        {
            // Disposes only this search's source. _kwicCts may still point to it until the next
            // search, which is why cancelling the old source catches ObjectDisposedException.
            cancellationTokenSource?.Dispose();
        }
    }

    /// <summary>
    /// Error responses have status Ng and carry the same messageId as the request, so the page can
    /// match each reply to the request it sent.
    /// </summary>
    private void SendSearchError(int? messageId, string errorCode, string errorMessage = null)
    {
        var response = JsonConvert.SerializeObject(new DocumentSearchResultMessage
        {
            MessageId = messageId,
            Payload = new DocumentSearchResultPayload
            {
                Status = AppSettingsKeys.Ng,
                ErrorCode = errorCode,
                ErrorMessage = errorMessage
            }
        }, JsonSerializerSettingsForOutgoing);

        ExecuteScript($"window.postMessage({response}, '*')");
    }

    private void SendFolderSelection(string jsonString)
    {
        try
        {
            // A missing payload or target type falls back to a target-folder selection.
            var message = JsonConvert.DeserializeObject<RequestFolderSelectionMessage>(jsonString, JsonSerializerSettingsForIncoming);
            var targetType = message?.Payload?.TargetType ?? FolderSelectionType.Target;
            var messageId = message?.Payload?.MessageId;

            // UIスレッドでフォルダ選択ダイアログを表示
            if (InvokeRequired)
            {
                // The handler runs on a background task, so the modal dialog is shown on the UI
                // thread through Invoke.
                Invoke(new Action(() => ShowFolderSelectionDialog(targetType, messageId)));
            }
            else
            {
                ShowFolderSelectionDialog(targetType, messageId);
            }
        }
        catch (Exception)
        {
        }
    }

    private void ShowFolderSelectionDialog(string targetType, int? messageId)
    {
        using var dialog = new CommonOpenFileDialog();
        dialog.IsFolderPicker = true;
        // Only the exact value "excluded" gives the exclusion title; any other value is treated as
        // a target folder.
        dialog.Title = targetType == FolderSelectionType.Excluded ? "除外するフォルダを選択" : "対象フォルダを選択";

        var response = new FolderSelectionResultMessage
        {
            MessageId = messageId,
            Payload = new FolderSelectionResultPayload
            {
                TargetType = targetType,
                SelectedFolder = null
            }
        };

        // When the dialog is cancelled, a response with a null SelectedFolder is still posted, so
        // the page gets a reply for its messageId.
        if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
        {
            response.Payload.SelectedFolder = new FolderInfo
            {
                Label = Path.GetFileName(dialog.FileName) ?? dialog.FileName,
                Path = dialog.FileName
            };
        }

        var message = JsonConvert.SerializeObject(response, JsonSerializerSettingsForOutgoing);
        ExecuteScript($"window.postMessage({message}, '*')");
    }

    private void OpenLocalDocument(string jsonString)
    {
        try
        {
            var message = JsonConvert.DeserializeObject<OpenLocalDocumentMessage>(jsonString, JsonSerializerSettingsForIncoming);
            // A missing or blank path ends the request silently; no reply is ever posted to the
            // page.
            var filepath = message?.Payload?.Filepath;

            if (string.IsNullOrWhiteSpace(filepath))
            {
                return;
            }

            // 検索結果として返したファイルのみ開く
            lock (_searchLock)
            {
                // Only paths returned by some earlier search can be opened, compared
                // case-insensitively; any other path from the page is ignored.
                if (!_resultFilePaths.Contains(filepath))
                {
                    return;
                }
            }

            if (!File.Exists(filepath))
            {
                return;
            }

            // Lower-casing the extension lets names such as REPORT.DOCX take the Word path.
            var extension = Path.GetExtension(filepath).ToLowerInvariant();

            // .doc/.docxファイルの場合はThisAddInから開く
            if (extension == ".doc" || extension == ".docx")
            {
                try
                {
                    // Word documents open in the host application through the add-in; if that
                    // throws, the file is handed to the shell instead.
                    var app = Globals.ThisAddIn.Application;
                    app.Documents.Open(filepath);
                    return;
                }
                catch (Exception)
                {
                    // Fallback to default application if Word is not available or fails
                    Process.Start(new ProcessStartInfo(filepath) { UseShellExecute = true });
                    return;
                }
            }

            // その他のファイルはデフォルトアプリケーションで開く
            Process.Start(new ProcessStartInfo(filepath) { UseShellExecute = true });
        }
        catch (Exception)
        {
        }
    }

    private void SaveSearchConditions(string jsonString)
    {
        try
        {
            // The whole payload is stored as the condition, and InitializeSearch reads it back
            // when the page next reports ready.
            var message = JsonConvert.DeserializeObject<SaveSearchConditionsMessage>(jsonString, JsonSerializerSettingsForIncoming);
            var condition = message?.Payload;

            _appSettings.SetObject(SaveKeys.DocumentSearchConditions, condition);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reruns the whole page set-up, including the start-up script and navigation.
    /// </summary>
    private void ReloadPanel()
    {
        InitializeAsync();
    }

    #endregion

    // 保存キー定数
    private static class SaveKeys
    {
        /// <summary>
        /// The settings key used both to save conditions and to restore them.
        /// </summary>
        public const string DocumentSearchConditions = "DocumentSearchConditions";
    }

    // フォルダ選択タイプ定数
    private static class FolderSelectionType
    {
        /// <summary>
        /// These values match the targetType strings that the page sends and receives.
        /// </summary>
        public const string Target = "target";
        public const string Excluded = "excluded";
    }
}

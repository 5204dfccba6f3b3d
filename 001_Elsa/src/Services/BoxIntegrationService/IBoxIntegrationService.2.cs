using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// Box REST API クライアントサービスインターフェース。
/// Box の access_token を使ったファイル操作を実行する。
/// </summary>
public interface IBoxIntegrationService : IDisposable
{
    /// <summary>
    /// 有効な access_token を取得する。
    /// </summary>
    Task<BoxAccessTokenResponse?> GetAccessTokenAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Exchanges the code of a Box sign-in redirect for an access and a refresh token.
    /// </summary>
    Task<BoxAccessTokenResponse?> ExchangeCodeAsync(string code, CancellationToken cancellationToken = default);

    /// <summary>
    /// Box のルートフォルダー（folder_id = "0"）配下のアイテム一覧を取得する。
    /// </summary>
    Task<List<BoxItemEntry>?> GetRootItemsAsync(string accessToken, CancellationToken cancellationToken = default);

    /// <summary>
    /// 指定フォルダー配下のアイテム一覧を取得する。
    /// </summary>
    Task<List<BoxItemEntry>?> GetFolderItemsAsync(string accessToken, string folderId, CancellationToken cancellationToken = default);

    /// <summary>
    /// ファイル ID を指定して Box からファイルをダウンロードし、
    /// バイト列を返す。
    /// </summary>
    Task<byte[]?> DownloadFileAsync(string accessToken, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Box にファイルをアップロードするための preflight 検査を実行する。
    /// </summary>
    Task<BoxPreflightCheckResponse?> PreflightCheckUploadAsync(string accessToken, string folderId, string fileName, long fileSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Box の指定フォルダにファイルをアップロードし、アップロード結果を返す。
    /// </summary>
    Task<BoxUploadResponse?> UploadFileAsync(string accessToken, string folderId, string fileName, byte[] content, CancellationToken cancellationToken = default);

    /// <summary>
    /// Box 既存ファイルを新しいバージョンとして上書きアップロードするための preflight 検査を実行する。
    /// </summary>
    Task<BoxPreflightCheckResponse?> PreflightCheckUploadVersionAsync(string accessToken, string fileId, long fileSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Box 既存ファイルを新しいバージョンとして上書きアップロードし、アップロード結果を返す。
    /// </summary>
    Task<BoxUploadResponse?> UploadFileVersionAsync(string accessToken, string fileId, string fileName, byte[] content, CancellationToken cancellationToken = default);

    /// <summary>
    /// キーワードで Box 内のアイテムを検索する。
    /// </summary>
    Task<BoxSearchResponse?> SearchItemsAsync(string accessToken, string query, int? limit = null, int? offset = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// 指定ファイルのバージョン履歴を取得する。
    /// </summary>
    Task<List<BoxFileVersionEntry>?> GetFileVersionsAsync(string accessToken, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// 指定ファイルの特定バージョンをダウンロードする。
    /// </summary>
    Task<byte[]?> DownloadFileVersionAsync(string accessToken, string fileId, string versionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// ファイルのメタデータ情報を取得する。
    /// </summary>
    Task<BoxFileDetail?> GetFileInfoAsync(string accessToken, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// ファイルを削除する。
    /// </summary>
    Task<BoxOperationResult?> DeleteFileAsync(string accessToken, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// ファイルのメタデータや場所を更新する（リネーム、移動等）。
    /// </summary>
    Task<BoxFileDetail?> UpdateFileAsync(string accessToken, string fileId, string? newName, string? newParentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// ファイルをロックする。
    /// </summary>
    Task<BoxFileDetail?> LockFileAsync(string accessToken, string fileId, DateTimeOffset? expiresAt, bool? isDownloadPrevented, CancellationToken cancellationToken = default);

    /// <summary>
    /// ファイルのロックを解除する。
    /// </summary>
    Task<BoxFileDetail?> UnlockFileAsync(string accessToken, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// ファイルの共有リンク（Shared Link）を設定する。
    /// </summary>
    Task<BoxFileDetail?> SetSharedLinkAsync(string accessToken, string fileId, string? access, DateTimeOffset? unsharedAt, string? password, bool? canDownload, CancellationToken cancellationToken = default);

    /// <summary>
    /// ファイルの共有リンク（Shared Link）を削除する。
    /// </summary>
    Task<BoxFileDetail?> RemoveSharedLinkAsync(string accessToken, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// フォルダを作成する。
    /// </summary>
    Task<BoxFolderInfo?> CreateFolderAsync(string accessToken, string name, string parentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// フォルダを削除する。
    /// </summary>
    Task<BoxOperationResult?> DeleteFolderAsync(string accessToken, string folderId, bool recursive, CancellationToken cancellationToken = default);

    /// <summary>
    /// フォルダのメタデータや場所を更新する（リネーム・移動等）。
    /// </summary>
    Task<BoxFolderInfo?> UpdateFolderAsync(string accessToken, string folderId, string? newName, string? newParentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// 現在の認証ユーザー情報を取得する。
    /// </summary>
    Task<BoxUserInfo?> GetCurrentUserAsync(string accessToken, CancellationToken cancellationToken = default);
}

/*
 * Carries out SharePoint operations by posting to relative endpoints through IElsaServerService
 * rather than calling SharePoint directly. Most operations fill a private query DTO, send it as
 * camelCase JSON and map the DTO that comes back to a public record. Uploads instead send raw file
 * bytes with the target encoded in the path, and downloads return the body bytes. Tokens live in a
 * per-account SharePointTokenStorage: LoginAsync fills it, GetAccessTokenHeaders copies it onto
 * outgoing requests, ProcessTokens refreshes or clears it from response headers, and SignOut
 * clears it; each clear raises TokensCleared. CallWithHeadersAsync is the single send path and
 * turns shutdown, a server that never starts and HTTP errors into a null response, so callers
 * report failure as null or false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Services.ElsaServer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.SharePointIntegrationService
{
    public partial class SharePointIntegrationHttpService : ISharePointIntegrationService, IDisposable
    {
        /// <summary>
        /// Every request passes through this service; its IsRunning and WaitUntilRunningAsync gate
        /// each call before anything is sent.
        /// </summary>
        private readonly IElsaServerService elsaServerService;
        // 요청·응답에 쓰이는 SharePoint 토큰 헤더 이름입니다.
        private const string HeaderAccessToken = "x-sharepoint-access-token";
        /// <summary>
        /// The refresh-token and expiry headers are added only when storage holds those values, and
        /// only next to an access token.
        /// </summary>
        private const string HeaderRefreshToken = "x-sharepoint-refresh-token";
        private const string HeaderTokenExpiresAt = "x-sharepoint-token-expires-at";
        /// <summary>
        /// These three "new" headers are read from responses, not sent; the expires-in header holds
        /// a number of seconds rather than an absolute time.
        /// </summary>
        private const string HeaderNewAccessToken = "x-sharepoint-new-access-token";
        private const string HeaderNewRefreshToken = "x-sharepoint-new-refresh-token";
        private const string HeaderNewExpiresIn = "x-sharepoint-new-expires-in";
        // 서버가 재인증이 필요하다고 알릴 때 응답에 싣는 헤더입니다.
        // 이 헤더가 오면 이 계정의 토큰 저장소를 지우고 TokensCleared 를 발생시킵니다.
        private const string HeaderClearTokens = "x-sharepoint-clear-tokens";

        // 이 클래스가 보안 토큰을 읽고 쓰는 계정 단위 저장소입니다.
        private readonly SharePointTokenStorage _tokenStorage;

        /// <summary>
        /// 보안 토큰이 지워졌을 때(로그아웃/재인증 필요 헤더) 발생합니다.
        /// </summary>
        public event EventHandler? TokensCleared;

        /// <summary>
        /// Dispose 시 진행 중인 요청들을 취소하기 위한 토큰 소스입니다.
        /// </summary>
        private readonly CancellationTokenSource _shutdownCancellationTokenSource = new CancellationTokenSource();
        
        // Dispose 멱등 플래그
        private volatile bool _disposed;

        /// <summary>현재 사용자의 토큰 저장소를 사용하는 생성자</summary>
        /// <param name="elsaServerService">
        ///   요청을 전달하는 Elsa 서버 서비스.
        /// </param>
        public SharePointIntegrationHttpService(IElsaServerService elsaServerService)
            : this(elsaServerService, SharePointTokenStorage.CreateForCurrentUser())
        {
        }

        /// <summary>보안 토큰 저장소(계정 단위)를 주입받는 생성자.</summary>
        /// <param name="elsaServerService">요청을 전달하는 Elsa 서버 서비스.</param>
        /// <param name="tokenStorage">이 서비스가 보안 토큰을 읽고 쓰는 계정 단위 저장소.</param>
        public SharePointIntegrationHttpService(IElsaServerService elsaServerService, SharePointTokenStorage tokenStorage)
        {
            this.elsaServerService = elsaServerService;
            this._tokenStorage = tokenStorage;
        }

        // 로거를 1회 생성해 캐시합니다.
        private ILogger Log => _log ??= ElsaLogger.Instance.CreateLogger(nameof(SharePointIntegrationHttpService));
        /// <summary>
        /// Backing field for Log. Because ??= is not synchronized, two threads reaching Log at the
        /// same moment may each create a logger, and the last assignment is the one kept.
        /// </summary>
        private ILogger? _log;

        /// <summary>
        /// Sets _disposed before cancelling, so that CallWithHeadersAsync refuses new calls and its
        /// catch filter treats the resulting cancellation as shutdown instead of rethrowing it; a
        /// second call returns at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Cancel runs before Dispose, so linked tokens held by in-flight requests see the
            // cancellation before the source goes away.
            try { _shutdownCancellationTokenSource.Cancel(); } catch (ObjectDisposedException) { /* 이미 폐기됨 → 정상 */ }
            _shutdownCancellationTokenSource.Dispose();
        }

        /// <summary>
        /// 계정별 저장소에서 액세스 토큰을 읽어 요청 헤더 형태로 조립합니다.
        /// 토큰이 없으면 null 을 반환해 헤더를 붙이지 않습니다.
        /// </summary>
        private IReadOnlyDictionary<string, string>? GetAccessTokenHeaders()
        {
            // Example: with an access token, no refresh token and an expiry 3600 s ahead, the
            // result has two entries: the access token, and the current Unix seconds plus 3600
            // written as a decimal string.
            var accessToken = this._tokenStorage.GetAccessToken();
            // A refresh token on its own is never sent; if there is no access token, the request
            // carries no token headers at all.
            if (string.IsNullOrEmpty(accessToken)) return null;

            var headers = new Dictionary<string, string> { [HeaderAccessToken] = accessToken };

            var refreshToken = this._tokenStorage.GetRefreshToken();
            if (!string.IsNullOrEmpty(refreshToken))
                headers[HeaderRefreshToken] = refreshToken;

            var expiresAt = this._tokenStorage.GetExpiresAt();
            if (expiresAt.HasValue)
                headers[HeaderTokenExpiresAt] = expiresAt.Value.ToUnixTimeSeconds().ToString(System.Globalization.CultureInfo.InvariantCulture);

            return headers;
        }

        /// <summary>
        /// 응답에 서버의 자동 갱신 토큰이 담겨 있으면 계정별 저장소를 즉시 갱신합니다.
        /// </summary>
        private void ProcessTokens(HttpResponseMessage response)
        {
            // 재인증이 필요해졌다는 서버 신호 — 갱신 토큰보다 먼저 처리합니다.
            if (TryGetHeaderValue(response, HeaderClearTokens, out _))
            {
                // The clear header's presence is enough to act on; its value is ignored.
                Log.LogInformation("서버가 토큰 소거를 요청했습니다(재인증 필요). 보안 토큰을 지웁니다.");
                try
                {
                    this._tokenStorage.ClearTokens();
                }
                finally
                {
                    // finally: ClearTokens 가 예외를 던져도 알림은 정확히 1회 발생
                    this.TokensCleared?.Invoke(this, EventArgs.Empty);
                }
                // Returning here means any new-token headers in the same response are ignored, so
                // the clear signal wins.
                return;
            }

            // Without a new access token nothing is saved, even if a new refresh token or expiry
            // is present.
            if (!TryGetHeaderValue(response, HeaderNewAccessToken, out var newAccessToken))
                return;

            // If the refresh header is missing, newRefreshToken stays null and is passed to
            // SaveTokens as null.
            TryGetHeaderValue(response, HeaderNewRefreshToken, out var newRefreshToken);

            // expires_in 은 "초"입니다 — 현재 시각 + newExpiresIn 초로 만료 시각을 계산하고,
            // 파싱에 실패하면 만료 시각 없이 저장합니다.
            DateTimeOffset? newExpiresAt = null;
            if (TryGetHeaderValue(response, HeaderNewExpiresIn, out var newExpiresIn)
                && long.TryParse(newExpiresIn, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var expiresInSeconds))
            {
                // Example: an expires-in header of "3600" stores UtcNow plus one hour; "abc" fails
                // to parse, leaving the expiry null.
                newExpiresAt = DateTimeOffset.UtcNow.AddSeconds(expiresInSeconds);
            }

            // Callers run ProcessTokens before they check the status code, so tokens carried on a
            // failed response are still saved.
            this._tokenStorage.SaveTokens(
                newAccessToken,
                newRefreshToken,
                newExpiresAt);
        }

        /// <summary>
        /// Looks only at response headers, not at content headers, and returns the first value when
        /// a header repeats.
        /// </summary>
        private static bool TryGetHeaderValue(HttpResponseMessage response, string headerName, out string? value)
        {
            if (response.Headers.TryGetValues(headerName, out var headerValues))
            {
                using var enumerator = headerValues.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    value = enumerator.Current;
                    return true;
                }
            }
            value = null;
            return false;
        }

        /// <summary>계정별 저장소에 보관된 보안 토큰을 읽어 응답 객체로 돌려줍니다.</summary>
        /// <param name="cancellationToken">호출 취소를 위한 토큰.</param>
        /// <returns>저장된 보안 토큰이 포함된 응답 객체, 또는 토큰이 없으면 null.</returns>
        public async Task<SharePointAccessTokenResponse?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            // Reads storage only and makes no network call, so it never refreshes an expired
            // token.
            var accessToken = this._tokenStorage.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                return null;
            }

            var refreshToken = this._tokenStorage.GetRefreshToken();
            var expiresAt = this._tokenStorage.GetExpiresAt();
            // Example: an expiry 90 s ahead yields 90, while an expiry in the past yields 0. A
            // missing expiry also yields 0, so 0 cannot tell "expired" apart from "unknown".
            var expiresInSeconds = expiresAt.HasValue
                ? Math.Max(0, expiresAt.Value.ToUnixTimeSeconds() - DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                : 0L;

            // Awaiting a completed task does nothing except make the method truly asynchronous.
            await Task.CompletedTask.ConfigureAwait(false);

            // Storage keeps no scope or token type, so the record carries null for Scope and an
            // empty TokenType.
            return new SharePointAccessTokenResponse(accessToken, refreshToken, expiresInSeconds, null, "");
        }

        /// <summary>
        /// 서버가 실행 중일 때까지 기다린 뒤 지정 경로로 요청을 보냅니다.<br />
        /// 종료 중이거나, 서버가 준비되지 않았거나, HTTP 요청이 실패하면 로그를 남기고 null을 반환합니다.
        /// </summary>
        /// <param name="path">Elsa 서버 서비스 기본 위치로 부터 이어지는 주소.</param>
        /// <param name="content">전송할 ByteArrayContent 객체.</param>
        /// <param name="headers">요청에 추가할 헤더. 없으면 null.</param>
        /// <param name="cancellationToken">호출 취소를 위한 토큰.</param>
        /// <returns>응답 메세지, 또는 호출하지 못한 경우 null.</returns>
        /// <exception cref="System.OperationCanceledException">호출 작업이 취소된 경우 발생합니다.</exception>
        private async Task<HttpResponseMessage?> CallWithHeadersAsync(string path, ByteArrayContent content, IReadOnlyDictionary<string, string>? headers, CancellationToken cancellationToken)
        {
            // 종료 중에는 새 HTTP 요청을 시작하지 않습니다.
            if (_disposed)
            {
                // After Dispose, this returns null without waiting for the server or touching the
                // token sources.
                return null;
            }

            // The wait takes only the caller's token, so Dispose does not cut short a wait that is
            // already in progress; that case is caught later when the linked source is created.
            if (!elsaServerService.IsRunning && !await elsaServerService.WaitUntilRunningAsync(TimeSpan.FromSeconds(60), cancellationToken).ConfigureAwait(false))
            {
                Log.LogWarning("ExternalServiceHttpService - 서버가 60 초 이내에 응답하지 않아 호출을 건너뜁니다.");
                return null;
            }

            // 종료 시점(dispose)에는 실행 중인 요청도 취소합니다.
            CancellationTokenSource linkedCancellationTokenSource;
            try
            {
                // Reading Token from a source that Dispose has already released throws
                // ObjectDisposedException, which happens when shutdown occurs during the wait
                // above.
                linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this._shutdownCancellationTokenSource.Token);
            }
            catch (ObjectDisposedException)
            {
                // 대기 중에 종료된 경우에도 null 을 반환합니다.
                return null;
            }
            // Disposing the linked source after the call removes its registrations on both parent
            // tokens.
            using var linkedCancellationTokenScope = linkedCancellationTokenSource;
            try
            {
                // The caller owns the returned response and disposes it through its own using.
                return await elsaServerService.CallWithHeadersAsync(path, content, headers, linkedCancellationTokenSource.Token).ConfigureAwait(false);
            }
            // 종료로 인해 취소된 경우만 조용히 처리합니다.
            catch (OperationCanceledException) when (_disposed)
            {
                // Only cancellation seen after Dispose is swallowed; cancellation from the
                // caller's token rethrows while the service is still live.
                return null;
            }
            catch (HttpRequestException ex)
            {
                // Only HttpRequestException is logged and turned into null; any other exception
                // reaches the caller.
                Log.LogWarning("SharePoint 요청 실패 - Path: {Path}, Message: {Message}", path, ex.Message);
                return null;
            }
        }
        
        /// <summary>값을 JSON 으로 직렬화해 UTF-8 바이트 배열로 변환합니다.</summary>
        /// <param name="value">직렬화할 값</param>
        /// <returns>UTF-8 JSON 바이트 배열</returns>
        private static byte[] SerializeJsonData<T>(T value)
        {
            // Example: an UpdateFileQuery with NewParentId null produces
            // {"siteId":…,"fileId":…,"newName":…} with no newParentId key.
            var json = JsonConvert.SerializeObject(value, SnakeCaseSettings);
            return Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// 바이트 배열을 JSON 타입 메시지 컨텐츠로 변환하여 출력합니다.
        /// </summary>
        /// <param name="value">바이트 배열로 변환할 JSON 데이터</param>
        /// <returns>JSON 타입 POST 메세지 컨텐츠</returns>
        private static ByteArrayContent CreateByteArrayContent(byte[] value)
        {
            return new ByteArrayContent(value)
            {
                Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
            };
        }

        /// <summary>
        /// 파일 바이너리를 업로드용 메시지 컨텐츠로 변환합니다.
        /// </summary>
        /// <param name="value">업로드할 파일 바이너리</param>
        /// <returns>업로드 POST 메세지 컨텐츠</returns>
        private static ByteArrayContent CreateFormContent(byte[] value)
        {
            // The file bytes are sent exactly as given; only the Content-Type header is set to
            // form-urlencoded, and the body is not encoded.
            return new ByteArrayContent(value)
            {
                Headers = { ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded") }
            };
        }

        private static string GetConflictBehaviorQueryValue(SharePointConflictBehavior conflictBehavior)
        {
            // Fail, and any enum value outside the three named ones, both map to "fail".
            return conflictBehavior switch
            {
                SharePointConflictBehavior.Replace => "replace",
                SharePointConflictBehavior.Rename => "rename",
                _ => "fail"
            };
        }

        /// <summary>
        /// Shared by both uploads. A null response gives null; otherwise tokens are processed
        /// first, a non-success status gives null, and JSON null gives null.
        /// </summary>
        private async Task<SharePointItemEntry?> ReadSharePointItemAsync(HttpResponseMessage? response)
        {
            if (response == null)
            {
                return null;
            }

            ProcessTokens(response);
            if (!response.IsSuccessStatusCode)
            {
                Log.LogWarning("SharePoint 아이템 호출 실패 - StatusCode: {StatusCode}", response.StatusCode);
                return null;
            }
            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var result = JsonConvert.DeserializeObject<SharePointItemDto>(json, SnakeCaseSettings);
            return result == null ? null : ToSharePointItemEntry(result);
        }

        /// <summary>기본 토큰 발급 엔드포인트로 요청합니다.</summary>
        /// <param name="cancellationToken">호출 취소를 위한 토큰.</param>
        /// <returns>발급된 보안 토큰이 포함된 응답 객체, 또는 실패 시 null.</returns>
        public async Task<SharePointAccessTokenResponse?> LoginAsync(CancellationToken cancellationToken = default)
        {
            // 보안 토큰 발급 API 에는 빈 JSON 객체 `{}` 를 보냅니다.
            var emptyJsonBytes = System.Text.Encoding.UTF8.GetBytes("{}");
            // The login call is the only one here that sends no token headers; it passes null.
            using var emptyJsonContent = CreateByteArrayContent(emptyJsonBytes);

            // 지정된 API로 POST 요청합니다.
            using var response = await CallWithHeadersAsync(AccessTokenEndpoint, emptyJsonContent, null, cancellationToken)
                .ConfigureAwait(false);
            if (response == null || !response.IsSuccessStatusCode)
            {
                // The body is read only when a response exists, so that its text can go into the
                // warning.
                var errorContent = response == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Log.LogWarning("SharePoint 보조 토큰 로그인 실패 - StatusCode: {StatusCode}, Body: {Body}", response?.StatusCode, errorContent);
                return null;
            }

            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var dto = JsonConvert.DeserializeObject<SharePointAccessTokenResponseDto>(responseContent, SnakeCaseSettings);
            // A reply without access_token returns null and leaves storage untouched.
            if (dto?.AccessToken == null)
            {
                return null;
            }

            // 발급된 토큰은 계정별 저장소에 기록합니다.
            var tokenExpiresAt = DateTimeOffset.UtcNow.AddSeconds(dto.ExpiresIn);
            // The stored expiry is UtcNow plus ExpiresIn, so ExpiresIn = 0 stores the current time
            // as the expiry.
            this._tokenStorage.SaveTokens(dto.AccessToken, dto.RefreshToken, tokenExpiresAt);

            // ExpiresIn is the server's raw lifetime in seconds, not time remaining;
            // GetAccessTokenAsync computes remaining seconds instead.
            return new SharePointAccessTokenResponse(
                dto.AccessToken,
                dto.RefreshToken,
                dto.ExpiresIn,
                dto.Scope,
                dto.TokenType);
        }

        /// <summary>이 계정의 보안 토큰을 삭제하고 TokensCleared 를 발생시킵니다.</summary>
        public void SignOut()
        {
            // The event is raised whether or not any tokens were stored.
            try
            {
                this._tokenStorage.ClearTokens();
            }
            finally
            {
                // finally: ClearTokens 가 예외를 던져도 알림은 정확히 1회 발생
                TokensCleared?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// SharePoint 사이트를 검색합니다.
        /// </summary>
        /// <param name="query">검색 문자열</param>
        /// <param name="top">최대 결과 수</param>
        /// <param name="cancellationToken">호출 취소를 위한 토큰</param>
        /// <returns>사이트 항목 리스트, 또는 실패 시 null</returns>
        public async Task<List<SharePointSiteEntry>?> GetSiteListAsync(string? query, int? top, CancellationToken cancellationToken = default)
        {
            // Passing a null query and null top sends {}, and any search text is left for the
            // server to interpret.
            var queryObj = new SiteListQuery();
            queryObj.Search = query;
            queryObj.Top = top;

            var result = await PostAsync<SiteListQuery, SitesResponse>(SiteListEndpoint, queryObj, cancellationToken).ConfigureAwait(false);

            // A reply without a sites array yields null rather than an empty list.
            return result?.Sites?.ConvertAll(ToSharePointSiteEntry);
        }

        /// <summary>hostname 과 서버 상대 경로로 사이트 객체를 가져옵니다.</summary>
        public async Task<SharePointSiteEntry?> GetSiteByPathAsync(string hostname, string path, CancellationToken cancellationToken = default)
        {
            var query = new SiteByPathQuery { Hostname = hostname, Path = path };

            var result = await PostAsync<SiteByPathQuery, SharePointSiteDto>(SiteByPathEndpoint, query, cancellationToken).ConfigureAwait(false);
            return result == null ? null : ToSharePointSiteEntry(result);
        }

        /// <summary>사이트의 루트 항목 목록을 가져옵니다.</summary>
        public async Task<List<SharePointItemEntry>?> GetRootItemsAsync(string siteId, CancellationToken cancellationToken = default)
        {
            var query = new RootItemsQuery { SiteId = siteId };

            var result = await PostAsync<RootItemsQuery, SharePointItemsPagedResponse>(RootItemsEndpoint, query, cancellationToken).ConfigureAwait(false);

            // Only Value is read, so no paging token from this listing reaches the caller.
            return result?.Value?.ConvertAll(ToSharePointItemEntry);
        }

        /// <summary>폴더 내 항목 목록을 가져옵니다.</summary>
        public async Task<List<SharePointItemEntry>?> GetFolderItemsAsync(string siteId, string folderId, CancellationToken cancellationToken = default)
        {
            var query = new ItemsQuery { SiteId = siteId, FolderId = folderId };

            var result = await PostAsync<ItemsQuery, SharePointItemsPagedResponse>(FolderItemsEndpoint, query, cancellationToken).ConfigureAwait(false);

            return result?.Value?.ConvertAll(ToSharePointItemEntry);
        }

        /// <summary>
        /// 파일 컨텐츠를 바이너리로 다운로드합니다.
        /// </summary>
        public async Task<byte[]?> DownloadFileAsync(string siteId, string fileId, CancellationToken cancellationToken = default)
        {
            // Builds the request by hand rather than through PostAsync, because the reply is file
            // bytes, not JSON.
            var query = new FileIdQuery { SiteId = siteId, FileId = fileId };
            var body = SerializeJsonData(query);
            using var content = CreateByteArrayContent(body);

            // GetAccessTokenHeaders returns null when no token is stored, and the request is then
            // sent without token headers.
            using var response = await CallWithHeadersAsync(DownloadFileEndpoint, content, GetAccessTokenHeaders(), cancellationToken).ConfigureAwait(false);

            if (response == null)
            {
                return null;
            }

            // Token headers are applied even when the status that follows is a failure.
            ProcessTokens(response);
            if (!response.IsSuccessStatusCode)
            {
                Log.LogWarning("SharePoint 파일 다운로드 실패 - StatusCode: {StatusCode}", response.StatusCode);
                return null;
            }

            // The whole file is buffered in memory as a single array.
            return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        /// <summary>파일을 지정된 부모 폴더에 업로드합니다.</summary>
        /// <param name="siteId">대상 SharePoint site id.</param>
        /// <param name="parentId">업로드 대상 부모 폴더 id.</param>
        /// <param name="fileName">업로드 파일 이름.</param>
        /// <param name="content">파일 바이너리 내용.</param>
        /// <param name="conflictBehavior">이름 충돌 처리 정책.</param>
        /// <param name="cancellationToken">호출 취소 토큰.</param>
        public async Task<SharePointItemEntry?> UploadFileAsync(string siteId, string parentId, string fileName, byte[] content, SharePointConflictBehavior conflictBehavior, CancellationToken cancellationToken = default)
        {
            // Example: site "a,b", parent "p1", file "my file.txt" and Replace give
            // "/sharepoint/upload/sites/a%2Cb/drive-items/p1/children/my%20file.txt/content?conflictBehavior=replace".
            var encodedSiteId = Uri.EscapeDataString(siteId);
            var encodedFileName = Uri.EscapeDataString(fileName);
            var query = string.Concat(
                SiteOperationPrefix,
                encodedSiteId,
                ChildrenSegment,
                Uri.EscapeDataString(parentId),
                ItemNameSuffix,
                encodedFileName,
                ContentSegment,
                GetConflictBehaviorQueryValue(conflictBehavior));
            // The file bytes themselves are the body; no JSON wrapper is used.
            using var body = CreateFormContent(content);

            using var response = await CallWithHeadersAsync(string.Concat(UploadFileEndpoint, query), body, GetAccessTokenHeaders(), cancellationToken).ConfigureAwait(false);
            return await ReadSharePointItemAsync(response).ConfigureAwait(false);
        }

        /// <summary>파일 바이너리 내용을 새 버전으로 업데이트합니다.</summary>
        public async Task<SharePointItemEntry?> UploadFileVersionAsync(string siteId, string fileId, byte[] content, CancellationToken cancellationToken = default)
        {
            // Example: site "s" and file "f" give
            // "/sharepoint/upload-version/sites/s/drive-items/f".
            var query = SiteOperationPrefix + Uri.EscapeDataString(siteId) + "/drive-items/" + Uri.EscapeDataString(fileId);
            using var body = CreateFormContent(content);

            using var response = await CallWithHeadersAsync(string.Concat(UploadFileVersionEndpoint, query), body, GetAccessTokenHeaders(), cancellationToken).ConfigureAwait(false);

            return await ReadSharePointItemAsync(response).ConfigureAwait(false);
        }

        /// <summary>
        /// 파일을 검색합니다. <paramref name="skipToken"/>이 null 이면 첫 페이지를 요청하고, 값이 있으면 다음 페이지를 요청합니다.
        /// </summary>
        public async Task<SharePointSearchResponse?> SearchItemsAsync(string siteId, string query, int? top, string? skipToken, CancellationToken cancellationToken = default)
        {
            // Top and SkipToken are omitted when null, so a first-page request without a limit
            // sends only siteId and query.
            var searchQueryObj = new SearchFilesQuery
            {
                SiteId = siteId,
                Query = query,
                Top = top,
                SkipToken = skipToken
            };

            var result = await PostAsync<SearchFilesQuery, SharePointItemsPagedResponse>(SearchFilesEndpoint, searchQueryObj, cancellationToken).ConfigureAwait(false);

            // A missing value array becomes an empty list; NextSkipToken is null when the reply
            // has no paging.next_link.skip_token.
            return result == null
                ? null
                : new SharePointSearchResponse
                {
                    Value = result.Value?.ConvertAll(ToSharePointItemEntry) ?? new List<SharePointItemEntry>(),
                    NextSkipToken = result.Paging?.NextLink?.SkipToken
                };
        }

        /// <summary>파일 버전 내역을 가져옵니다.</summary>
        public async Task<List<SharePointFileVersionEntry>?> GetFileVersionsAsync(string siteId, string fileId, CancellationToken cancellationToken = default)
        {
            var query = new FileVersionsQuery { SiteId = siteId, FileId = fileId };

            var dto = await PostAsync<FileVersionsQuery, VersionListDto>(ListVersionsEndpoint, query, cancellationToken).ConfigureAwait(false);

            // A missing value array yields null, not an empty list.
            return dto?.Value?.ConvertAll(ToSharePointFileVersionEntry);
        }

        /// <summary>파일을 삭제합니다.</summary>
        public async Task<bool> DeleteFileAsync(string siteId, string fileId, CancellationToken cancellationToken = default)
        {
            var query = new DeleteFileQuery { SiteId = siteId, FileId = fileId };

            var result = await PostAsync<DeleteFileQuery, StatusResponseDto>(DeleteFileEndpoint, query, cancellationToken).ConfigureAwait(false);

            // Succeeds only on an exact, case-sensitive "SUCCESS"; a failed call, a missing status
            // or any other text all give false.
            return result != null && string.Equals(result.Status, StatusSuccess, StringComparison.Ordinal);
        }

        /// <summary>SharePoint 폴더를 삭제합니다.</summary>
        public async Task<bool> DeleteFolderAsync(string siteId, string folderId, bool recursive, CancellationToken cancellationToken = default)
        {
            // Recursive is always sent, including when it is false.
            var query = new DeleteFolderQuery { SiteId = siteId, FolderId = folderId, Recursive = recursive };

            var result = await PostAsync<DeleteFolderQuery, StatusResponseDto>(DeleteFolderEndpoint, query, cancellationToken).ConfigureAwait(false);

            return result != null && string.Equals(result.Status, StatusSuccess, StringComparison.Ordinal);
        }

        /// <summary>SharePoint 파일 이름을 변경하거나 다른 폴더로 이동합니다.</summary>
        public async Task<SharePointItemEntry?> UpdateFileAsync(string siteId, string fileId, string? newName, string? newParentId, CancellationToken cancellationToken = default)
        {
            if (newName == null && newParentId == null)
            {
                // Because the method is async, this exception is stored in the returned task and
                // surfaces when that task is awaited, before any request is made.
                throw new ArgumentException("새 이름 또는 새 부모 폴더 중 하나는 지정해야 합니다.", nameof(newName));
            }

            var query = new UpdateFileQuery
            {
                SiteId = siteId,
                FileId = fileId,
                NewName = newName,
                NewParentId = newParentId
            };

            var result = await PostAsync<UpdateFileQuery, SharePointItemDto>(UpdateFileEndpoint, query, cancellationToken).ConfigureAwait(false);
            return result == null ? null : ToSharePointItemEntry(result);
        }

        /// <summary>SharePoint 폴더 이름을 변경하거나 다른 폴더로 이동합니다.</summary>
        public async Task<SharePointItemEntry?> UpdateFolderAsync(string siteId, string folderId, string? newName, string? newParentId, CancellationToken cancellationToken = default)
        {
            if (newName == null && newParentId == null)
            {
                // Same rule as UpdateFileAsync: at least one of the two must be non-null before
                // any request is built.
                throw new ArgumentException("새 이름 또는 새 부모 폴더 중 하나는 지정해야 합니다.", nameof(newName));
            }

            var query = new UpdateFolderQuery
            {
                SiteId = siteId,
                FolderId = folderId,
                NewName = newName,
                NewParentId = newParentId
            };

            var result = await PostAsync<UpdateFolderQuery, SharePointItemDto>(UpdateFolderEndpoint, query, cancellationToken).ConfigureAwait(false);
            return result == null ? null : ToSharePointItemEntry(result);
        }

        /// <summary>SharePoint 폴더를 생성합니다.</summary>
        public async Task<SharePointItemEntry?> CreateFolderAsync(string siteId, string parentId, string name, SharePointConflictBehavior conflictBehavior, CancellationToken cancellationToken = default)
        {
            // Unlike uploads, which encode the conflict choice in the path, folder creation sends
            // it as a JSON field.
            var query = new CreateFolderQuery
            {
                SiteId = siteId,
                ParentId = parentId,
                Name = name,
                ConflictBehavior = GetConflictBehaviorQueryValue(conflictBehavior)
            };

            var result = await PostAsync<CreateFolderQuery, SharePointItemDto>(CreateFolderEndpoint, query, cancellationToken).ConfigureAwait(false);
            return result == null ? null : ToSharePointItemEntry(result);
        }

        /// <summary>
        /// 특정 버전의 파일 컨텐츠를 다운로드합니다.
        /// </summary>
        public async Task<byte[]?> DownloadFileVersionAsync(string siteId, string fileId, string versionId, CancellationToken cancellationToken = default)
        {
            var query = new DownloadVersionQuery { SiteId = siteId, FileId = fileId, VersionId = versionId };
            var body = SerializeJsonData(query);
            using var content = CreateByteArrayContent(body);

            // Same flow as DownloadFileAsync: tokens are processed first, then a non-success
            // status yields null.
            using var response = await CallWithHeadersAsync(DownloadVersionEndpoint, content, GetAccessTokenHeaders(), cancellationToken).ConfigureAwait(false);

            if (response == null)
            {
                return null;
            }

            ProcessTokens(response);
            if (!response.IsSuccessStatusCode)
            {
                Log.LogWarning("SharePoint 버전 다운로드 실패 - StatusCode: {StatusCode}", response.StatusCode);
                return null;
            }

            return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// 현재 인증된 사용자 정보를 가져옵니다.
        /// </summary>
        public async Task<SharePointUserEntry?> GetCurrentUserAsync(CancellationToken cancellationToken = default)
        {
            var query = new EmptyQuery();

            var result = await PostAsync<EmptyQuery, GraphUserResponseDto>(GraphMeEndpoint, query, cancellationToken).ConfigureAwait(false);

            // A reply without a user object gives null; a user without an id maps to an empty Id.
            return result?.User == null ? null : ToSharePointUserEntry(result.User);
        }

        /// <summary>
        /// 파일을 체크아웃합니다.
        /// </summary>
        /// <returns>서버가 성공 상태를 돌려준 경우에만 true.</returns>
        public async Task<bool> CheckoutFileAsync(string siteId, string fileId, CancellationToken cancellationToken = default)
        {
            var query = new CheckoutQuery { SiteId = siteId, FileId = fileId };

            var result = await PostAsync<CheckoutQuery, StatusResponseDto>(CheckoutFileEndpoint, query, cancellationToken).ConfigureAwait(false);

            // Same rule as the deletes: only an exact "SUCCESS" counts as done.
            return result != null && string.Equals(result.Status, StatusSuccess, StringComparison.Ordinal);
        }

        /// <summary>
        /// 파일을 체크인합니다.
        /// </summary>
        /// <param name="comment">새 버전에 첨부할 코멘트.</param>
        /// <param name="checkInAs">버전 증가 방식. null 이면 필드를 보내지 않습니다.</param>
        /// <returns>서버가 성공 상태를 돌려준 경우에만 true.</returns>
        public async Task<bool> CheckinFileAsync(string siteId, string fileId, string? comment, SharePointCheckInAs? checkInAs, CancellationToken cancellationToken = default)
        {
            // A null comment or a null checkInAs is left out of the body, so the server applies
            // its own defaults.
            var query = new CheckinQuery
            {
                SiteId = siteId,
                FileId = fileId,
                Comment = comment,
                CheckInAs = checkInAs.HasValue ? ToWireCheckInAs(checkInAs.Value) : null
            };

            var result = await PostAsync<CheckinQuery, StatusResponseDto>(CheckinFileEndpoint, query, cancellationToken).ConfigureAwait(false);

            return result != null && string.Equals(result.Status, StatusSuccess, StringComparison.Ordinal);
        }

        /// <summary>
        /// SharePoint/Graph 파일 드라이브 항목에 대한 공유 링크를 생성합니다.
        /// </summary>
        public async Task<SharePointSharingLink?> CreateSharingLinkAsync(
            string siteId,
            string fileId,
            SharePointSharingLinkAccess access,
            bool? allowDownload,
            DateTimeOffset? expirationDateTime,
            string? password,
            CancellationToken cancellationToken = default)
        {
            // Only the expiry is converted here; a null password and a null allowDownload are
            // omitted from the JSON.
            var query = new CreateSharingLinkQuery
            {
                SiteId = siteId,
                FileId = fileId,
                Access = GetSharingLinkAccessQueryValue(access),
                AllowDownload = allowDownload,
                Password = password,
                ExpirationDateTime = expirationDateTime?.ToString("O", System.Globalization.CultureInfo.InvariantCulture)
            };

            var result = await PostAsync<CreateSharingLinkQuery, SharingLinkResponseDto>(CreateSharingLinkEndpoint, query, cancellationToken).ConfigureAwait(false);
            return result == null ? null : ToSharePointSharingLink(result);
        }

        /// <summary>
        /// 생성된 공유 링크를 삭제합니다.
        /// </summary>
        public async Task<bool> DeleteSharingLinkAsync(string siteId, string fileId, string permissionId, CancellationToken cancellationToken = default)
        {
            // The permission id is the PermissionId taken from the link record that
            // CreateSharingLinkAsync returned.
            var query = new DeleteSharingLinkQuery
            {
                SiteId = siteId,
                FileId = fileId,
                PermissionId = permissionId
            };

            var result = await PostAsync<DeleteSharingLinkQuery, StatusResponseDto>(DeleteSharingLinkEndpoint, query, cancellationToken).ConfigureAwait(false);

            return result != null && string.Equals(result.Status, StatusSuccess, StringComparison.Ordinal);
        }

        /// <summary>
        /// 키워드·확장자·크기·날짜·사이트·정렬·페이지 조건으로 문서를 검색합니다.
        /// </summary>
        /// <param name="query">검색 조건.</param>
        /// <param name="cancellationToken">호출 취소를 위한 토큰.</param>
        /// <returns>검색 결과, 또는 실패 시 null.</returns>
        public async Task<SharePointAdvancedSearchResponse?> SearchItemsAdvancedAsync(SharePointAdvancedSearchQuery query, CancellationToken cancellationToken = default)
        {
            // 요청 DTO 를 조립합니다.
            var dto = new AdvancedSearchQueryDto
            {
                Query = query.Keyword,
                FileExtensions = query.FileExtensions,
                Size = query.SizeRange is { } sr ? new RangeFilterDto { Min = sr.Min, Max = sr.Max } : null,
                CreatedAt = ConvertDateTimeRange(query.CreatedAtRange),
                UpdatedAt = ConvertDateTimeRange(query.UpdatedAtRange),
                SiteIds = query.SiteIds,
                Sort = query.Sort is { } s ? new SortDto { Property = s.Property, Desc = s.IsDescending } : null,
                From = query.From,
                PageSize = query.Size
            };

            // The body keeps only the filters that are set: null ranges, sort and lists are
            // omitted, and a date range sends only the bounds it has.
            var result = await PostAsync<AdvancedSearchQueryDto, AdvancedSearchResponseDto>(AdvancedSearchEndpoint, dto, cancellationToken).ConfigureAwait(false);

            // A missing value array becomes an empty list, and a missing total reads as 0.
            return result == null
                ? null
                : new SharePointAdvancedSearchResponse
                {
                    Value = result.Value?.ConvertAll(ToSharePointItemEntry) ?? new List<SharePointItemEntry>(),
                    Total = result.Total,
                    NextFrom = result.NextFrom
                };
        }

        /// <summary>
        /// Missing id or URL become empty strings; the link's type and scope stay null when the
        /// link object is absent.
        /// </summary>
        private static SharePointSharingLink ToSharePointSharingLink(SharingLinkResponseDto dto)
        {
            return new SharePointSharingLink
            {
                PermissionId = dto.Id ?? string.Empty,
                WebUrl = dto.Link?.WebUrl ?? string.Empty,
                Type = dto.Link?.Type,
                Scope = dto.Link?.Scope,
                ExpirationDateTime = ParseDateTimeOffset(dto.ExpirationDateTime),
                HasPassword = dto.HasPassword
            };
        }

        /// <summary>
        /// Open maps to "view", Company to "org" and Collaborators to "edit"; any undefined value
        /// also maps to "view".
        /// </summary>
        private static string GetSharingLinkAccessQueryValue(SharePointSharingLinkAccess access)
        {
            return access switch
            {
                SharePointSharingLinkAccess.Open => "view",
                SharePointSharingLinkAccess.Company => "org",
                SharePointSharingLinkAccess.Collaborators => "edit",
                _ => "view"
            };
        }

        /// <summary>체크인 버전 증가 방식을 wire 문자열로 매핑합니다. Minor 외에는 모두 major 입니다.</summary>
        private static string ToWireCheckInAs(SharePointCheckInAs checkInAs)
        {
            return checkInAs == SharePointCheckInAs.Minor ? "minor" : "major";
        }

        /// <summary>
        /// A null range gives null, so the whole filter is dropped; each bound becomes round-trip
        /// text, or null.
        /// </summary>
        private static DateRangeFilterDto? ConvertDateTimeRange(SharePointDateTimeRange? range)
        {
            if (range == null) return null;
            return new DateRangeFilterDto
            {
                From = range.From?.ToString("O", System.Globalization.CultureInfo.InvariantCulture),
                To = range.To?.ToString("O", System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        /// <summary>사용자 DTO를 SharePointUserEntry 로 변환합니다.</summary>
        private static SharePointUserEntry ToSharePointUserEntry(GraphUserDto dto) => new()
        {
            Id = dto.Id ?? string.Empty,
            DisplayName = dto.DisplayName,
            Mail = dto.Mail,
            UserPrincipalName = dto.UserPrincipalName
        };

        /// <summary>DTO를 내부 SharePointSiteEntry 로 변환합니다.</summary>
        private static SharePointSiteEntry ToSharePointSiteEntry(SharePointSiteDto dto) => new()
        {
            Id = dto.Id ?? string.Empty,
            Name = dto.Name ?? string.Empty,
            DisplayName = dto.DisplayName ?? string.Empty,
            WebUrl = dto.WebUrl ?? string.Empty,
            Description = dto.Description
        };

        /// <summary>DTO를 내부 SharePointItemEntry 로 변환합니다.</summary>
        private static SharePointItemEntry ToSharePointItemEntry(SharePointItemDto dto) => new()
        {
            Id = dto.Id ?? string.Empty,
            Name = dto.Name ?? string.Empty,
            Size = dto.Size ?? 0,
            WebUrl = dto.WebUrl,
            IsFolder = dto.Folder != null,
            MimeType = dto.File?.MimeType,
            CreatedDateTime = ParseDateTimeOffset(dto.CreatedDateTime),
            LastModifiedDateTime = ParseDateTimeOffset(dto.LastModifiedDateTime),
            ParentId = dto.ParentReference?.Id
        };

        /// <summary>버전 DTO를 내부 SharePointFileVersionEntry 로 변환합니다.</summary>
        private static SharePointFileVersionEntry ToSharePointFileVersionEntry(FileVersionDto dto) => new()
        {
            Id = dto.Id ?? string.Empty,
            Size = dto.Size ?? 0,
            LastModifiedDateTime = ParseDateTimeOffset(dto.LastModifiedDateTime),
            LastModifiedBy = dto.LastModifiedBy?.User?.DisplayName
        };

        /// <summary>
        /// Text without an offset is read as UTC, and the result is shifted to offset zero; for
        /// example T10:00:00+09:00 becomes 01:00:00+00:00. Unparseable text returns null rather
        /// than throwing.
        /// </summary>
        private static DateTimeOffset? ParseDateTimeOffset(string? value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            return DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var parsed) ? parsed : (DateTimeOffset?)null;
        }
    }
}

/*
 * Sends text to the local server's parse endpoint and turns the JSON reply into the plugin's
 * HlinkResponse model. Parse first makes sure the server service is running, waiting up to 60
 * seconds if needed. It then posts a UTF-8 JSON body, checks the HTTP status and the reply's
 * status field, and passes the deserialized DTOs through a chain of static converters: response,
 * paragraph, row, cell, link. Failures while sending and reading are logged and reported as a null
 * result, while cancellation by the caller's token is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Elsa.Lib;
using Elsa.Plugins.Hlink;
using Elsa.Services.ElsaServer;

namespace Elsa.Services.Hlink
{
    /// <summary>
    /// HTTP サーバー (POST /api/hlink/parse) に接続する Hlink サービスの実装
    /// </summary>
    public class HlinkHttpService : IHlinkService, IDisposable
    {
        /// <summary>
        /// All HTTP traffic goes through this service's CallAsync; this class creates no HttpClient
        /// of its own.
        /// </summary>
        private readonly IElsaServerService _elsaServerService;
        private ILogger? _logger;

        /// <summary>
        /// HlinkHttpService の新しいインスタンスを初期化します
        /// </summary>
        public HlinkHttpService(IElsaServerService elsaServerService)
        {
            _elsaServerService = elsaServerService;
        }

        /// <summary>
        /// Created on first use and cached in _logger for later calls.
        /// </summary>
        private ILogger? Logger => _logger ??= ElsaLogger.Instance.CreateLogger<HlinkHttpService>();

        public void Dispose()
        {
        }

        /// <summary>
        /// Hlink 解析を実行します
        /// </summary>
        /// <param name="parseText">検索対象テキスト</param>
        /// <param name="jkgStyle">受給者書式識別コード（任意）</param>
        /// <param name="houCd">法別コード（任意）</param>
        /// <param name="naiyoGzYmd">資格取得予定日（任意, yyyyMMdd）</param>
        /// <param name="cancellationToken">キャンセル トークン</param>
        /// <returns>解析結果。通信エラー時は null</returns>
        public async Task<HlinkResponse?> Parse(string parseText, string? jkgStyle = null, string? houCd = null, string? naiyoGzYmd = null, CancellationToken cancellationToken = default)
        {
            // parseText must not be null: it is read here, outside the try block, so a null would
            // throw instead of yielding a null result.
            Logger?.LogInformation("Hlink HTTP 解析開始. TextLength={Length}", parseText.Length);

            // Elsa サーバー起動完了を待機（最大 60 秒）
            if (!_elsaServerService.IsRunning)
            {
                // Only reached when the server is not yet running. A false result ends the call
                // with null. Any exception from this wait occurs outside the try block and reaches
                // the caller.
                var ready = await _elsaServerService.WaitUntilRunningAsync(
                    TimeSpan.FromSeconds(60), cancellationToken).ConfigureAwait(false);
                if (!ready)
                {
                    Logger?.LogWarning("Elsa サーバーが起動完了しないため、Hlink HTTP 解析をスキップします.");
                    return null;
                }
            }

            // Anonymous object whose member names become the JSON keys exactly as written.
            var requestBody = new
            {
                parseText,
                jkgStyle = jkgStyle,
                houCd = houCd,
                naiyoGzYmd = naiyoGzYmd
            };

            var json = JsonConvert.SerializeObject(requestBody, SharedJsonSerializerSettings.IgnoreNull);
            // Sent as raw UTF-8 bytes with a bare application/json content type, so the header
            // carries no charset parameter.
            using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                // Passes ResponseContentRead along with the caller's token; the using declaration
                // disposes the response on every exit from the try block.
                using var res = await _elsaServerService.CallAsync("/api/hlink/parse", content, null, null, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                // A null response stands for a send that failed inside the server service, and it
                // is handled like any other failure.
                if (res == null)
                {
                    Logger?.LogWarning("Hlink HTTP 解析: サーバー向けリクエストの送信に失敗しました.");
                    return null;
                }

                if (!res.IsSuccessStatusCode)
                {
                    // エラー本文に含まれる日本語が文字化けしないよう UTF-8 で明示的にデコードして記録する
                    var errorBytes = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var errorBody = Encoding.UTF8.GetString(errorBytes);
                    Logger?.LogWarning("Hlink HTTP 解析 失敗. Status={Status} Body={Body}", res.StatusCode, errorBody);
                    return null;
                }

                // Read as bytes and decoded as UTF-8 explicitly, so decoding does not depend on
                // the charset the server declares.
                var responseBytes = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var responseJson = Encoding.UTF8.GetString(responseBytes);
                var dto = JsonConvert.DeserializeObject<HlinkParseResponseDto>(responseJson);

                // Success needs status "01" and a non-null Result. A null dto, for example from a
                // body of "null", already fails the first test, so dto.Result is never read
                // through a null reference.
                if (dto?.Status != "01" || dto.Result == null)
                {
                    Logger?.LogWarning("Hlink HTTP 解析 失敗. Message={Message}", dto?.Message);
                    return null;
                }

                // An empty Result list yields an HlinkResponse with no results rather than null.
                var response = ConvertResponse(dto.Result);
                Logger?.LogInformation("Hlink HTTP 解析 成功");
                return response;
            }
            catch (HttpRequestException ex)
            {
                // Transport failures are logged as warnings with only the message, not the stack
                // trace.
                Logger?.LogWarning("Hlink HTTP 解析: 通信エラー {Message}", ex.Message);
                return null;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // キャンセル時は握りつぶさず上位に伝播する
                throw;
            }
            catch (Exception ex)
            {
                // OperationCanceledException also lands here when the caller's token was not
                // cancelled, so such cancellations come back as null.
                Logger?.LogError(ex, "Hlink HTTP 解析 で予期しないエラー");
                return null;
            }
        }

        #region DTO 変換

        /// <summary>
        /// Keeps one HlinkResult per result DTO, in order; a result whose Paragraphs is null gets
        /// an empty paragraph list.
        /// </summary>
        private static HlinkResponse ConvertResponse(List<HlinkResultDto> resultDtos)
        {
            var results = resultDtos.Select(r => new HlinkResult(
                r.Paragraphs?
                    .Select(ConvertParagraph)
                    .ToList() ?? new List<HlinkParagraph>()
            )).ToList();
            return new HlinkResponse(results);
        }

        /// <summary>
        /// Chooses the paragraph kind from whichever branch is non-null, checking Text first; the
        /// unused slot of HlinkParagraph is passed as null.
        /// </summary>
        private static HlinkParagraph ConvertParagraph(HlinkParagraphDto dto)
        {
            if (dto.Text != null)
            {
                // Missing strings become empty and a missing offset becomes 0. For example,
                // {"text":"a"} yields poskey "", offset 0 and an empty link list.
                var text = new HlinkTextParagraph(
                    poskey: dto.Text.Poskey ?? string.Empty,
                    text: dto.Text.Text ?? string.Empty,
                    offset: (ulong)(dto.Text.Offset ?? 0),
                    linkInfoList: dto.Text.LinkInfoList?.Select(ConvertLink).ToList() ?? new List<Link>()
                );
                return new HlinkParagraph(ParagraphKind.Text, text, null);
            }

            if (dto.CellGroup != null)
            {
                var cellGroup = new CellGroup(
                    poskey: dto.CellGroup.Poskey ?? string.Empty,
                    trs: dto.CellGroup.TrList?.Select(ConvertTr).ToList() ?? new List<Elsa.Plugins.Hlink.Tr>()
                );
                return new HlinkParagraph(ParagraphKind.CellGroup, null, cellGroup);
            }

            return new HlinkParagraph(ParagraphKind.Unknown, null, null);
        }

        private static Elsa.Plugins.Hlink.Tr ConvertTr(HlinkTrDto dto)
        {
            // Case-sensitive comparison: "header" or null becomes Data.
            var cellType = dto.CellType == "Header" ? CellType.Header : CellType.Data;
            var cells = dto.CellList?.Select(ConvertCell).ToList() ?? new List<Elsa.Plugins.Hlink.Cell>();
            return new Elsa.Plugins.Hlink.Tr(cellType, cells);
        }

        private static Elsa.Plugins.Hlink.Cell ConvertCell(HlinkCellDto dto)
        {
            var linkInfos = dto.LinkInfoList?.Select(ConvertLink).ToList() ?? new List<Link>();
            // All four numeric fields default to 0 when absent, so a cell without rowspan or
            // colspan gets 0 for both, not 1.
            return new Elsa.Plugins.Hlink.Cell(
                text: dto.Text ?? string.Empty,
                linkInfoList: linkInfos,
                offset: (ulong)(dto.Offset ?? 0),
                columnNo: (ulong)(dto.ColumnNo ?? 0),
                rowspan: (ulong)(dto.Rowspan ?? 0),
                colspan: (ulong)(dto.Colspan ?? 0)
            );
        }

        private static Link ConvertLink(HlinkLinkDto dto)
        {
            var linkType = ConvertLinkType(dto.LinkType);
            var futekikaku = ConvertFutekikakuType(dto.Futekikaku);
            // ErrorInfo stays null when the DTO has none; when it is present, each missing field
            // becomes an empty string.
            var errorInfo = dto.ErrorInfo != null
                ? new ErrorInfo(
                    errorCd: dto.ErrorInfo.ErrorCd ?? string.Empty,
                    errorMessage: dto.ErrorInfo.ErrorMessage ?? string.Empty)
                : null;
            // Every argument gets a non-null default except keisyoLinkIndex, which keeps null, and
            // errorInfo.
            return new Link(
                linkType: linkType,
                offset: (ulong)(dto.Offset ?? 0),
                length: (ulong)(dto.Length ?? 0),
                jttCd: dto.JttCd ?? string.Empty,
                houCd: dto.HouCd ?? string.Empty,
                houSbtName: dto.HouSbtName ?? string.Empty,
                houName: dto.HouName ?? string.Empty,
                poskeyFrom: dto.PoskeyFrom ?? string.Empty,
                poskeyTo: dto.PoskeyTo ?? string.Empty,
                deleteFlg: dto.DeleteFlg ?? false,
                futekikaku: futekikaku,
                hyoKeisyo: dto.HyoKeisyo ?? false,
                index: (ulong)(dto.Index ?? 0),
                keisyoLinkIndex: dto.KeisyoLinkIndex.HasValue ? (ulong?)dto.KeisyoLinkIndex.Value : null,
                inyouSysKbn: dto.InyouSysKbn ?? string.Empty,
                errorInfo: errorInfo
            );
        }

        /// <summary>
        /// Exact, case-sensitive matches; any other string or null falls to LinkType.Unknown, so
        /// unexpected values do not throw.
        /// </summary>
        private static LinkType ConvertLinkType(string? linkType) => linkType switch
        {
            "Stkd" => LinkType.Stkd,
            "Karu" => LinkType.Karu,
            "Gizi" => LinkType.Gizi,
            "GiziInyou" => LinkType.GiziInyou,
            "Ryri" => LinkType.Ryri,
            "Keisyo" => LinkType.Keisyo,
            "Stmem" => LinkType.Stmem,
            _ => LinkType.Unknown
        };

        /// <summary>
        /// A null, unknown or differently cased value counts as No.
        /// </summary>
        private static FutekikakuType ConvertFutekikakuType(string? futekikaku) => futekikaku switch
        {
            "Yes" => FutekikakuType.Yes,
            "Likely" => FutekikakuType.Likely,
            _ => FutekikakuType.No
        };

        #endregion
    }
}

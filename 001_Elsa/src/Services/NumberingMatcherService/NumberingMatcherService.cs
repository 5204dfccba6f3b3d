/*
 * Wraps three endpoints of a local server: number matching for paragraphs, resolving paragraph
 * references, and planning how references are renumbered. Each public method follows the same
 * path. It returns an empty array when there is nothing to send, waits a bounded time for the
 * server if it is not running, builds compact JSON with Newtonsoft JObject builders, posts it
 * through the injected server service, decodes the reply as UTF-8 and hands it to a matching parse
 * method. Every failure along the way is logged as a warning and becomes null, so callers can tell
 * null (failed) apart from an empty list (nothing to do or no results). The ToJObject overloads
 * write numbering structures, and ParseNumbering, ParseBranch and ParseInformation read them back
 * using the same key constants.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Services.ElsaServer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Services.NumberingMatcherService;

/// <summary>
/// elsa-serverで稼働するNumberingMatch機能へのHTTPラッパー。
/// <para>
/// サーバ未起動・失敗応答・応答解析失敗のときは null を返す。
/// </para>
/// </summary>
public sealed class NumberingMatcherService : INumberingMatcherService
{
    /// <summary>
    /// Upper bound on how long each of the three public methods waits for the server to start
    /// before giving up and returning null.
    /// </summary>
    private static readonly TimeSpan ServerStartTimeout = TimeSpan.FromSeconds(60);

    private readonly IElsaServerService _serverService;

    public NumberingMatcherService(IElsaServerService elsaServerService)
    {
        _serverService = elsaServerService;
    }

    /// <summary>
    /// Resolved from the shared logger factory on every access; the null-conditional calls below
    /// skip logging when no logger is returned.
    /// </summary>
    private static ILogger? Logger => ElsaLogger.Instance.CreateLogger("NumberingMatcherService");

    /// <inheritdoc />
    public async Task<IReadOnlyList<ParagraphMatchResult>?> FindNumberingsAsync(
        IReadOnlyList<ParagraphMatchRequest> paragraphs,
        Locale locale,
        CancellationToken cancellationToken = default)
    {
        // Empty input returns before any server wait or HTTP call, and the result is an empty
        // array rather than null, so callers see success with no results.
        if (paragraphs.Count == 0)
        {
            return Array.Empty<ParagraphMatchResult>();
        }

        // サーバが未起動なら、上限付きで起動を待つ。
        if (!_serverService.IsRunning)
        {
            // The caller's cancellation token is passed through, so the wait can end early; a
            // false result here means the server did not come up in time.
            var ready = await _serverService.WaitUntilRunningAsync(ServerStartTimeout, cancellationToken).ConfigureAwait(false);
            if (!ready)
            {
                Logger?.LogWarning("elsa-serverが起動していないためNumberingMatcherService.FindNumberingsを呼び出せません");
                return null;
            }
        }

        var requestJson = BuildRequestJson(paragraphs, locale);

        // The JSON string is encoded to UTF-8 bytes explicitly, so the content type is set in a
        // separate step instead of by a string content helper.
        using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(requestJson));
        content.Headers.ContentType = new MediaTypeHeaderValue(ElsaConstant.ApplicationJson);

        // ResponseContentRead makes the call finish only after the whole body is buffered, so the
        // body read below does not stream from the network.
        HttpResponseMessage? response = await _serverService.CallAsync(
            ElsaConstant.NumberingMatcherPath,
            content,
            null,
            null,
            HttpCompletionOption.ResponseContentRead,
            cancellationToken).ConfigureAwait(false);

        // A using statement accepts a null variable and simply skips disposal, so the response is
        // disposed on every path that follows, including the early returns.
        using (response)
        {
            // A null response from CallAsync is logged as a cancelled request and reported to the
            // caller as null, not as an exception.
            if (response == null)
            {
                Logger?.LogWarning("NumberingMatcherServiceへの要求がキャンセルされました");
                return null;
            }

            // 明示的にUTF-8でデコードする
            var responseBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var responseBody = Encoding.UTF8.GetString(responseBytes);

            // A non-success status and a blank or whitespace-only body are both treated as
            // failure; the body length goes into the log to help tell these cases apart.
            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(responseBody))
            {
                Logger?.LogWarning($"NumberingMatcherServiceが失敗を返しました: status={response.StatusCode}, length={responseBody?.Length ?? 0}");
                return null;
            }

            try
            {
                // ParseResponse throws on invalid JSON or a non-ok status field; this catch turns
                // every such exception into a logged warning and a null result.
                return ParseResponse(responseBody);
            }
            catch (Exception ex)
            {
                Logger?.LogWarning($"FindNumberingsの応答解析に失敗しました: {ex.Message}");
                return null;
            }
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ReferenceResolveResult>?> ResolveNumberingReferencesAsync(
        IReadOnlyList<Models.VirtualParagraph> paragraphs,
        IReadOnlyDictionary<Ulid, Models.NumberedParagraph> numberedParagraphMap,
        IReadOnlyList<ReferenceResolveRequest> anchors,
        CancellationToken cancellationToken = default)
    {
        // Only an empty anchor list short-circuits; an empty paragraph list is still sent to the
        // server as long as there are anchors.
        if (anchors.Count == 0)
        {
            return Array.Empty<ReferenceResolveResult>();
        }

        // FindNumberingsAsync同様、サーバが未起動なら上限付きで起動を待つ。
        if (!_serverService.IsRunning)
        {
            var ready = await _serverService.WaitUntilRunningAsync(ServerStartTimeout, cancellationToken).ConfigureAwait(false);
            if (!ready)
            {
                Logger?.LogWarning("elsa-serverが起動していないためNumberingMatcherService.ResolveNumberingReferencesを呼び出せません");
                return null;
            }
        }

        // The paragraph list and the map are both needed because numbering for each paragraph is
        // looked up by its ID in the map while the request is built.
        var requestJson = BuildResolveRequestJson(paragraphs, numberedParagraphMap, anchors);

        using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(requestJson));
        content.Headers.ContentType = new MediaTypeHeaderValue(ElsaConstant.ApplicationJson);

        HttpResponseMessage? response = await _serverService.CallAsync(
            ElsaConstant.ResolveReferencePath,
            content,
            null,
            null,
            HttpCompletionOption.ResponseContentRead,
            cancellationToken).ConfigureAwait(false);

        using (response)
        {
            if (response == null)
            {
                Logger?.LogWarning("NumberingMatcherServiceへの要求がキャンセルされました");
                return null;
            }

            // 明示的にUTF-8でデコードする
            var responseBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var responseBody = Encoding.UTF8.GetString(responseBytes);

            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(responseBody))
            {
                Logger?.LogWarning($"NumberingMatcherServiceが失敗を返しました: status={response.StatusCode}, length={responseBody?.Length ?? 0}");
                return null;
            }

            try
            {
                return ParseResolveResponse(responseBody);
            }
            catch (Exception ex)
            {
                Logger?.LogWarning($"ResolveNumberingReferencesの応答解析に失敗しました: {ex.Message}");
                return null;
            }
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ReferenceRenumberPlan>?> PlanReferenceRenumberingAsync(
        IReadOnlyList<Models.VirtualParagraph> paragraphs,
        IReadOnlyDictionary<Ulid, Models.NumberedParagraph> numberedParagraphMap,
        IReadOnlyList<ReferenceRenumberRequest> anchors,
        CancellationToken cancellationToken = default)
    {
        // Same contract as the other two methods: no anchors means an empty plan list, and null is
        // kept for failures.
        if (anchors.Count == 0)
        {
            return Array.Empty<ReferenceRenumberPlan>();
        }

        // サーバが未起動なら、上限付きで起動を待つ。
        if (!_serverService.IsRunning)
        {
            var ready = await _serverService.WaitUntilRunningAsync(ServerStartTimeout, cancellationToken);
            if (!ready)
            {
                Logger?.LogWarning("elsa-serverが起動していないためNumberingMatcherService.PlanReferenceRenumberingを呼び出せません");
                return null;
            }
        }

        // The renumber request carries more per-paragraph and per-anchor data than the resolve
        // request; see BuildRenumberRequestJson.
        var requestJson = BuildRenumberRequestJson(paragraphs, numberedParagraphMap, anchors);

        using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(requestJson));
        content.Headers.ContentType = new MediaTypeHeaderValue(ElsaConstant.ApplicationJson);

        HttpResponseMessage? response = await _serverService.CallAsync(
            ElsaConstant.PlanRenumberPath,
            content,
            null,
            null,
            HttpCompletionOption.ResponseContentRead,
            cancellationToken);

        using (response)
        {
            if (response == null)
            {
                Logger?.LogWarning("NumberingMatcherServiceへの要求がキャンセルされました");
                return null;
            }

            // 明示的にUTF-8でデコードする
            var responseBytes = await response.Content.ReadAsByteArrayAsync();
            var responseBody = Encoding.UTF8.GetString(responseBytes);

            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(responseBody))
            {
                Logger?.LogWarning($"NumberingMatcherServiceが失敗を返しました: status={response.StatusCode}, length={responseBody?.Length ?? 0}");
                return null;
            }

            try
            {
                // Plans come back in the order of the server's response array; entries that are
                // not JSON objects are dropped during parsing.
                return ParseRenumberPlanResponse(responseBody);
            }
            catch (Exception ex)
            {
                Logger?.LogWarning($"PlanReferenceRenumberingの応答解析に失敗しました: {ex.Message}");
                return null;
            }
        }
    }

    /// <summary>
    /// 番号照合の要求JSONを組み立てる。
    /// </summary>
    private static string BuildRequestJson(IReadOnlyList<ParagraphMatchRequest> paragraphs, Locale locale)
    {
        // Each paragraph becomes one object with its id and its text, with a null text sent as an
        // empty string; optional fields are added only when present.
        var paragraphArray = new JArray();

        foreach (var paragraph in paragraphs)
        {
            var item = new JObject
            {
                ["id"] = paragraph.Id,
                ["text"] = paragraph.Text ?? string.Empty,
            };

            // The context is serialized with the Numbering overload of ToJObject, so it carries
            // only the jou, kou and gou levels that are set.
            if (paragraph.Context != null)
            {
                item["context"] = ToJObject(paragraph.Context);
            }

            // 箇条書き情報は「存在するときだけ」載せる。不在はキー省略で表現する。
            if (paragraph.ListLabel != null)
            {
                item["listLabel"] = paragraph.ListLabel;
            }

            // The checks test HasValue, not the value itself, so a list level of 0 is still sent
            // as "listLevel": 0.
            if (paragraph.ListLevel.HasValue)
            {
                item["listLevel"] = paragraph.ListLevel.Value;
            }

            if (paragraph.ListValue.HasValue)
            {
                item["listValue"] = paragraph.ListValue.Value;
            }

            // true の段落にのみキーを載せる。
            if (paragraph.ParseBranch)
            {
                // A false flag and an absent key mean the same thing to this request, which keeps
                // the payload smaller for most paragraphs.
                item["parseBranch"] = true;
            }

            paragraphArray.Add(item);
        }

        // Only this request carries lang and app at the top level; the resolve and renumber
        // requests send just the paragraph and reference arrays.
        var request = new JObject
        {
            ["lang"] = ToAppLabel(locale),
            ["app"] = ElsaConstant.AppName,
            ["lastParagraphs"] = paragraphArray,
        };

        // Formatting.None produces single-line JSON with no indentation.
        return request.ToString(Formatting.None);
    }

    /// <summary>
    /// 業務語Localeを要求JSONの <c>lang</c> 値へ写像する。
    /// </summary>
    private static string ToAppLabel(Locale locale)
    {
        // Any locale other than Ja or En, including values added to the enum later, maps to the
        // default language label.
        return locale switch
        {
            Locale.Ja => ElsaConstant.LangJa,
            Locale.En => ElsaConstant.LangEn,
            _ => ElsaConstant.LangDefault,
        };
    }

    /// <summary>
    /// 段落参照解決の要求JSONを組み立てる。
    /// </summary>
    private static string BuildResolveRequestJson(
        IReadOnlyList<Models.VirtualParagraph> paragraphs,
        IReadOnlyDictionary<Ulid, Models.NumberedParagraph> numberedParagraphMap,
        IReadOnlyList<ReferenceResolveRequest> anchors)
    {
        var paragraphArray = new JArray();

        foreach (var paragraph in paragraphs)
        {
            // The Ulid ID is sent as its string form, and the server's replies refer back to
            // paragraphs by that same string.
            var item = new JObject
            {
                ["id"] = paragraph.ID.ToString(),
                ["start"] = paragraph.Start,
                ["end"] = paragraph.End,
            };

            // Paragraphs missing from the map, or mapped to an entry with null numbering, are
            // still sent, just without a numbering key.
            if (numberedParagraphMap.TryGetValue(paragraph.ID, out var numberedParagraph)
                && numberedParagraph.Numbering != null)
            {
                item["numbering"] = ToJObject(numberedParagraph.Numbering);
            }

            paragraphArray.Add(item);
        }

        var anchorArray = new JArray();

        foreach (var request in anchors)
        {
            var anchor = request.Anchor;
            // The id ties each result back to its request, because ParseResolveResponse returns
            // results in the server's order and skips malformed entries.
            var item = new JObject
            {
                ["id"] = request.Id,
                ["paragraphStart"] = anchor.VirtualParagraphReference.Start.GetValueOrDefault(),
                ["numbering"] = ToJObject(anchor.Numbering),
            };

            // The target paragraph ID uses the same string form as the paragraph ids above, which
            // lets the server match an anchor to its paragraph.
            item["targetParagraph"] = anchor.TargetVirtualParagraphID.ToString();

            anchorArray.Add(item);
        }

        // The top-level key names match the renumber request; which operation runs is chosen by
        // the endpoint path, not by the body.
        var request2 = new JObject
        {
            ["lastParagraphs"] = paragraphArray,
            ["resolveReferences"] = anchorArray,
        };

        return request2.ToString(Formatting.None);
    }

    /// <summary>
    /// 段落参照の一括番号付け替えの要求JSONを組み立てる。
    /// </summary>
    private static string BuildRenumberRequestJson(
        IReadOnlyList<Models.VirtualParagraph> paragraphs,
        IReadOnlyDictionary<Ulid, Models.NumberedParagraph> numberedParagraphMap,
        IReadOnlyList<ReferenceRenumberRequest> anchors)
    {
        var paragraphArray = new JArray();

        foreach (var paragraph in paragraphs)
        {
            var item = new JObject
            {
                ["id"] = paragraph.ID.ToString(),
                ["start"] = paragraph.Start,
                ["end"] = paragraph.End,
                ["paragraphTextKey"] = global::Elsa.Plugins.NumberingPlugin.NumberingMatchCaller.ParagraphTextKey(paragraph),
            };

            // Only positive ParaID values are sent; 0 or a negative value leaves out the tpara key
            // altogether.
            if (paragraph.ParaID > 0)
            {
                item["tpara"] = paragraph.ParaID;
            }

            if (numberedParagraphMap.TryGetValue(paragraph.ID, out var numberedParagraph)
                && numberedParagraph.Numbering != null)
            {
                item["numbering"] = ToJObject(numberedParagraph.Numbering);
            }

            paragraphArray.Add(item);
        }

        var anchorArray = new JArray();

        foreach (var request in anchors)
        {
            var anchor = request.Anchor;
            // The current sentence text and the detected text are sent together with the label
            // information so that the server can plan replacement text; a null detected text is
            // sent as an empty string.
            var item = new JObject
            {
                ["id"] = request.Id,
                ["sentence"] = request.CurrentText,
                ["detectedText"] = anchor.DetectedText ?? string.Empty,
                ["numbering"] = ToJObject(anchor.Numbering),
                ["information"] = ToJObject(anchor.Info),
                ["targetParagraph"] = anchor.TargetVirtualParagraphID.ToString(),
            };

            // Same rule as tpara: a missing or non-positive target ParaID leaves out targetTpara.
            if (anchor.TargetParaID.HasValue && anchor.TargetParaID.Value > 0)
            {
                item["targetTpara"] = anchor.TargetParaID.Value;
            }

            // The fingerprint is sent under the key targetTextHash only when it is non-null.
            if (anchor.TargetTextFingerprint != null)
            {
                item["targetTextHash"] = anchor.TargetTextFingerprint;
            }

            anchorArray.Add(item);
        }

        var request2 = new JObject
        {
            ["lastParagraphs"] = paragraphArray,
            ["resolveReferences"] = anchorArray,
        };

        return request2.ToString(Formatting.None);
    }

    /// <summary>
    /// Numbering をサーバ仕様の JSON オブジェクトへ変換する（存在する段だけ載せる）。
    /// </summary>
    private static JObject ToJObject(Models.Numbering numbering)
    {
        // Only the levels that are present are written; a Numbering with jou, kou and gou all null
        // becomes an empty object {}.
        var result = new JObject();

        if (numbering.Jou != null)
        {
            result["jou"] = ToJObject(numbering.Jou);
        }

        if (numbering.Kou != null)
        {
            result["kou"] = ToJObject(numbering.Kou);
        }

        if (numbering.Gou != null)
        {
            result["gou"] = ToJObject(numbering.Gou);
        }

        return result;
    }

    /// <summary>
    /// 番号の1段（番号・条フラグ・枝番）を JSON オブジェクトへ変換する。
    /// </summary>
    private static JObject ToJObject(NumberingBranch branch)
    {
        // Writes the number's text and numeric value under the element key, plus the isJou flag.
        // ParseBranch reads the same constants, so a branch written here parses back to an equal
        // structure.
        var result = new JObject
        {
            [ElsaConstant.NumberingElementJsonKey] = new JObject
            {
                [ElsaConstant.NumberingElementTextJsonKey] = branch.Number.Text,
                [ElsaConstant.NumberingElementNumJsonKey] = branch.Number.Num,
            },
            [ElsaConstant.NumberingIsJouJsonKey] = branch.IsJou,
        };

        // The sub-number is optional; when it is absent the key is left out rather than written as
        // null.
        if (branch.Branch != null)
        {
            result[ElsaConstant.NumberingBranchJsonKey] = new JObject
            {
                [ElsaConstant.NumberingElementTextJsonKey] = branch.Branch.Text,
                [ElsaConstant.NumberingElementNumJsonKey] = branch.Branch.Num,
            };
        }

        return result;
    }

    /// <summary>
    /// 番号ラベルを JObject へ射影する（存在する段だけ載せる）。
    /// </summary>
    private static JObject ToJObject(AnchorTextInformation info)
    {
        // Mirrors the Numbering overload but holds label formats (prefix and number types) rather
        // than number values.
        var result = new JObject();

        if (info.Jou != null)
        {
            result["jou"] = ToJObject(info.Jou);
        }

        if (info.Kou != null)
        {
            result["kou"] = ToJObject(info.Kou);
        }

        if (info.Gou != null)
        {
            result["gou"] = ToJObject(info.Gou);
        }

        return result;
    }

    /// <summary>
    /// 番号ラベル1段の射影（prefix と種別名）。
    /// </summary>
    private static JObject ToJObject(AnchorTextInformationElement element)
    {
        // Both number types are written by name through ToTypeName, which ParseType reverses when
        // labels come back from the server.
        return new JObject
        {
            ["prefix"] = element.Prefix,
            ["numType"] = ToTypeName(element.NumType),
            ["branchType"] = ToTypeName(element.BranchType),
        };
    }

    /// <summary>
    /// 種別列挙の名称。
    /// </summary>
    private static string ToTypeName(LabelType type)
    {
        // Unrecognized enum values fall back to the hankaku name, which matches ParseType's own
        // fallback, so they read back as HankakuNum.
        return type switch
        {
            LabelType.HankakuNum => ElsaConstant.LabelTypeHankaku,
            LabelType.ZenkakuNum => ElsaConstant.LabelTypeZenkaku,
            LabelType.Kanji => ElsaConstant.LabelTypeKanji,
            _ => ElsaConstant.LabelTypeHankaku,
        };
    }

    /// <summary>
    /// サーバ応答（lastParagraphs）をパースし、入力順に対応づける。
    /// </summary>
    private static List<ParagraphMatchResult> ParseResponse(string responseBody)
    {
        // JObject.Parse throws when the body is not valid JSON or its root is not an object; the
        // calling method catches this and returns null.
        var json = JObject.Parse(responseBody);

        var status = json.Value<string>(ElsaConstant.StatusJsonKey);
        // Any status other than the ok constant, including a missing one, becomes an exception
        // that carries the server's error text or the default message.
        if (status != ElsaConstant.StatusOk)
        {
            var error = json.Value<string>(ElsaConstant.ErrorJsonKey);
            throw new InvalidOperationException(ElsaConstant.ServerErrorMessagePrefix + (error ?? ElsaConstant.InvalidResponseMessage));
        }

        // A missing body, a body that is not an object, or a missing lastParagraphs array all
        // yield an empty list, which callers see as success with no matches.
        var results = (json[ElsaConstant.BodyJsonKey] as JObject)?["lastParagraphs"] as JArray;
        if (results == null)
        {
            return new List<ParagraphMatchResult>();
        }

        var parsed = new List<ParagraphMatchResult>(results.Count);

        foreach (var token in results)
        {
            // Non-object entries are skipped, so the result can be shorter than the request and
            // must be matched to it by id, not by index.
            if (token is not JObject item)
            {
                continue;
            }

            // A missing id becomes an empty string rather than null.
            var id = item.Value<string>(ElsaConstant.IdJsonKey) ?? string.Empty;

            var matches = item[ElsaConstant.MatchesJsonKey] as JArray;
            var ranges = new List<(Models.Numbering Numbering, AnchorTextInformation Info, OffsetRange Range)>();

            if (matches != null)
            {
                foreach (var matchToken in matches)
                {
                    if (matchToken is not JObject matchItem)
                    {
                        continue;
                    }

                    var numbering = ParseNumbering(matchItem[ElsaConstant.NumberingJsonKey] as JObject);
                    var info = ParseInformation(matchItem[ElsaConstant.InformationJsonKey] as JObject);
                    var range = ParseRange(matchItem[ElsaConstant.OffsetRangeJsonKey] as JObject);

                    // A match is kept only when both its numbering and a valid range parse; for
                    // example, a range of {start: 5, end: 3} makes ParseRange return null and the
                    // match is dropped. Info needs no check because ParseInformation never returns
                    // null.
                    if (numbering != null && range != null)
                    {
                        ranges.Add((numbering, info, range.Value));
                    }
                }
            }

            // The paragraph-level branch is read through ParseBranch, so it needs the nested
            // element object; without it the branch is null.
            var branch = ParseBranch(item[ElsaConstant.NumberingBranchJsonKey] as JObject);

            parsed.Add(new ParagraphMatchResult(id, ranges, branch));
        }

        return parsed;
    }

    /// <summary>
    /// サーバ応答（resolveReferences）をパースし、入力順に対応づける。
    /// </summary>
    private static List<ReferenceResolveResult> ParseResolveResponse(string responseBody)
    {
        var json = JObject.Parse(responseBody);

        var status = json.Value<string>(ElsaConstant.StatusJsonKey);
        if (status != ElsaConstant.StatusOk)
        {
            var error = json.Value<string>(ElsaConstant.ErrorJsonKey);
            throw new InvalidOperationException(ElsaConstant.ServerErrorMessagePrefix + (error ?? ElsaConstant.InvalidResponseMessage));
        }

        // A missing body or a missing resolveReferences array yields an empty list, as in
        // ParseResponse.
        var results = json[ElsaConstant.BodyJsonKey]?["resolveReferences"] as JArray;
        if (results == null)
        {
            return new List<ReferenceResolveResult>();
        }

        var parsed = new List<ReferenceResolveResult>(results.Count);

        foreach (var token in results)
        {
            if (token is not JObject item)
            {
                continue;
            }

            // 欠けたフィールドは null で返る（例外にしない）。
            parsed.Add(new ReferenceResolveResult(
                item.Value<string>(ElsaConstant.IdJsonKey) ?? string.Empty,
                item.Value<string>(ElsaConstant.TargetParagraphJsonKey),
                item.Value<int?>(ElsaConstant.OldStartJsonKey),
                item.Value<int?>(ElsaConstant.NewStartJsonKey),
                item.Value<int?>(ElsaConstant.NewLengthJsonKey)));
        }

        return parsed;
    }

    /// <summary>
    /// サーバ応答（番号付け替え計画）をパースし、入力順に対応づける。
    /// </summary>
    private static List<ReferenceRenumberPlan> ParseRenumberPlanResponse(string responseBody)
    {
        var json = JObject.Parse(responseBody);

        var status = json.Value<string>(ElsaConstant.StatusJsonKey);
        if (status != ElsaConstant.StatusOk)
        {
            var error = json.Value<string>(ElsaConstant.ErrorJsonKey);
            throw new InvalidOperationException(ElsaConstant.ServerErrorMessagePrefix + (error ?? ElsaConstant.InvalidResponseMessage));
        }

        var results = json[ElsaConstant.BodyJsonKey]?[ElsaConstant.RenumberReferencesResultKey] as JArray;
        if (results == null)
        {
            return new List<ReferenceRenumberPlan>();
        }

        var parsed = new List<ReferenceRenumberPlan>(results.Count);

        foreach (var token in results)
        {
            if (token is not JObject item)
            {
                continue;
            }

            // Missing strings become empty strings, while the continuation numbering stays null
            // when the key is absent or is not an object.
            parsed.Add(new ReferenceRenumberPlan(
                item.Value<string>(ElsaConstant.IdJsonKey) ?? string.Empty,
                item.Value<string>(ElsaConstant.SentenceJsonKey) ?? string.Empty,
                item.Value<string>(ElsaConstant.TargetParagraphJsonKey) ?? string.Empty,
                ParseNumbering(item[ElsaConstant.ContinuationJsonKey] as JObject)));
        }

        return parsed;
    }

    /// <summary>
    /// サーバ返却の番号ラベルをパースする。null のときは空のラベルを返す。
    /// </summary>
    private static AnchorTextInformation ParseInformation(JObject? info)
    {
        // A null input yields an empty label instead of null, so callers can always store the
        // result directly.
        var result = new AnchorTextInformation();

        if (info == null)
        {
            return result;
        }

        // Jou is assigned only when it parses, which leaves the default from
        // AnchorTextInformation's constructor in place; Kou and Gou are assigned directly and may
        // end up null.
        var jou = ParseInformationElement(info[ElsaConstant.InformationJouJsonKey] as JObject);
        if (jou != null)
        {
            result.Jou = jou;
        }

        result.Kou = ParseInformationElement(info[ElsaConstant.InformationKouJsonKey] as JObject);
        result.Gou = ParseInformationElement(info[ElsaConstant.InformationGouJsonKey] as JObject);

        return result;
    }

    private static AnchorTextInformationElement? ParseInformationElement(JObject? element)
    {
        if (element == null)
        {
            return null;
        }

        // A missing prefix becomes an empty string; the two type fields go through ParseType,
        // which falls back to HankakuNum.
        return new AnchorTextInformationElement(
            element.Value<string>(ElsaConstant.PrefixJsonKey) ?? string.Empty,
            ParseType(element.Value<string>(ElsaConstant.NumTypeJsonKey)),
            ParseType(element.Value<string>(ElsaConstant.BranchTypeJsonKey)));
    }

    /// <summary>
    /// Only the zenkaku and kanji names are recognized; the hankaku name, null and any other string
    /// all map to HankakuNum.
    /// </summary>
    private static LabelType ParseType(string? typeName)
    {
        if (typeName == ElsaConstant.LabelTypeZenkaku)
        {
            return LabelType.ZenkakuNum;
        }

        if (typeName == ElsaConstant.LabelTypeKanji)
        {
            return LabelType.Kanji;
        }

        return LabelType.HankakuNum;
    }

    private static OffsetRange? ParseRange(JObject? range)
    {
        if (range == null)
        {
            return null;
        }

        var start = range.Value<int?>(ElsaConstant.StartJsonKey);
        var end = range.Value<int?>(ElsaConstant.EndJsonKey);

        // Both ends must be present and end must not be less than start; an empty range such as
        // start 4, end 4 is accepted as OffsetRange(4, 4).
        if (start == null || end == null || end < start)
        {
            return null;
        }

        return new OffsetRange(start.Value, end.Value);
    }

    /// <summary>
    /// サーバ応答の numbering を Numbering へパースする（null は null）。
    /// </summary>
    private static Models.Numbering? ParseNumbering(JObject? numbering)
    {
        if (numbering == null)
        {
            return null;
        }

        // Each level is parsed on its own, so a numbering object with no usable levels still gives
        // a non-null Numbering with all three levels null, and ParseResponse keeps that match.
        return new Models.Numbering
        {
            Jou = ParseBranch(numbering[ElsaConstant.NumberingJouJsonKey] as JObject),
            Kou = ParseBranch(numbering[ElsaConstant.NumberingKouJsonKey] as JObject),
            Gou = ParseBranch(numbering[ElsaConstant.NumberingGouJsonKey] as JObject),
        };
    }

    private static NumberingBranch? ParseBranch(JObject? branch)
    {
        if (branch == null)
        {
            return null;
        }

        // Without the element object the whole branch is discarded, even if the isJou flag or a
        // sub-number is present.
        var element = branch[ElsaConstant.NumberingElementJsonKey] as JObject;
        if (element == null)
        {
            return null;
        }

        // A missing text becomes an empty string and a missing number becomes 0, so a number of 0
        // may mean the value was absent.
        var result = new NumberingBranch(new NumberingElement(
            element.Value<string>(ElsaConstant.NumberingElementTextJsonKey) ?? string.Empty,
            element.Value<int?>(ElsaConstant.NumberingElementNumJsonKey) ?? 0))
        {
            IsJou = branch.Value<bool?>(ElsaConstant.NumberingIsJouJsonKey) ?? false,
        };

        // The sub-number is read only when its key holds an object; otherwise Branch is left
        // unset.
        if (branch[ElsaConstant.NumberingBranchJsonKey] is JObject branchElement)
        {
            result.Branch = new NumberingElement(
                branchElement.Value<string>(ElsaConstant.NumberingElementTextJsonKey) ?? string.Empty,
                branchElement.Value<int?>(ElsaConstant.NumberingElementNumJsonKey) ?? 0);
        }

        return result;
    }
}

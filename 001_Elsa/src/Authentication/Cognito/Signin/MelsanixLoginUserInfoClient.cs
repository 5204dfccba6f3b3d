/*
 * Loads the signed-in user and their organizations by sending the ID token as a Bearer token to
 * two endpoints under one base URL: the user-info endpoint first, then the organizations endpoint.
 * Both calls go through SendGetWithRetryAsync, which retries transient HTTP statuses, network
 * errors and timeouts with a growing delay. The JSON replies are read with Newtonsoft's JToken API
 * into private payload types. These are then mapped into a MelsanixViewer. Any failure in either
 * call surfaces as a SigninException, carrying the HTTP status when one was received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Authentication.Cognito.Util;
using Elsa.Logging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Cognito Managed Login の `/oauth2/userInfo` と `/api/me/organizations` を順に呼び、
/// ログインユーザーと所属組織を取得する既定実装。
/// </summary>
public sealed class MelsanixLoginUserInfoClient : IMelsanixLoginUserInfoClient, IDisposable
{
    // 一時的な 5xx / 429 / ネットワーク障害に備えて軽くリトライする（指数バックオフ 200ms / 400ms）
    private const int MaxAttempts = 3;
    /// <summary>
    /// With three attempts the waits are 200 * 2^0 = 200 ms after attempt 1 and 200 * 2^1 = 400 ms
    /// after attempt 2; attempt 3 ends the loop without waiting.
    /// </summary>
    private const int BaseBackoffMs = 200;

    public const string ApiBaseUrlSettingKey = "CognitoManagedLoginApiBaseUrl";

    private readonly HttpClient _httpClient;
    private readonly string _userInfoUrl;
    private readonly string _organizationsUrl;
    private readonly bool _ownsHttpClient;
    /// <summary>
    /// Created on first use by the Logger property below.
    /// </summary>
    private ILogger? _log;

    public MelsanixLoginUserInfoClient(string apiBaseUrl, HttpClient? httpClient = null)
    {
        if (string.IsNullOrWhiteSpace(apiBaseUrl))
        {
            throw new System.ArgumentException(@"apiBaseUrl is required", nameof(apiBaseUrl));
        }

        // Surrounding whitespace and every trailing slash are removed before the paths are
        // appended, so " x/api// " becomes "x/api" and yields "x/api/oauth2/userInfo".
        var trimmed = apiBaseUrl.Trim().TrimEnd('/');
        _userInfoUrl = trimmed + @"/oauth2/userInfo";
        _organizationsUrl = trimmed + @"/api/me/organizations";
        // Without a caller-supplied client, the shared MelsanixLoginUserInfoHttpClient.Instance is
        // used. Since _ownsHttpClient is set false either way, Dispose leaves whichever client is
        // used open.
        _httpClient = httpClient ?? MelsanixLoginUserInfoHttpClient.Instance;
        _ownsHttpClient = false;
    }

    private ILogger Logger => _log ??= ElsaLogger.Instance.CreateLogger(@"[SIGNIN][UserInfo]");

    public void Dispose()
    {
        if (_ownsHttpClient)
        {
            _httpClient.Dispose();
        }
    }

    /// <summary>
    /// The user-info call must succeed before organizations are requested. Each call's exceptions
    /// are wrapped separately, so the message tells which step failed. Because the catches take any
    /// Exception, cancellation and the parse errors raised inside the fetch helpers also arrive as
    /// SigninException.
    /// </summary>
    public async Task<MelsanixViewer> FetchCurrentUserAsync(string? idToken, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(idToken))
        {
            throw new SigninException(@"ID Token is required to load the login user");
        }

        Logger.LogInformation(@"[SIGNIN][UserInfo] Fetching user identity from " + _userInfoUrl
            + @" and organizations from " + _organizationsUrl);

        UserIdentityPayload me;
        try
        {
            me = await FetchUserIdentityAsync(_userInfoUrl, idToken!, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Only on a 401 are claims from the token summarized into the log; other failures log
            // just the exception message.
            if (ex is HttpStatusException { StatusCode: 401 })
            {
                // 401 の原因を追えるよう、ID Token の `aud` / `token_use` などをログに出しておく。
                Logger.LogInformation(@"[SIGNIN][UserInfo] " + DescribeIdTokenForLog(idToken!));
            }

            Logger.LogInformation(@"[SIGNIN][UserInfo] userInfo call failed: " + ex.Message);
            // The status code from HttpStatusException is carried into the SigninException.
            // Network errors, timeouts and parse failures are wrapped without one.
            if (ex is HttpStatusException hse)
            {
                throw new SigninException(@"Failed to load the login user", ex, hse.StatusCode);
            }

            throw new SigninException(@"Failed to load the login user", ex);
        }

        List<OrganizationEntry> entries;
        try
        {
            entries = await FetchOrganizationsAsync(_organizationsUrl, idToken!, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.LogInformation(@"[SIGNIN][UserInfo] organizations call failed: " + ex.Message);
            if (ex is HttpStatusException hse2)
            {
                throw new SigninException(@"Failed to load the login user's organizations", ex, hse2.StatusCode);
            }

            throw new SigninException(@"Failed to load the login user's organizations", ex);
        }

        var organizations = new List<MelsanixOrganization>();
        foreach (var entry in entries)
        {
            if (entry is null)
            {
                continue;
            }

            // An organization with no usable name takes its id as the name, so {"id":"o1"} with no
            // name fields gives Name "o1". Entries where both are blank are dropped.
            var id = entry.Id ?? string.Empty;
            var name = string.IsNullOrWhiteSpace(entry.Name) ? id : entry.Name!;
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            organizations.Add(new MelsanixOrganization
            {
                Id = id,
                Name = name,
                Type = entry.Type ?? string.Empty,
                Features = entry.Features,
                Plugins = entry.Plugins
            });
        }

        // 表示名が取れたら使う。無ければ Username、最後に ID。
        string displayName;
        // Sub is known to be non-blank here, because FetchUserIdentityAsync rejects responses
        // without it, so the last fallback always gives some display name.
        if (!string.IsNullOrWhiteSpace(me.Name))
        {
            displayName = me.Name!;
        }
        else if (!string.IsNullOrWhiteSpace(me.Username))
        {
            displayName = me.Username!;
        }
        else
        {
            displayName = me.Sub;
        }
        Logger.LogInformation(string.Format(
            @"[SIGNIN][UserInfo] Loaded login user id={0}, name={1}, organizations={2}", me.Sub, displayName, organizations.Count));

        // Both Id and PreferredUserId take the "id" value from the user-info response.
        return new MelsanixViewer
        {
            Id = me.Sub,
            PreferredUserId = me.Sub,
            Name = displayName,
            Avatar = me.Avatar,
            Organizations = new MelsanixOrganizations { Items = organizations }
        };
    }

    /// <summary>
    /// Never throws. A token that cannot be decoded is reported by exception type name only, and
    /// for "sub" only its presence is logged, not its value.
    /// </summary>
    private static string DescribeIdTokenForLog(string idToken)
    {
        if (string.IsNullOrWhiteSpace(idToken))
        {
            return @"(id_token is empty)";
        }

        try
        {
            var claims = IdTokenDecoder.DecodeClaims(idToken);
            var aud = claims.Value<string>(@"aud") ?? @"?";
            var issuer = claims.Value<string>(@"iss") ?? @"?";
            var tokenUse = claims.Value<string>(@"token_use") ?? @"?";
            var azp = claims.Value<string>(@"azp") ?? @"?";
            // Missing string claims show as "?" in the summary.
            var hasSubNode = claims[@"sub"] != null;
            return string.Format(@"id_token: aud={0}, iss={1}, token_use={2}, azp={3}, has_sub={4}",
                aud, issuer, tokenUse, azp, hasSubNode);
        }
        catch (Exception ex)
        {
            return @"(id_token decode failed: " + ex.GetType().Name + @")";
        }
    }

    /// <summary>
    /// Raises SigninException when the reply is not a JSON object or its "id" is blank. HTTP
    /// failures from the retry helper pass through unchanged for the caller to wrap.
    /// </summary>
    private async Task<UserIdentityPayload> FetchUserIdentityAsync(string url, string idToken, CancellationToken cancellationToken)
    {
        var text = await SendGetWithRetryAsync(url, idToken, cancellationToken).ConfigureAwait(false);
        var root = ParseRootToken(text, url);
        if (root is not JObject obj)
        {
            throw new SigninException(@"The login user response is not a JSON object");
        }

        var me = ParseUserIdentity(obj);
        if (string.IsNullOrWhiteSpace(me.Sub))
        {
            throw new SigninException(@"The login user response has no id");
        }

        Logger.LogInformation(@"[SIGNIN][UserInfo] fetched user id=" + me.Sub + @", name=" + me.Name + @", username=" + me.Username);
        return me;
    }

    /// <summary>
    /// Accepts either a bare array or an object that holds the array under "organizations", "items"
    /// or "data", checked in that order. An object with none of these gives an empty list rather
    /// than an error.
    /// </summary>
    private async Task<List<OrganizationEntry>> FetchOrganizationsAsync(string url, string idToken, CancellationToken cancellationToken)
    {
        var text = await SendGetWithRetryAsync(url, idToken, cancellationToken).ConfigureAwait(false);
        var root = ParseRootToken(text, url);

        JArray array;
        if (root is JArray rootArray)
        {
            array = rootArray;
        }
        else if (root is JObject rootObject)
        {
            // API が {"data":[...]} 形で返しても同じ扱いにできるよう、`data` フォールバックを残す
            array = (rootObject[@"organizations"] as JArray)
                    ?? (rootObject[@"items"] as JArray)
                    ?? (rootObject[@"data"] as JArray)
                    ?? new JArray();
        }
        else
        {
            // Reached for top-level strings, numbers, booleans or null.
            throw new SigninException(@"The organizations response is not a JSON object or array");
        }

        var list = new List<OrganizationEntry>();
        // Array elements that are not JSON objects are skipped silently.
        foreach (var item in array.OfType<JObject>())
        {
            var orgId = item.Value<string>(@"id") ?? string.Empty;
            // "display_name" is preferred; "name" is read only when display_name is missing or
            // blank.
            var orgName = item.Value<string>(@"display_name");
            if (string.IsNullOrWhiteSpace(orgName))
            {
                orgName = item.Value<string>(@"name");
            }

            // An item is kept if it has either an id or a name. An id-only item keeps a null Name
            // here and is named later in FetchCurrentUserAsync.
            if (string.IsNullOrWhiteSpace(orgId) && string.IsNullOrWhiteSpace(orgName))
            {
                continue;
            }

            var features = ParseFeatures(item);
            var plugins = ParsePlugins(item);
            var type = item.Value<string>(@"type");
            Logger.LogInformation(@"[SIGNIN][UserInfo] fetched org id=" + orgId + @", name=" + orgName + @", type=" + type + @", features=" + FormatFeaturesForLog(features) + @", plugins=" + FormatPluginsForLog(plugins));
            list.Add(new OrganizationEntry
            {
                Id = orgId,
                Name = orgName,
                Type = type,
                Image = item.Value<string>(@"image"),
                Features = features,
                Plugins = plugins
            });
        }

        Logger.LogInformation(string.Format(@"[SIGNIN][UserInfo] fetched {0} organizations: {1}", list.Count, FormatOrganizationsForLog(list)));

        return list;
    }

    /// <summary>
    /// Response の最上位要素を <see cref="JToken"/> で取り出す。
    /// JSON として読めない場合は URL 付きの <see cref="SigninException"/> を投げる。
    /// </summary>
    private static JToken ParseRootToken(string text, string url)
    {
        try
        {
            return JToken.Parse(text);
        }
        catch (JsonException jex)
        {
            throw new SigninException(@"Failed to parse the response JSON from " + url, jex);
        }
    }

    /// <summary>
    /// A missing or non-array "features" value yields an empty list, never null.
    /// </summary>
    private static List<MelsanixFeature> ParseFeatures(JObject item)
    {
        var list = new List<MelsanixFeature>();
        if (item[@"features"] is JArray features)
        {
            AppendFeatures(list, features, @"name");
        }
        return list;
    }

    private static List<MelsanixPlugin> ParsePlugins(JObject item)
    {
        var list = new List<MelsanixPlugin>();
        // Plugins without a non-blank "type" are dropped. Other missing strings become empty,
        // except TrialEnd, which may stay null.
        if (item[@"plugins"] is not JArray plugins)
        {
            return list;
        }

        foreach (var plugin in plugins.OfType<JObject>())
        {
            var type = plugin.Value<string>(@"type") ?? string.Empty;
            if (string.IsNullOrWhiteSpace(type))
            {
                continue;
            }

            list.Add(new MelsanixPlugin
            {
                Type = type,
                Name = plugin.Value<string>(@"name") ?? string.Empty,
                BillingType = plugin.Value<string>(@"billing_type") ?? string.Empty,
                Status = plugin.Value<string>(@"status") ?? string.Empty,
                TrialEnd = plugin.Value<string>(@"trial_end")
            });
        }
        return list;
    }

    private static void AppendFeatures(List<MelsanixFeature> list, JArray featureArray, string nameKey)
    {
        foreach (var feature in featureArray.OfType<JObject>())
        {
            var featureName = feature.Value<string>(nameKey) ?? string.Empty;
            if (string.IsNullOrWhiteSpace(featureName))
            {
                continue;
            }

            var rawStatus = feature.Value<string>(@"status") ?? string.Empty;
            list.Add(new MelsanixFeature
            {
                Name = featureName,
                Status = ParseFeatureStatus(rawStatus)
            });
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "Active" or "" falls through to Canceled with a log
    /// line, just like an unknown value.
    /// </summary>
    private static MelsanixFeatureStatus ParseFeatureStatus(string raw)
    {
        if (string.Equals(raw, @"trial", StringComparison.Ordinal)) return MelsanixFeatureStatus.Trial;
        if (string.Equals(raw, @"active", StringComparison.Ordinal)) return MelsanixFeatureStatus.Active;
        if (string.Equals(raw, @"canceled", StringComparison.Ordinal)) return MelsanixFeatureStatus.Canceled;
        if (string.Equals(raw, @"trial_ended", StringComparison.Ordinal)) return MelsanixFeatureStatus.TrialEnded;

        // A static method cannot use the instance Logger, so a logger is created on each call that
        // reaches here.
        var logger = ElsaLogger.Instance.CreateLogger(@"[SIGNIN][UserInfo]");
#pragma warning disable CA1848
        logger?.LogInformation(@"Unknown feature status '" + raw + @"', treating as canceled");
#pragma warning restore CA1848
        return MelsanixFeatureStatus.Canceled;
    }

    private static string FormatFeaturesForLog(List<MelsanixFeature> features)
    {
        // Caps the log line at 20 entries; FormatOrganizationsForLog caps ids at 10.
        return string.Join(@", ", features.Select(f => f.Name + @":" + f.Status.ToString()).Take(20));
    }

    private static string FormatPluginsForLog(List<MelsanixPlugin> plugins)
    {
        return string.Join(@", ", plugins.Select(p => p.Type + @":" + p.Status).Take(20));
    }

    private static string FormatOrganizationsForLog(List<OrganizationEntry> entries)
    {
        return string.Join(@", ", entries
            .Select(e => e.Id)
            .Take(10));
    }

    /// <summary>
    /// `userInfo` 応答を解析する。
    /// </summary>
    private static UserIdentityPayload ParseUserIdentity(JObject json)
    {
        // The user id is read from "id", not the standard "sub" claim, and the avatar from
        // "picture". A missing id becomes an empty string, which the caller rejects.
        var sub = json.Value<string>(@"id") ?? string.Empty;
        var result = new UserIdentityPayload
        {
            Sub = sub,
            Name = json.Value<string>(@"name"),
            Username = json.Value<string>(@"username"),
            Avatar = json.Value<string>(@"picture")
        };

        return result;
    }

    /// <summary>
    /// Each attempt builds a new HttpRequestMessage, because a message instance cannot be sent
    /// twice. A non-transient status, or a transient one on the last attempt, throws
    /// HttpStatusException at once. That exception is not caught by the handlers below, so it is
    /// never retried.
    /// </summary>
    private async Task<string> SendGetWithRetryAsync(string url, string idToken, CancellationToken cancellationToken)
    {
        HttpRequestException? lastHttpError = null;
        TaskCanceledException? lastTimeout = null;

        for (var attempt = 1; attempt <= MaxAttempts; attempt++)
        {
            // Stops before the next attempt if the caller has cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.TryAddWithoutValidation(@"Authorization", @"Bearer " + idToken);
            request.Headers.TryAddWithoutValidation(@"Accept", @"application/json");

            try
            {
                using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }

                var statusCode = (int)response.StatusCode;
                var transient = IsTransientStatus(statusCode);
                if (!transient || attempt >= MaxAttempts)
                {
                    throw new HttpStatusException(@"HTTP " + statusCode + @" from " + url, statusCode);
                }
            }
            catch (TaskCanceledException tce)
            {
                // A TaskCanceledException with the caller's token cancelled is real cancellation
                // and is rethrown. Otherwise it is treated as an HttpClient timeout and retried.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw;
                }

                lastTimeout = tce;
                // On the last attempt the loop exits without a backoff delay, leaving the saved
                // exception to be rethrown below.
                if (attempt >= MaxAttempts) break;
            }
            catch (HttpRequestException hre)
            {
                lastHttpError = hre;
                if (attempt >= MaxAttempts) break;
            }

            var backoffMs = BaseBackoffMs * (int)Math.Pow(2, attempt - 1);
            // Cancellation during the wait throws from Task.Delay outside the try, so it is not
            // counted as a timeout.
            await Task.Delay(backoffMs, cancellationToken).ConfigureAwait(false);
        }

        // If both kinds of failure occurred across attempts, the network error is rethrown in
        // preference to the timeout.
        if (lastHttpError is not null) throw lastHttpError!;
        if (lastTimeout is not null) throw lastTimeout!;
        throw new HttpRequestException(@"SendGetWithRetryAsync exited without throwing, which should not happen");
    }

    /// <summary>
    /// 408 Request Timeout and 429 Too Many Requests, plus 500, 502, 503 and 504, are retried;
    /// every other non-success status fails immediately.
    /// </summary>
    private static bool IsTransientStatus(int statusCode)
        => statusCode == 429 || statusCode == 500 || statusCode == 502 || statusCode == 503 || statusCode == 504 || statusCode == 408;

    /// <summary>
    /// `organizations` 配列の 1 要素。
    /// </summary>
    private sealed class OrganizationEntry
    {
        [JsonProperty("id")]
        public string Id { get; init; } = string.Empty;
        [JsonProperty("name")]
        public string? Name { get; init; }
        [JsonProperty("type")]
        public string? Type { get; init; }
        [JsonProperty("image")]
        public string? Image { get; init; }
        public List<MelsanixFeature> Features { get; init; } = new List<MelsanixFeature>();
        public List<MelsanixPlugin> Plugins { get; init; } = new List<MelsanixPlugin>();
    }

    private sealed class UserIdentityPayload
    {
        /// <summary>
        /// Filled from the response's "id" field and guaranteed non-blank once
        /// FetchUserIdentityAsync returns.
        /// </summary>
        public string Sub { get; init; } = string.Empty;
        public string? Name { get; init; }
        public string? Username { get; init; }
        public string? Avatar { get; init; }
    }

    /// <summary>
    /// Carries the numeric status so FetchCurrentUserAsync can pass it on to SigninException. It is
    /// distinct from HttpRequestException, so the retry loop does not catch it.
    /// </summary>
    private sealed class HttpStatusException : Exception
    {
        public HttpStatusException(string message, int statusCode)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }
}

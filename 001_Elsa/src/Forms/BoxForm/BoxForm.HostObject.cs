/*
 * Exposes Box sign-in and folder browsing to a web page hosted in WebView2.
 * BootstrapAfterContentAsync loads the Box page, registers this form as the script host object
 * "box", and pushes settings, after which the page calls the public methods. Those methods share
 * the saved credentials in _boxCredentials and the tokens in _tokenStore. SetBoxApiCredentials
 * clears the tokens, LoginToBox saves new ones, and the folder and file calls read the access
 * token and clear it when it is missing or a request fails. Results and errors return to the page
 * through ExecuteScript or ShowMessageAsync.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Services;
using Elsa.Services.BoxIntegrationService;
using Elsa.Utilities;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Forms.BoxForm;

/// <summary>
///  Form responsible for Box login and File explorer.
///  The page calls its public members through the host object "box", which WebView2 takes as a
///  COM-visible object with a dual class interface.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.AutoDual)]
public sealed partial class BoxForm : TaskPaneWebViewForm
{
    /* **************************************************** MESSAGES **************************************************** */

    private partial class BoxFolderMessage
    {
        public string Type
        {
            get => type;
            set => type = value;
        }

        public string FolderId => folderId;

        public string FolderName => folderName;
    }

    private class BoxCredentialsMessage
    {
        /// <summary>
        /// Newtonsoft fills the get-only ClientId and ClientSecret through these constructor
        /// parameters, matched by name. Type has a setter, so it is assigned as an ordinary
        /// property.
        /// </summary>
        [JsonConstructor]
        public BoxCredentialsMessage(string clientId, string clientSecret)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
        }

        public string Type { get; set; }

        public string ClientId { get; }

        public string ClientSecret { get; }
    }

    private class BoxFileMessage
    {
        [JsonConstructor]
        public BoxFileMessage(string fileId, string fileName)
        {
            FileId = fileId;
            FileName = fileName;
        }

        public string Type { get; set; }

        public string FileId { get; }

        public string FileName { get; }
    }

    private class BoxFileVersionMessage
    {
        [JsonConstructor]
        public BoxFileVersionMessage(string fileId, string versionId, string fileName)
        {
            FileId = fileId;
            VersionId = versionId;
            FileName = fileName;
        }

        public string Type { get; set; }

        public string FileId { get; }

        public string VersionId { get; }

        public string FileName { get; }
    }

    /* **************************************************** VM BINDINGS -> LOGIN **************************************************** */

    private async Task BootstrapAfterContentAsync()
    {
        // In dev mode the page is read from the static folder under the DLL storage directory.
        // Otherwise the relative Forms path is used.
        string path = FeatureConfiguration.IsDevMode
            ? Path.Combine(AssemblyPathHelper.GetDllStorageDir(), ConfigurationLocations.ElsaStaticFolderHttp, ConfigurationLocations.Forms, ConfigurationLocations.BoxHtml)
            : Path.Combine(ConfigurationLocations.Forms, ConfigurationLocations.BoxHtml);

        // We need the SPA root
        await NavigateTo(NavigationType.Path, path, false);
        // The web view is ready now: the page's calls ("JS calls this ...") reach this form.
        baseWebView.CoreWebView2.AddHostObjectToScript("box", this);

        // Push immediately after we know the physical folder.
        await PushBootstrapSettingsToSpaAsync();
    }
    /// <summary>
    /// Saves Box API credentials and clears cached tokens.
    /// </summary>
    /// <param name="clientId">The client id.</param>
    /// <param name="clientSecret">The client secret.</param>
    [ComVisible(true)]
    public async Task SetBoxApiCredentials(string clientId, string clientSecret)
    {
        // Null becomes empty and whitespace is trimmed, so a value of only spaces fails the check
        // below just as null does.
        clientId = clientId?.Trim() ?? "";
        clientSecret = clientSecret?.Trim() ?? "";

        _logger?.LogInformation(BoxErrors.BoxCredentialsDialogCanceled);

        if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
        {
            await ExecuteScript(new { title = BoxTexts.ErrorTitle, message = BoxTexts.BoxCredentialsDialogEmpty });
            return;
        }

        // The old tokens are cleared after saving, so the next ChangeBoxFolder or PickBoxFile
        // finds no access token until LoginToBox runs again.
        _boxCredentials.SaveCredentials(clientId, clientSecret);
        _tokenStore.ClearTokens();

        await PushBootstrapSettingsToSpaAsync();
    }

    /// <summary>
    /// Starts OAuth login for Box.
    /// </summary>
    [ComVisible(true)]
    public async Task LoginToBox()
    {
        // Without saved credentials no token request is made, and the page only receives a
        // message.
        if (!_boxCredentials.HasCredentials())
        {
            _logger?.LogWarning(BoxErrors.LoginToBox);
            await ExecuteScript(new { message = BoxTexts.BoxCredentialsMissing });
            return;
        }

        var tokenResult = await _boxIntegrationService
            .GetAccessTokenAsync(_tabCancellationTokenSource.Token);

        // Success is a string comparison of Status against BoxTexts.Success. A null result falls
        // through to the error branch.
        if (tokenResult != null && tokenResult.Status == BoxTexts.Success)
        {
            var accessToken = tokenResult.AccessToken;
            // The expiry is turned into an absolute UTC time: ExpiresInSeconds of 3600 gives now
            // plus one hour. A missing value stores a null expiry.
            DateTimeOffset? expiresAt =
                tokenResult.ExpiresInSeconds.HasValue
                    ? DateTimeOffset.UtcNow.AddSeconds(tokenResult.ExpiresInSeconds.Value)
                    : null;

            _tokenStore.SaveTokens(accessToken, tokenResult.RefreshToken, expiresAt);

            // Logs only whether a refresh token came back and the lifetime in seconds, not the
            // tokens themselves.
            _logger?.LogInformation(
                BoxSuccess.TokenObtainedSuccessfully,
                tokenResult.RefreshToken != null,
                tokenResult.ExpiresInSeconds
            );

            // Push the updated context to the SPA
            await PushBootstrapSettingsToSpaAsync();
        }
        else
        {
            _logger?.LogError(
                BoxErrors.BoxLoginFailedWithMessage,
                tokenResult?.Message);

            // The message falls back to BoxTexts.Error when the result or its Message is null.
            await ExecuteScript(new
            {
                title = BoxTexts.ErrorTitle,
                message = tokenResult?.Message ?? BoxTexts.Error
            });
        }
    }

    /* ************************ VM BINDINGS -> File Browser Page ************************ */

    // JS calls this when user clicks "Change folder" for Box.
    [ComVisible(true)]
    public async Task ChangeBoxFolder(string folderId)
    {
        // Navigates Box file browser to given folderId.
        _currentBoxFolderId = folderId;

        // The folder id is stored above before this check, so it is updated even when the user is
        // not logged in.
        var accessToken = _tokenStore.GetAccessToken();

        if (string.IsNullOrEmpty(accessToken))
        {
            _logger?.LogWarning(BoxErrors.ChangeFolderNotLoggedIn);
            await ExecuteScript(new { message = BoxTexts.BoxCredentialsMissingOrExpired });
            return;
        }

        var items = await _boxIntegrationService
            .GetFolderItemsAsync(accessToken, folderId, _tabCancellationTokenSource.Token);

        // A null item list is treated as an expired login. The tokens are cleared so the next call
        // reports a missing login instead of retrying the same token.
        if (items == null)
        {
            _logger?.LogWarning(BoxErrors.ChangeFolderItemsNull, folderId);
            _tokenStore.ClearTokens();
            await ExecuteScript(new { message = BoxTexts.BoxCredentialsMissingOrExpired });
            return;
        }

        // Each item is reduced to type, id and name under the LoadBoxItems event id. The page uses
        // this event to render the folder listing.
        await ExecuteScript(new
        {
            type = EventIds.LoadBoxItems,
            items = items.Select(i => new { type = i.Type, id = i.Id, name = i.Name }).ToList()
        });
    }

    /// <summary>
    /// Handles file selection from box - downloads and opens it for editing.
    /// </summary>
    [ComVisible(true)]
    public async Task<bool> PickBoxFile(string fileId, string fileName)
    {
        // Unlike ChangeBoxFolder, this path reports through ShowMessageAsync and returns false, so
        // the page can tell the pick failed.
        var accessToken = _tokenStore.GetAccessToken();
        if (string.IsNullOrEmpty(accessToken))
        {
            _logger?.LogWarning(BoxErrors.LoginToBox);
            _tokenStore.ClearTokens();
            await ShowMessageAsync(
                BoxTexts.BoxCredentialsMissingOrExpired);

            return false;
        }

        // A null download result is the only failure case checked here.
        var downloadResult = await DownloadFileFromRootAsync(accessToken,fileId,fileName,_boxIntegrationService);

        if (downloadResult == null)
        {
            await ShowMessageAsync(BoxTexts.FailedToInitiateDownload);
            return false;
        }
        // After a successful download the form gets a fresh cancellation source, which later Box
        // requests use.
        _tabCancellationTokenSource = new();

        return true;
    }


    /* ************************ REQUESTS ************************ */
    public sealed record BoxPickerContext(string Token);
    /// <summary>
    /// Contains no await, so it completes synchronously. Any exception from GetAccessToken is
    /// swallowed, and the context then carries a null Token.
    /// </summary>
    private async Task<BoxPickerContext> BuildContextAsync()
    {
        string accessToken;
        try
        {
            // returns valid token or null
            accessToken = _tokenStore.GetAccessToken();
        }
        catch
        {
            accessToken = null;
        }

        return new BoxPickerContext(
            Token: accessToken                                 // may be null if not logged in
        );
    }

    [ComVisible(true)]
    public async Task<BoxPickerContext> GetBoxPickerContext()
    {
        // The page can call this to learn whether a token is available: a null Token means it
        // should show the login view.
        return await BuildContextAsync(); // builds context using access token
    }
}

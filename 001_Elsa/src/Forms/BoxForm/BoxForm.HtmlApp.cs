using System.Linq;
using System.Threading.Tasks;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Services;
using Elsa.Services.BoxIntegrationService;
using Microsoft.Extensions.Logging;

namespace Elsa.Forms.BoxForm
{
    /// <summary>
    /// Box-Tab des Task-Panes
    /// Zeigt die Box-Ordnerstruktur in einer WebView2 an.
    /// Benutzer koennen navigieren, Dokumente und Ordner oeffnen, klonen, loeschen und umbenennen.
    /// </summary>
    public sealed partial class BoxForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// Zeigt je nach Anmeldestatus den Login oder den Root-Ordner in der HTML-App an
        /// </summary>
        private async Task LoadFormAsync()
        {
            _cachedAccessToken = null;

            // Without stored credentials, no token is requested; leftover tokens are cleared so a
            // later load cannot pick them up.
            if (!_credentialStore.HasCredentials())
            {
                // Nicht eingeloggt -> Login-Button anzeigen
                _oauthService.ClearTokens(); // Abgelaufene Tokens bereinigen
                await this.ExecuteScript(new { action = "H.BoxShowLogin" });
                return;
            }

            var accessToken = _oauthService.GetAccessToken();
            // An empty token shows the login view but leaves the stored tokens in place, unlike
            // the failed root load below.
            if (string.IsNullOrEmpty(accessToken))
            {
                await this.ExecuteScript(new { action = "H.BoxShowLogin" });
                return;
            }

            // Eingeloggt: Root-Ordner laden
            var rootItems = await _boxService.GetRootItemsAsync(accessToken, _cts.Token);
            // Null root items are treated as a rejected token; clearing the tokens makes the user
            // sign in again instead of retrying with the same token.
            if (rootItems == null)
            {
                // Token hat nicht gereicht -> Login anzeigen
                Logger?.LogWarning("[BoxForm-LoadForm] Root-Ordner konnte nicht geladen werden -> Token ungueltig.");
                _oauthService.ClearTokens();
                await this.ExecuteScript(new { action = "H.BoxShowLogin" });
                return;
            }

            // Only id, name and type reach the HTML app, so no other item fields are serialized.
            var folderData = rootItems.Select(f => new
            {
                id = f.Id,
                name = f.Name,
                type = f.Type
            }).ToList();

            // The folder is sent before the user lookup, so a slow or null user result still
            // leaves the folder view shown, just without an account name.
            await this.ExecuteScript(new { action = "H.BoxShowFolder", items = folderData });

            // Benutzerinfo abrufen und anzeigen
            var userInfo = await _boxService.GetCurrentUserAsync(accessToken, _cts.Token);
            if (userInfo != null)
            {
                await this.ExecuteScript(new { action = "H.BoxShowUserInfo", name = userInfo.Name });
            }
        }

        // ==========================================================================
        // Event-Handler von der HtmlApp
        // ==========================================================================

        /// <summary>
        /// Benutzer klickt "Mit Box anmelden" (OAuth-Login starten)
        /// </summary>
        public async void OnBoxLoginClicked()
        {
            // The HTML app calls these handlers as async void, so an exception escaping the await
            // would surface on the synchronization context instead of reaching the caller.
            await this.DispatcherQueue.RunAsync(nameof(OnBoxLoginClicked), async () =>
            {
                try
                {
                    await LoginToBox(); var accessToken = _oauthService.GetAccessToken();

                    // A null result or a token set that is not logged in counts as failed or
                    // cancelled; nothing is sent, so the login view stays visible.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger?.LogWarning("[BoxForm-OnBoxLoginClicked] Login fehlgeschlagen oder abgebrochen.");
                        return;
                    }

                    // Token cachen und Formular neu laden
                    _cachedAccessToken = accessToken;
                    await LoadFormAsync();
                }
                catch (System.Exception ex)
                {
                    // Errors are only logged; the panel keeps whatever view it showed before.
                    Logger?.LogError(ex, "[BoxForm-OnBoxLoginClicked] Fehler");
                }
            }, true, false);
        }

        /// <summary>
        /// Formular neu laden
        /// </summary>
        public async void RefreshForm()
        {
            await this.DispatcherQueue.RunAsync(nameof(RefreshForm), LoadFormAsync, true, false);
        }

        /// <summary>
        /// Ein Box-Ordner wird per Doppelklick geoeffnet - Inhalt laden
        /// </summary>
        public async void OpenFolder(string folderId)
        {
            await this.DispatcherQueue.RunAsync(nameof(OpenFolder), async () =>
            {
                // The folder id is recorded before loading, so it stays set even if loading the
                // content fails.
                _lastKnownFolderId = folderId;
                await NavigateToFolderAsync(folderId);
            }, true, false);
        }

        /// <summary>
        /// Ein Box-Dokument wird geoeffnet
        /// </summary>
        public async void OpenDocument(string fileId, string fileName)
        {
            await this.DispatcherQueue.RunAsync(nameof(OpenDocument), async () =>
            {
                await HandleBoxOpenRequested(this, (fileId, fileName));
            }, true, false);
        }

        /// <summary>
        /// Ein Box-Dokument klonen
        /// </summary>
        public async void CloneDocument(string fileId, string fileName)
        {
            await this.DispatcherQueue.RunAsync(nameof(CloneDocument), async () =>
            {
                await CloneDocumentAsync(fileId, fileName);
            }, true, false);
        }

        /// <summary>
        /// Eine bestimmte Version eines Box-Dokuments oeffnen
        /// </summary>
        public async void OpenDocumentVersion(string fileId, string versionId, string fileName)
        {
            await this.DispatcherQueue.RunAsync(nameof(OpenDocumentVersion), async () =>
            {
                await HandleBoxOpenVersionRequested(this, (fileId, versionId, fileName));
            }, true, false);
        }

        /// <summary>
        /// Einen neuen Ordner in Box erstellen
        /// </summary>
        public async void CreateFolder(string parentId, string name)
        {
            await this.DispatcherQueue.RunAsync(nameof(CreateFolder), async () =>
            {
                await CreateBoxFolderAsync(parentId, name);
            }, true, false);
        }

        /// <summary>
        /// Ein Box-Dokument loeschen
        /// </summary>
        public async void DeleteDocument(string fileId, string fileName)
        {
            await this.DispatcherQueue.RunAsync(nameof(DeleteDocument), async () =>
            {
                await OnDeleteFileAsync(fileId, fileName);
            }, true, false);
        }

        /// <summary>
        /// Einen Box-Ordner loeschen
        /// </summary>
        public async void DeleteFolder(string folderId, string folderName)
        {
            await this.DispatcherQueue.RunAsync(nameof(DeleteFolder), async () =>
            {
                await OnDeleteFolderRecursiveAsync(folderId, folderName);
            }, true, false);
        }

        /// <summary>
        /// Ein Box-Dokument umbenennen
        /// </summary>
        public async void RenameDocument(string fileId, string newName)
        {
            await this.DispatcherQueue.RunAsync(nameof(RenameDocument), async () =>
            {
                await OnUpdateFileNameAsync(fileId, newName);
            }, true, false);
        }

        /// <summary>
        /// Einen Box-Ordner umbenennen
        /// </summary>
        public async void RenameFolder(string folderId, string newName)
        {
            await this.DispatcherQueue.RunAsync(nameof(RenameFolder), async () =>
            {
                await OnUpdateFolderAsync(folderId, newName);
            }, true, false);
        }
    }
}

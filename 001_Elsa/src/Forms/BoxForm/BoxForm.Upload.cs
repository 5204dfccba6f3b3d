/*
 * Uploads the Word document in the active window to a Box folder, and creates Box folders,
 * reporting each outcome to the task pane web view. Both paths first take an access token from the
 * auth service. If it is empty, they send a bare payload message and stop. Other failures are
 * logged and sent as typed messages. Both paths end by reloading a folder view, and every Box call
 * shares the form's cancellation token.
 */
namespace Elsa.Forms.BoxForm
{
    using System;
    using Microsoft.Extensions.Logging;
    using Microsoft.Office.Interop.Word;
    using Elsa.Services;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using BoxIntegrationService = Elsa.Services.BoxIntegrationService;

    public sealed partial class BoxForm : Elsa.Forms.BaseWebViewForm.TaskPaneWebViewForm
    {
        /// <summary>
        /// Each check returns early after notifying the web view, so Box is only called once the
        /// token, application, window, saved path and file name have all passed; exceptions from
        /// the Box service calls are not caught here.
        /// </summary>
        private async System.Threading.Tasks.Task UploadActiveDocumentAsync(string folderId)
        {
            GetLogger()?.LogInformation(asu.cfx.aSn(), folderId);

            string accessToken = _boxAuthService.GetAccessToken();

            if (string.IsNullOrEmpty(value: accessToken))
            {
                GetLogger()?.LogWarning(asu.cfx.aSO());
                await SendMessageAsync(message: new PayloadMessage<string>(asu.cfx.aQZ()));
                return;
            }

            if (Globals.ThisAddIn.Application == null)
            {
                GetLogger()?.LogError(asu.cfx.aSo());
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.aSP()));
                return;
            }

            // If GetAppAdaptor returns null, the conditional access yields a null window, which
            // takes the same warning path as having no active window.
            Window window = Globals.ThisAddIn.GetAppAdaptor()?.TryGetActiveWindow();

            if (window == null)
            {
                GetLogger()?.LogWarning(asu.cfx.aSp());
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.arb()));
                return;
            }

            Document document;
            string fullName;
            string fileName;
            bool needsCopy;

            // Reading Word's object model can throw COMException; it is reported with the same
            // message as a missing window.
            try
            {
                document = window.Document;

                // An empty Path means the document has never been saved to disk, so there is no
                // file to upload yet.
                if (string.IsNullOrEmpty(value: document.Path))
                {
                    await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.aSQ()));
                    return;
                }

                fullName = document.FullName;
                fileName = System.IO.Path.GetFileName(fullName);

                // The extension check ignores case, so names that differ only in letter case are
                // treated alike.
                if (!fileName.EndsWith(asu.cfx.RK(), StringComparison.OrdinalIgnoreCase))
                {
                    await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.aSq()));
                    return;
                }

                // Only a document at a local path is saved before it is read, so its latest edits
                // are in the bytes; for other paths nothing is saved here and the flag is passed
                // on to GetDocumentBytes.
                needsCopy = !IsLocalFilePath(fullName);

                if (!needsCopy)
                {
                    document.Save();
                }
            }
            catch (COMException exception)
            {
                GetLogger()?.LogWarning(exception, asu.cfx.aSR());
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.arb()));
                return;
            }

            // The content is read in its own try, so COM and IO failures get separate log entries
            // but the same user message.
            byte[] content;

            try
            {
                content = GetDocumentBytes(document, fullName, needsCopy);
            }
            catch (COMException exception)
            {
                GetLogger()?.LogError(exception, asu.cfx.aSr());
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.arE()));
                return;
            }
            catch (System.IO.IOException exception)
            {
                GetLogger()?.LogError(exception, asu.cfx.aSS());
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.arE()));
                return;
            }

            // The size sent to the preflight is the length of the array actually read; for
            // example, 52,000 bytes gives a size of 52000.
            long size = content.Length;
            GetLogger()?.LogInformation(asu.cfx.aSs(), fileName, size, folderId);

            BoxIntegrationService.BoxPreflightCheckResponse preflight = await _boxService.PreflightCheckUploadAsync(accessToken, folderId, fileName, size, _cancellationTokenSource.Token);

            // A null preflight response is the service's only failure signal here, so no reason
            // can be shown.
            if (preflight == null)
            {
                GetLogger()?.LogError(asu.cfx.aST());
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.aSt()));
                return;
            }

            BoxIntegrationService.BoxUploadResponse upload = null;

            // There are three outcomes: one status allows a plain upload, another reports a
            // conflict with an existing file, and any other status shows the preflight message or
            // a fallback.
            if (preflight.Status == asu.cfx.Dp())
            {
                GetLogger()?.LogInformation(asu.cfx.aSU());
                upload = await _boxService.UploadFileAsync(accessToken, folderId, fileName, content, _cancellationTokenSource.Token);
            }
            else if (preflight.Status == asu.cfx.aSu())
            {
                // Conflict may be null, and without an existing file id no new version can be
                // uploaded.
                string existingFileId = preflight.Conflict?.ExistingFileId;

                if (string.IsNullOrEmpty(value: existingFileId))
                {
                    GetLogger()?.LogError(asu.cfx.aSV());
                    await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.aSv()));
                    return;
                }

                GetLogger()?.LogInformation(asu.cfx.aSW(), existingFileId);

                // Any answer other than Yes stops the upload, with only a log entry and no message
                // to the web view.
                if (ShowMessageBox(asu.cfx.aSw() + fileName + asu.cfx.aSX(), asu.cfx.aSx(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    GetLogger()?.LogInformation(asu.cfx.aSy());
                    return;
                }

                GetLogger()?.LogInformation(asu.cfx.aSY());
                upload = await _boxService.UploadFileVersionAsync(accessToken, existingFileId, fileName, content, _cancellationTokenSource.Token);
            }
            else
            {
                GetLogger()?.LogError(asu.cfx.aSZ(), preflight.Message);
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), preflight.Message ?? asu.cfx.aSz()));
                return;
            }

            // Both other branches return, so upload is null here only when the service itself
            // returned null.
            if (upload == null)
            {
                GetLogger()?.LogError(asu.cfx.asA());
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.asa()));
                return;
            }

            // This is the same status value that allowed the plain upload in the preflight.
            if (upload.Status == asu.cfx.Dp())
            {
                GetLogger()?.LogInformation(asu.cfx.asB(), upload.FileId);
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.asb(), asu.cfx.cU() + fileName + asu.cfx.asC()));

                // One specific folder id is handled by navigating to folder "0"; every other
                // folder is reopened with OpenFolder.
                if (folderId == asu.cfx.IA())
                {
                    await NavigateToFolderAsync("0");
                }
                else
                {
                    OpenFolder(folderId);
                }
            }
            else
            {
                GetLogger()?.LogError(asu.cfx.asc(), upload.Message);
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), upload.Message ?? asu.cfx.asa()));
            }
        }

        /// <summary>
        /// Creates a folder named name under parentId, reports the new folder's name to the web
        /// view and reloads the parent folder.
        /// </summary>
        private async System.Threading.Tasks.Task CreateBoxFolderAsync(string parentId, string name)
        {
            GetLogger()?.LogInformation(asu.cfx.asD(), parentId, name);

            string accessToken = _boxAuthService.GetAccessToken();

            if (string.IsNullOrEmpty(value: accessToken))
            {
                await SendMessageAsync(message: new PayloadMessage<string>(asu.cfx.aQZ()));
                return;
            }

            BoxIntegrationService.BoxFolderInfo folder = await _boxService.CreateFolderAsync(accessToken, name, parentId, _cancellationTokenSource.Token);

            // A null result is the only failure signal, so the web view gets a fixed message with
            // no reason from the service.
            if (folder == null)
            {
                await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.aQX(), asu.cfx.asd()));
                return;
            }

            await SendMessageAsync(message: new TypedMessage<string, string>(asu.cfx.asb(), asu.cfx.asE() + folder.Name + asu.cfx.ase()));

            // The view returns to the parent folder rather than opening the new one.
            await NavigateToFolderAsync(parentId);
        }
    }
}

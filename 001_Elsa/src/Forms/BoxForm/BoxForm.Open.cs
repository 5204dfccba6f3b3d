/*
 * Handles three task pane requests for Box files: opening a file, listing its version history, and
 * opening one chosen version in Word. Each handler first reads the Box access token and sends
 * BoxAuthRequired back to the UI when there is none. The two open handlers reduce the name to its
 * last path segment and reject names not ending in DOCX_EXT. They then download the bytes, write
 * them into a new GUID-named temp folder and open that file in Word on the first open form's
 * thread when one exists. Opening the current file also tries to lock it in Box first, and only a
 * writable open under a held lock is recorded in _downloadedTempPaths.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Forms.BaseWebViewForm;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.WinForms;
using Elsa.Services;

namespace Elsa.Forms.BoxForm
{
    /// <summary>
    /// Task Pane WebView2 form for Box cloud storage integration.
    /// </summary>
    public sealed partial class BoxForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// Handles BoxOpenRequested — downloads the file from Box to a temp path
        /// and opens it in Word.
        /// </summary>
        private async Task HandleBoxOpenRequested(object sender,
            (string fileId, string fileName) args)
        {
            // Every log call in this file is guarded like this, so a form built without a logger
            // still runs.
            if (_logger is not null)
                _logger.LogInformation(
                    "BoxOpenRequested: fileId={FileId}, fileName={FileName}",
                    args.fileId, args.fileName);

            // ---- Get Box access token ----
            string accessToken = _boxAuthService.GetAccessToken();
            // A null or empty token stops the handler before any download, and the UI is asked to
            // authenticate instead.
            if (string.IsNullOrEmpty(accessToken))
            {
                if (_logger is not null)
                    _logger.LogWarning("BoxOpenRequested: no Box access token — cannot download file");
                await SendMessageAsync(new
                {
                    type = DocMindMessage.BoxAuthRequired
                });
                return;
            }

            // ---- Validate .docx extension ----
            // Strip any path the UI component may have included (defence-in-depth)
            args.fileName = Path.GetFileName(args.fileName);
            // Compared ordinally, ignoring case, so a name whose extension differs from DOCX_EXT
            // only in letter case still passes.
            if (!args.fileName.EndsWith(DOCX_EXT, StringComparison.OrdinalIgnoreCase))
            {
                if (_logger is not null)
                    _logger.LogInformation(
                        "BoxOpenRequested: rejected non-.docx file: {FileName}",
                        args.fileName);

                await SendMessageAsync(new
                {
                    type = DocMindMessage.BoxError,
                    message = ERR_NOT_DOCX
                });
                return;
            }

            // ---- Download bytes (no temp dir yet — avoids orphan if download fails) ----
            string tempPath = null;
            try
            {
                // Cancelling _cts makes this await throw, which is caught below and reported like
                // any other download failure.
                byte[] bytes = await _boxService
                    .DownloadFileAsync(accessToken, args.fileId, _cts.Token);

                // Null and zero-length results are both treated as an empty file, and no temp
                // folder is created for them.
                if (bytes is null || bytes.Length == 0)
                {
                    if (_logger is not null)
                        _logger.LogWarning(
                            "BoxOpenRequested: download returned empty bytes for fileId={FileId}",
                            args.fileId);

                    await SendMessageAsync(new
                    {
                        type = DocMindMessage.BoxError,
                        message = ERR_EMPTY
                    });
                    return;
                }

                // Only create the temp directory once we have bytes to write
                string tempDir = Path.Combine(Path.GetTempPath(),
                    string.Format(ID_001, Guid.NewGuid()));
                // Each request gets its own folder named by formatting ID_001 with a new GUID, so
                // two files with the same Box name never overwrite each other.
                Directory.CreateDirectory(tempDir);
                // The file keeps its Box name inside the folder, so Word shows that name; the
                // earlier GetFileName keeps it from leaving the folder.
                tempPath = Path.Combine(tempDir, args.fileName);
                File.WriteAllBytes(tempPath, bytes);
                if (_logger is not null)
                    _logger.LogInformation(
                        "BoxOpenRequested: saved file to tempPath={TempPath}",
                        tempPath);
            }
            catch (Exception dlEx)
            {
                // Reached on a failed download, folder creation or write; the UI gets ERR_DOWNLOAD
                // and Word is not touched.
                if (_logger is not null)
                    _logger.LogError(dlEx, ID_002);
                await SendMessageAsync(new
                {
                    type = DocMindMessage.BoxError,
                    message = ERR_DOWNLOAD
                });
                return;
            }

            // ---- Open in Word ----
            Microsoft.Office.Interop.Word.Application wordApp = Globals.ThisAddIn.Application;
            // With no Word application the handler ends after logging, and no message goes to the
            // UI.
            if (wordApp == null)
            {
                if (_logger is not null)
                    _logger.LogError(ID_003);
                return;
            }

            // Copies captured by the local function, which may run later through BeginInvoke after
            // this handler has already returned.
            string capturedTempPath = tempPath;
            string capturedFileName = args.fileName;
            // The lock is tried before opening so the outcome can decide whether the document
            // opens writable or read-only.
            BoxFileLockOutcome lockOutcome = await TryLockBoxFileAsync(accessToken, args.fileId, args.fileName);
            bool? readOnlyChoice;
            // Acquired opens writable without asking; the other two outcomes ask the user, and a
            // null answer or any unlisted outcome leaves readOnlyChoice null.
            switch (lockOutcome)
            {
                case BoxFileLockOutcome.Acquired:
                    readOnlyChoice = false;
                    break;
                case BoxFileLockOutcome.LockedByOther:
                    readOnlyChoice = PromptOpenLockedFileReadOnly();
                    break;
                case BoxFileLockOutcome.LockFailed:
                    readOnlyChoice = PromptOpenWithoutLock();
                    break;
                default:
                    readOnlyChoice = null;
                    break;
            }

            // A null choice ends the handler without opening Word; the downloaded temp file stays
            // on disk.
            if (!readOnlyChoice.HasValue)
                return;

            bool readOnlyMode = readOnlyChoice.Value;
            // BeginInvoke queues the Word call on the first open form's UI thread and does not
            // wait, so errors are handled inside OpenInWord. With no open form it runs directly
            // here.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
                System.Windows.Forms.Application.OpenForms[0].BeginInvoke(new Action(() => OpenInWord(readOnlyMode)));
            else
                OpenInWord(readOnlyMode);

            void OpenInWord(bool readOnly)
            {
                try
                {
            Microsoft.Office.Interop.Word.Documents openDocs = wordApp.Documents;
            object path = capturedTempPath;
            // Documents.Open takes every argument by ref as object, so values are boxed into
            // locals; Type.Missing lets Word use its default for a parameter.
            object readOnlyArgument = readOnly;
            object confirmConversions = System.Type.Missing;
            object missing = System.Type.Missing;
            object encoding = System.Type.Missing;
                    // Positions are FileName, ConfirmConversions, ReadOnly, then seven defaults,
                    // then Encoding as the eleventh argument and five more defaults.
                    openDocs.Open(ref path, ref confirmConversions, ref readOnlyArgument,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref encoding,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing);
            if (_logger is not null)
                _logger.LogInformation(
                            "BoxOpenRequested: Word Open succeeded for {FileName}, readOnly={ReadOnly}",
                            capturedFileName, readOnly);
            // Only a writable open under a lock this handler acquired maps the temp path to the
            // Box file id; read-only and unlocked opens are not tracked.
            if (!readOnly && lockOutcome == BoxFileLockOutcome.Acquired)
                _downloadedTempPaths[capturedTempPath] = args.fileId;
                }
                catch (Exception wordEx)
        {
            if (_logger is not null)
                _logger.LogError(wordEx, ID_004);
            // The catch sits inside a non-async local function, so the error message is sent
            // without awaiting; it reuses ERR_DOWNLOAD.
            _ = SendMessageAsync(new
            {
                type = DocMindMessage.BoxError,
                message = ERR_DOWNLOAD
            });
        }
            }
        }

        /// <summary>
        /// Handles BoxShowVersionsRequested — retrieves Box file version history
        /// and emits it to the UI.
        /// </summary>
        private async Task HandleBoxShowVersionsRequested(object sender,
            (string fileId, string fileName) args)
        {
            if (_logger is not null)
                _logger.LogInformation(
                    "BoxShowVersionsRequested: fileId={FileId}, fileName={FileName}",
                    args.fileId, args.fileName);

            string accessToken = _boxAuthService.GetAccessToken();
            // Same token rule as the open handler: no token means BoxAuthRequired and no request
            // to Box.
            if (string.IsNullOrEmpty(accessToken))
            {
                await SendMessageAsync(new
                {
                    type = DocMindMessage.BoxAuthRequired
                });
                return;
            }

            // Not wrapped in try/catch, so an exception from this call propagates to whatever
            // invoked the handler.
            var versions = await _boxService.GetFileVersionsAsync(
                    accessToken, args.fileId, _cts.Token);

            // Only null is reported as ERR_VERSIONS_EMPTY; an empty list still goes out as a
            // BoxVersions message with no entries.
            if (versions is null)
            {
                await SendMessageAsync(new
                {
                    type = DocMindMessage.BoxError,
                    message = ERR_VERSIONS_EMPTY
                });
                return;
            }

            // Each version is projected into an anonymous object whose camelCase property names
            // become the message fields, and ToList materializes it before sending.
            await SendMessageAsync(new
            {
                type = DocMindMessage.BoxVersions,
                fileId = args.fileId,
                fileName = args.fileName,
                versions = versions.Select(v => new
                {
                    id = v.Id,
                    versionNumber = v.VersionNumber,
                    modifiedAt = v.ModifiedAt,
                    size = v.Size,
                    modifiedBy = v.ModifiedBy,
                    fileName = v.FileName
                }).ToList()
            });
        }

        /// <summary>
        /// Handles BoxOpenVersionRequested — downloads a specific version of a Box file.
        /// </summary>
        private async Task HandleBoxOpenVersionRequested(object sender,
            (string fileId, string versionId, string fileName) args)
        {
            if (_logger is not null)
                _logger.LogInformation(
                    "BoxOpenVersionRequested: fileId={FileId}, versionId={VersionId}",
                    args.fileId, args.versionId);

            string accessToken = _boxAuthService.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                await SendMessageAsync(new
                {
                    type = DocMindMessage.BoxAuthRequired
                });
                return;
            }

            // Validate .docx extension
            args.fileName = Path.GetFileName(args.fileName);
            // Same rule as opening the current file: the name is cut to its last segment, then
            // checked against DOCX_EXT ignoring case.
            if (!args.fileName.EndsWith(DOCX_EXT, StringComparison.OrdinalIgnoreCase))
            {
                await SendMessageAsync(new
                {
                    type = DocMindMessage.BoxError,
                    message = ERR_NOT_DOCX
                });
                return;
            }

            // Download version bytes (no temp dir yet — avoids orphan if download fails)
            string tempPath = null;
            try
            {
                // Fetches the bytes of the given versionId rather than the current file, with the
                // same cancellation token.
                byte[] bytes = await _boxService
                    .DownloadFileVersionAsync(accessToken, args.fileId, args.versionId, _cts.Token);

                // Uses ERR_VERSION_EMPTY, distinct from ERR_VERSIONS_EMPTY used when the version
                // list is missing.
                if (bytes is null || bytes.Length == 0)
                {
                    await SendMessageAsync(new
                    {
                        type = DocMindMessage.BoxError,
                        message = ERR_VERSION_EMPTY
                    });
                    return;
                }

                // Only create the temp directory once we have bytes to write
                string tempDir = Path.Combine(Path.GetTempPath(),
                    string.Format(ID_001, Guid.NewGuid()));
                // Same per-request GUID folder scheme as the current-file open, so several
                // versions of one file can be open at once.
                Directory.CreateDirectory(tempDir);
                tempPath = Path.Combine(tempDir, args.fileName);
                File.WriteAllBytes(tempPath, bytes);
            }
            catch (Exception dlEx)
            {
                if (_logger is not null)
                    _logger.LogError(dlEx, ID_006);
                await SendMessageAsync(new
                {
                    type = DocMindMessage.BoxError,
                    message = ERR_DOWNLOAD
                });
                return;
            }

            // Open in Word
            Microsoft.Office.Interop.Word.Application wordApp = Globals.ThisAddIn.Application;
            // As with the current file, a missing Word application ends the handler after logging
            // only.
            if (wordApp == null)
            {
                if (_logger is not null)
                    _logger.LogError("BoxOpenVersionRequested: Word application is not available");
                return;
            }

            string capturedTempPath = tempPath;
            string capturedFileName = args.fileName;
            // No Box lock is tried for a version, and this path never adds to
            // _downloadedTempPaths.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
                System.Windows.Forms.Application.OpenForms[0].BeginInvoke(new Action(OpenVersionInWord));
            else
                OpenVersionInWord();

            void OpenVersionInWord()
            {
                try
                {
            Microsoft.Office.Interop.Word.Documents openDocs = wordApp.Documents;
            object path = capturedTempPath;
            object confirmConversions = System.Type.Missing;
            // wordDefault fills both ReadOnly and Encoding, so nothing forces the version
            // read-only and Word chooses both itself.
            object wordDefault = System.Type.Missing;
            object missing = System.Type.Missing;
                    openDocs.Open(ref path, ref confirmConversions, ref wordDefault,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref wordDefault,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing);
            if (_logger is not null)
                _logger.LogInformation(
                            "BoxOpenVersionRequested: Word Open succeeded for {FileName}",
                            capturedFileName);
                }
                catch (Exception wordEx)
        {
            if (_logger is not null)
                _logger.LogError(wordEx, "BoxOpenVersionRequested: failed to open version in Word");
            // Sent without awaiting for the same reason as in OpenInWord; the user sees
            // ERR_DOWNLOAD even though the download itself succeeded.
            _ = SendMessageAsync(new
            {
                type = DocMindMessage.BoxError,
                message = ERR_DOWNLOAD
            });
        }
            }
        }
    }
}

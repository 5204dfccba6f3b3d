/*
 * Restores a saved project context for every window of a Word document from the document's custom
 * XML, or clears those windows' contexts when nothing usable is found. The load method first
 * collects the document's window handles. It then reads a JSON object under the first of two
 * custom XML keys that succeeds and picks the newest stored entry whose username matches the
 * current token's username and whose project is in the caller's list. It writes that entry's
 * project id and label to every handle through the singleton context service. Each unmet condition
 * leads to a clear, and any exception is caught and ignored.
 */
using Elsa.Authentication.Cognito;
using Elsa.Configuration;
using Elsa.Extensions;
using Elsa.Services.AppAdaptor;
using Elsa.Services.MellatiaSavedContextService;
using Elsa.Word;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Elsa.Services.MellatiaSavedContextLoader
{
    public class MellatiaSavedContextLoader : IMellatiaSavedContextLoader
    {
        private readonly ITokenProvider tokenProvider;
        /// <summary>
        /// Read once at construction. When false, loading returns at once and neither sets nor
        /// clears any context.
        /// </summary>
        private readonly bool mellatiaAuthenticationEnabled = FeatureConfiguration.MellatiaAuthentication;

        public MellatiaSavedContextLoader(ITokenProvider tokenProvider)
        {
            this.tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
        }

        
        /// <summary>
        /// A null projectIds throws inside the try and is swallowed, so nothing changes. An empty
        /// list clears every window of the document.
        /// </summary>
        public void LoadMellatiaSavedContextFromCustomXml(Microsoft.Office.Interop.Word.Document doc, List<string> projectIds)
        {
            if (!mellatiaAuthenticationEnabled)
            {
                return;
            }

            try
            {
                MellatiaSavedContextService.MellatiaSavedContextService service = MellatiaSavedContextService.MellatiaSavedContextService.GetInstance();
                if (doc == null)
                {
                    return;
                }

                // Handles are gathered before any early exit so that every clear path below can
                // reach all of the document's windows.
                List<int> allHwndsForDocument = GetAllHwndsForDocument(doc);
                if (projectIds.Count == 0)
                {
                    ClearMellatiaSavedContexts(service, allHwndsForDocument);
                    return;
                }

                JObject contextObj = null;
                // The keys are tried in this order and the first successful read wins, so the
                // column-labels key is used only when the list key cannot be read.
                string[] keysToTry = { CustomXmlHelper.LAWGUESAVEDCONTEXT_LIST, CustomXmlHelper.LAWGUESAVEDCONTEXT_LIST_COLUMN_LABELS };
                bool foundContext = false;
                foreach (var key in keysToTry)
                {
                    if (CustomXmlHelper.TryReadContextFromCustomXml<JObject>(doc, key, out contextObj, null))
                    {
                        foundContext = true;
                        break;
                    }
                }

                if (!foundContext || contextObj == null)
                {
                    ClearMellatiaSavedContexts(service, allHwndsForDocument);
                    return;
                }

                var storedContexts = contextObj["MellatiaContextsByDocumentHwnd"] as JArray;
                if (storedContexts == null || storedContexts.Count == 0)
                {
                    ClearMellatiaSavedContexts(service, allHwndsForDocument);
                    return;
                }

                // Without a known user no entry can be matched, so the windows are cleared rather
                // than shown another user's context.
                string currentUsername = TryGetCurrentUsername();
                if (string.IsNullOrEmpty(currentUsername))
                {
                    ClearMellatiaSavedContexts(service, allHwndsForDocument);
                    return;
                }

                // Entries are filtered by exact, case-sensitive username and sorted newest first,
                // with a missing CreatedDateTime sorting as 0. The first one whose ProjectId is in
                // the list is taken. Example: entries (a, p1, 5), (a, p2, 9), (b, p1, 12), user a,
                // list [p1] gives (a, p1, 5).
                JToken bestMatch = storedContexts
                    .Where(item => string.Equals((string)item["OidcUsername"], currentUsername, StringComparison.Ordinal))
                    .OrderByDescending(item => (long?)item["CreatedDateTime"] ?? 0)
                    .FirstOrDefault(item =>
                        projectIds.Contains((string)item["ProjectId"]));

                if (bestMatch == null)
                {
                    ClearMellatiaSavedContexts(service, allHwndsForDocument);
                    return;
                }

                var loadedProjectId = (string)bestMatch["ProjectId"];
                var loadedProjectLabel = (string)bestMatch["ProjectLabel"];

                // Both the id and the label are required; an entry that has only one of them
                // counts as no match.
                if (string.IsNullOrEmpty(loadedProjectId) || string.IsNullOrEmpty(loadedProjectLabel))
                {
                    ClearMellatiaSavedContexts(service, allHwndsForDocument);
                    return;
                }
                // Every window of the document receives the same project context.
                foreach (var hwnd in allHwndsForDocument)
                {
                    service.SetMellatiaSavedContext(hwnd, loadedProjectId, loadedProjectLabel);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null when the token info is missing or the call throws, and the caller treats
        /// that as no user.
        /// </summary>
        private string TryGetCurrentUsername()
        {
            try
            {
                return tokenProvider.GetAuthTokenInfo()?.Username;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the handles of the document's windows and releases each COM window wrapper after
        /// reading it. If enumeration finds none or throws, it falls back to the application's
        /// active window, but only when that window shows this same document.
        /// </summary>
        private static List<int> GetAllHwndsForDocument(Microsoft.Office.Interop.Word.Document document)
        {
            var hwnds = new List<int>();
            Microsoft.Office.Interop.Word.Windows windows = null;

            try
            {
                windows = document.Windows;
                foreach (Microsoft.Office.Interop.Word.Window window in windows)
                {
                    try
                    {
                        hwnds.Add(window.Hwnd);
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(window);
                    }
                }
            }
            catch { }
            finally
            {
                if (windows != null)
                {
                    Marshal.ReleaseComObject(windows);
                }
            }

            // The fallback runs only when the enumeration yielded nothing.
            if (hwnds.Count > 0)
            {
                return hwnds;
            }

            try
            {
                var word = document.Application;
                if (word != null)
                {
                    if (word.HasActiveDocument())
                    {
                        Microsoft.Office.Interop.Word.Window activeWin = new AppAdaptor.AppAdaptor(word).TryGetActiveWindow();
                        if (activeWin != null && IsWindowForDocument(activeWin, document))
                        {
                            hwnds.Add(activeWin.Hwnd);
                        }
                    }
                }
            }
            catch { }

            return hwnds;
        }

        /// <summary>
        /// COM identity is defined by the IUnknown pointer, so two wrappers for one document are
        /// compared through it rather than by .NET reference. Each pointer from
        /// GetIUnknownForObject carries a reference that is released in finally.
        /// </summary>
        private static bool IsWindowForDocument(Microsoft.Office.Interop.Word.Window window, Microsoft.Office.Interop.Word.Document document)
        {
            Microsoft.Office.Interop.Word.Document winDoc = null;
            IntPtr p1 = IntPtr.Zero, p2 = IntPtr.Zero;
            try
            {
                winDoc = window.Document;
                if (winDoc == null)
                    return false;
                p1 = Marshal.GetIUnknownForObject(winDoc);
                p2 = Marshal.GetIUnknownForObject(document);
                return p1 == p2;
            }
            catch { return false; }
            finally
            {
                if (p1 != IntPtr.Zero) Marshal.Release(p1);
                if (p2 != IntPtr.Zero) Marshal.Release(p2);
            }
        }

        /// <summary>
        /// Clears the saved context for each handle. An empty handle list does nothing.
        /// </summary>
        private static void ClearMellatiaSavedContexts(MellatiaSavedContextService.MellatiaSavedContextService service, IEnumerable<int> hwnds)
        {
            foreach (var hwnd in hwnds)
            {
                service.ClearMellatiaSavedContext(hwnd);
            }
        }
    }
}

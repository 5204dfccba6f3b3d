/*
 * Applies numbering settings in a borderless shell of 600x520 showing post_numbering_form.html.
 * When the page is ready it is told whether the Word selection covers one paragraph. It acts only
 * on submitPostNumbering: the payload is read as a PostNumberingSettingsRequest and applied
 * through the service, followed by a success toast, or an error toast and a rethrow that
 * MessageReceived swallows.
 */
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using Newtonsoft.Json;
using System;
using Elsa.Settings.Services;

namespace Elsa.Forms.ZenlalioMacroForm
{
    public sealed class ZenlalioPostNumberingForm : ZenlalioMacroFormBase
    {
        public ZenlalioPostNumberingForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher) : base(userId, service, settings, exceptionCatcher, "post_numbering_form.html", "甲乙ナンバリング")
        {
            Name = "ZenlalioPostNumberingForm";
        }

        public override bool UsesReactShell => true;

        public override System.Drawing.Size DesiredShellClientSize => new System.Drawing.Size(600, 520);

        /// <summary>
        /// Runs after the page posts ready. IsParagraphSelected is true only when the selection's
        /// paragraph count is exactly 1, so a selection touching two paragraphs gives false.
        /// </summary>
        protected override void SendInitializeMessage()
        {
            SendMessage(JsonConvert.SerializeObject(new
            {
                type = "initSelection",
                payload = new
                {
                    IsParagraphSelected = Globals.ThisAddIn.Application.Selection.Paragraphs.Count == 1
                }
            }));
        }

        protected override void HandleMessage(string messageType, string jsonString, Newtonsoft.Json.JsonSerializerSettings jsonSettings)
        {
            if (messageType != "submitPostNumbering")
            {
                return;
            }

            var request = DeserializePayload<PostNumberingSettingsRequest>(jsonString, jsonSettings);
            if (request is null)
            {
                return;
            }

            try
            {
                // The third argument is the three-character rank setting as it stands at each
                // submit, not at form creation.
                Service.ApplyPostNumberingSettings(
                    Globals.ThisAddIn.Application,
                    request,
                    SettingsService.Instance.ZenlalioMacroUseThreeCharRank);

                SendCompleted("甲乙ナンバリングを適用しました。");
            }
            catch (System.Exception)
            {
                SendError("適用に失敗しました。");
                // Rethrown after the toast; the base MessageReceived catches it.
                throw;
            }
        }
    }
}

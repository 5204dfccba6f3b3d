/*
 * Backs a dialog whose "apply" message carries finalize settings. The JSON is deserialized into a
 * FinalizeSettingsRequest and handed, with the host application, to the service's
 * FinalizeDocument, and on success completion is sent under the same title string given to the
 * base constructor.
 */
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using Elsa.UserId;
using Newtonsoft.Json;
using System;
using System.Drawing;

namespace Elsa.Forms.ZenlalioMacroForm
{
    public sealed class ZenlalioFinalizeForm : ZenlalioMacroFormBase
    {
        public ZenlalioFinalizeForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher)
            : base(userId, service, settings, exceptionCatcher, "確定_設定", "FinalizeShellReady")
        {
            Name = "ZenlalioFinalizeForm";
        }

        public override bool UsesReactShell => true;

        public override Size DesiredShellClientSize => new Size(620, 720);

        protected override void HandleMessage(string messageType, string jsonString, JsonSerializerSettings jsonSettings)
        {
            // Only "apply" is acted on; other types, and payloads that deserialize to null, return
            // without any reply to the shell.
            if (messageType != "apply")
            {
                return;
            }

            var payload = DeserializePayload<FinalizeSettingsRequest>(jsonString, jsonSettings);
            if (payload == null)
            {
                return;
            }

            try
            {
                Service.FinalizeDocument(Globals.ThisAddIn.Application, payload);
                SendCompleted("確定_設定");
            }
            catch (Exception exception)
            {
                // The error is reported to the shell and then rethrown, so a failure is both shown
                // and propagated.
                SendError(exception.Message);
                throw;
            }
        }
    }
}

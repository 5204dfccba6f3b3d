/*
 * Backs a dialog that applies a format change to the host document. A "change" message is
 * deserialized into a FormatChangeRequest and passed, with the host application, to the service's
 * ApplyFormatChange, after which completion is sent under the same title string given to the base
 * constructor.
 */
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using Elsa.UserId;
using Newtonsoft.Json;
using System;
using System.Drawing;

namespace Elsa.Forms.ZenlalioMacroForm
{
    public sealed class ZenlalioFormatForm : ZenlalioMacroFormBase
    {
        public ZenlalioFormatForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher)
            : base(userId, service, settings, exceptionCatcher, "フォーマット", "FormatShellReady")
        {
            Name = "ZenlalioFormatForm";
        }

        public override bool UsesReactShell => true;

        public override Size DesiredShellClientSize => new Size(560, 360);

        protected override void HandleMessage(string messageType, string jsonString, JsonSerializerSettings jsonSettings)
        {
            // Other message types, and a null payload, end the call with no reply.
            if (messageType != "change")
            {
                return;
            }

            var payload = DeserializePayload<FormatChangeRequest>(jsonString, jsonSettings);
            if (payload == null)
            {
                return;
            }

            try
            {
                Service.ApplyFormatChange(Globals.ThisAddIn.Application, payload);
                SendCompleted("フォーマット");
            }
            catch (Exception exception)
            {
                // Rethrowing after the error message keeps the failure visible to the caller as
                // well as to the shell.
                SendError(exception.Message);
                throw;
            }
        }
    }
}

/*
 * Backs a dialog whose "process" message is deserialized into a FullWidthSingleCharacterRequest
 * and passed, with the host application, to the service's InsertFullWidthSingleCharacter. On
 * success the shell gets a completion message; on failure it gets the exception text, and the
 * exception is then rethrown.
 */
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using Elsa.UserId;
using Newtonsoft.Json;
using System;
using System.Drawing;

namespace Elsa.Forms.ZenlalioMacroForm
{
    public sealed class ZenlalioFullWidthForm : ZenlalioMacroFormBase
    {
        public ZenlalioFullWidthForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher)
            : base(userId, service, settings, exceptionCatcher, "印付_1文字全角変更", "FullWidthShellReady")
        {
            Name = "ZenlalioFullWidthForm";
        }

        public override bool UsesReactShell => true;

        public override Size DesiredShellClientSize => new Size(560, 380);

        protected override void HandleMessage(string messageType, string jsonString, JsonSerializerSettings jsonSettings)
        {
            // Any message type other than "process" is dropped silently.
            if (messageType != "process")
            {
                return;
            }

            var payload = DeserializePayload<FullWidthSingleCharacterRequest>(jsonString, jsonSettings);
            if (payload == null)
            {
                return;
            }

            // Completion is sent only after the service call returns, so a throw skips it and goes
            // to the catch instead.
            try
            {
                Service.InsertFullWidthSingleCharacter(Globals.ThisAddIn.Application, payload);
                SendCompleted("印付_1文字全角変更");
            }
            catch (Exception exception)
            {
                SendError(exception.Message);
                throw;
            }
        }
    }
}

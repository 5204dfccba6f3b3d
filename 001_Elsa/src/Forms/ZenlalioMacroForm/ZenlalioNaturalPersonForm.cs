/*
 * Inserts a natural-person party. It loads natural_person_form.html into a borderless shell of
 * 940x700 and acts only on submitNaturalPersonParty messages. The payload is read as a
 * NaturalPersonPartyRequest and passed with the Word application to the service. Success shows a
 * toast; failure shows an error toast and rethrows to MessageReceived, which swallows it. Other
 * message types and a missing payload do nothing.
 */
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using System;

namespace Elsa.Forms.ZenlalioMacroForm
{
    public sealed class ZenlalioNaturalPersonForm : ZenlalioMacroFormBase
    {
        public ZenlalioNaturalPersonForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher) : base(userId, service, settings, exceptionCatcher, "natural_person_form.html", "個人挿入")
        {
            Name = "ZenlalioNaturalPersonForm";
        }

        public override bool UsesReactShell => true;

        public override System.Drawing.Size DesiredShellClientSize => new System.Drawing.Size(940, 700);

        protected override void HandleMessage(string messageType, string jsonString, Newtonsoft.Json.JsonSerializerSettings jsonSettings)
        {
            if (messageType != "submitNaturalPersonParty")
            {
                return;
            }

            var request = DeserializePayload<NaturalPersonPartyRequest>(jsonString, jsonSettings);
            if (request is null)
            {
                return;
            }

            try
            {
                Service.InsertNaturalPersonParty(Globals.ThisAddIn.Application, request);
                SendCompleted("個人の甲/乙を挿入しました。");
            }
            catch (System.Exception)
            {
                SendError("挿入に失敗しました。");
                // Rethrown after the toast; the base MessageReceived catches it and stops it
                // there.
                throw;
            }
        }
    }
}

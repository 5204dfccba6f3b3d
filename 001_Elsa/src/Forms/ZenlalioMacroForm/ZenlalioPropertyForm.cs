/*
 * Inserts property information in a borderless shell of 760x820 showing property_form.html. Only
 * submitPropertyInfo is handled: its payload is read as a PropertyInfoRequest and passed with the
 * Word application to the service. Success shows a toast; failure shows an error toast and
 * rethrows to MessageReceived, which swallows it. A missing payload does nothing.
 */
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using System;

namespace Elsa.Forms.ZenlalioMacroForm
{
    public sealed class ZenlalioPropertyForm : ZenlalioMacroFormBase
    {
        public ZenlalioPropertyForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher) : base(userId, service, settings, exceptionCatcher, "property_form.html", "物件挿入")
        {
            Name = "ZenlalioPropertyForm";
        }

        public override bool UsesReactShell => true;

        public override System.Drawing.Size DesiredShellClientSize => new System.Drawing.Size(760, 820);

        protected override void HandleMessage(string messageType, string jsonString, Newtonsoft.Json.JsonSerializerSettings jsonSettings)
        {
            if (messageType != "submitPropertyInfo")
            {
                return;
            }

            var request = DeserializePayload<PropertyInfoRequest>(jsonString, jsonSettings);
            if (request is null)
            {
                return;
            }

            try
            {
                Service.InsertPropertyInfo(Globals.ThisAddIn.Application, request);
                SendCompleted("物件情報を挿入しました。");
            }
            catch (System.Exception)
            {
                SendError("挿入に失敗しました。");
                // Rethrown after the toast; the base MessageReceived catches it.
                throw;
            }
        }
    }
}

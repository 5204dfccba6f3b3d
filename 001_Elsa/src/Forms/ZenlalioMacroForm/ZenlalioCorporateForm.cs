using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using System.Drawing;

namespace Elsa.Forms.ZenlalioMacroForm
{
    /// <summary>
    /// Corporate-party dialog (商号, 本店所在地, 代表者). It acts only on "submitCorporateParty".
    /// </summary>
    public sealed class ZenlalioCorporateForm : ZenlalioMacroFormBase
    {
        public ZenlalioCorporateForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher) : base(userId, service, settings, exceptionCatcher, "corporate_form.html", "法人挿入")
        {
            Name = "ZenlalioCorporateForm";
        }

        public override bool UsesReactShell => true;

        public override Size DesiredShellClientSize => new Size(940, 700);

        protected override void HandleMessage(string messageType, string jsonString, Newtonsoft.Json.JsonSerializerSettings jsonSettings)
        {
            // Any other message type is dropped without a reply to the page.
            if (messageType != "submitCorporateParty")
            {
                return;
            }

            var request = DeserializePayload<CorporatePartyRequest>(jsonString, jsonSettings);
            // A payload that does not deserialize is also dropped without an error toast.
            if (request is null)
            {
                return;
            }

            // After the error toast the exception is rethrown; MessageReceived's catch absorbs it
            // and the form stays open.
            try
            {
                Service.InsertCorporateParty(Globals.ThisAddIn.Application, request);
                // Completed is sent only after the insertion returns. If insertion fails, the page
                // gets only the error.
                SendCompleted("法人の甲/乙を挿入しました。");
            }
            catch (System.Exception)
            {
                SendError("挿入に失敗しました。");
                // Rethrowing lets the exception reach the outer handler after the user has been
                // told.
                throw;
            }
        }
    }
}

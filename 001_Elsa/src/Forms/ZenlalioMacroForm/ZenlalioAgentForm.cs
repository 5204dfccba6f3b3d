/*
 * Runs the agent-insert dialog. When the page sends "submitAgentInfo", the payload is read as an
 * agent request and handed to the macro service along with the add-in's application. The page then
 * gets a completion or an error message.
 */
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using System.Drawing;

namespace Elsa.Forms.ZenlalioMacroForm
{
    /// <summary>
    /// Agent dialog (事務所, 連絡先, 肩書, 氏名). It acts only on "submitAgentInfo".
    /// </summary>
    public sealed class ZenlalioAgentForm : ZenlalioMacroFormBase
    {
        public ZenlalioAgentForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher) : base(userId, service, settings, exceptionCatcher, "agent_form.html", "代理人挿入")
        {
            Name = "ZenlalioAgentForm";
        }

        public override bool UsesReactShell => true;

        public override Size DesiredShellClientSize => new Size(940, 700);

        protected override void HandleMessage(string messageType, string jsonString, Newtonsoft.Json.JsonSerializerSettings jsonSettings)
        {
            if (messageType != "submitAgentInfo")
            {
                return;
            }

            var request = DeserializePayload<AgentInfoRequest>(jsonString, jsonSettings);
            // A payload that deserializes to null ends the handling with no message back to the
            // page.
            if (request is null)
            {
                return;
            }

            // After the error toast the exception is rethrown; MessageReceived's catch absorbs it
            // and the form stays open.
            try
            {
                Service.InsertAgentInfo(Globals.ThisAddIn.Application, request);
                // This is reached only if the insert did not throw, so the page never gets both
                // messages for one submit.
                SendCompleted("代理人を挿入しました。");
            }
            catch (System.Exception)
            {
                SendError("挿入に失敗しました。");
                throw;
            }
        }
    }
}

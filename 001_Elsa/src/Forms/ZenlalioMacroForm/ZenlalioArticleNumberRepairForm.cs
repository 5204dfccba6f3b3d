using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using System.Drawing;

namespace Elsa.Forms.ZenlalioMacroForm
{
    /// <summary>
    /// Article-number repair dialog: shifts the articles of a range, with their references, by a
    /// count. It acts only on "submitArticleNumberRepair".
    /// </summary>
    public sealed class ZenlalioArticleNumberRepairForm : ZenlalioMacroFormBase
    {
        public ZenlalioArticleNumberRepairForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher) : base(userId, service, settings, exceptionCatcher, "article_number_repair_form.html", "条番号修正")
        {
            Name = "ZenlalioArticleNumberRepairForm";
        }

        public override bool UsesReactShell => true;

        public override Size DesiredShellClientSize => new Size(560, 420);

        protected override void HandleMessage(string messageType, string jsonString, Newtonsoft.Json.JsonSerializerSettings jsonSettings)
        {
            if (messageType != "submitArticleNumberRepair")
            {
                return;
            }

            var request = DeserializePayload<ArticleNumberRepairRequest>(jsonString, jsonSettings);
            if (request is null)
            {
                return;
            }

            // After the error toast the exception is rethrown; MessageReceived's catch absorbs it
            // and the form stays open.
            try
            {
                Service.RepairArticleNumbers(Globals.ThisAddIn.Application, request);
                SendCompleted("条番号をずらしました。");
            }
            catch (System.Exception)
            {
                SendError("修正に失敗しました。");
                throw;
            }
        }
    }
}

using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using System.Drawing;

namespace Elsa.Forms.ZenlalioMacroForm
{
    /// <summary>
    /// Contract indent dialog: font size and fonts of the contract's ranks. It acts only on
    /// "submitContractIndent".
    /// </summary>
    public sealed class ZenlalioContractIndentForm : ZenlalioMacroFormBase
    {
        public ZenlalioContractIndentForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher) : base(userId, service, settings, exceptionCatcher, "contract_indent_form.html", "契約書インデント")
        {
            Name = "ZenlalioContractIndentForm";
        }

        public override bool UsesReactShell => true;

        public override Size DesiredShellClientSize => new Size(620, 520);

        protected override void HandleMessage(string messageType, string jsonString, Newtonsoft.Json.JsonSerializerSettings jsonSettings)
        {
            if (messageType != "submitContractIndent")
            {
                return;
            }

            var request = DeserializePayload<ContractIndentSettingsRequest>(jsonString, jsonSettings);
            if (request is null)
            {
                return;
            }

            // After the error toast the exception is rethrown; MessageReceived's catch absorbs it
            // and the form stays open.
            try
            {
                Service.ApplyContractIndentSettings(Globals.ThisAddIn.Application, request);
                SendCompleted("インデントを設定しました。");
            }
            catch (System.Exception)
            {
                SendError("設定に失敗しました。");
                throw;
            }
        }
    }
}

/*
 * Backs a dialog that inserts today's date into the host document. On initialization it sends the
 * shell today's date as yyyy-MM-dd and four preview strings built by the service, one each for the
 * Gregorian, Reiwa, GregorianWithEra and ReiwaWithGregorian kinds, with every flag false. An
 * "insert" message is then deserialized and passed, with the host application, to the service.
 */
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using Elsa.UserId;
using Newtonsoft.Json;
using System;
using System.Drawing;

namespace Elsa.Forms.ZenlalioMacroForm
{
    public sealed class ZenlalioDateForm : ZenlalioMacroFormBase
    {
        public ZenlalioDateForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher)
            : base(userId, service, settings, exceptionCatcher, "印付_日付", "DateShellReady")
        {
            Name = "ZenlalioDateForm";
        }

        public override bool UsesReactShell => true;

        public override Size DesiredShellClientSize => new Size(720, 560);

        protected override void SendInitializeMessage()
        {
            // Read once, so the ISO date and all four previews describe the same day even if the
            // clock crosses midnight while the message is being built.
            var today = DateTime.Today;
            SendMessage(JsonConvert.SerializeObject(new
            {
                type = "initialize",
                payload = new
                {
                    today = today.ToString("yyyy-MM-dd"),
                    previews = new[]
                    {
                        Service.BuildDateText(today, ZenlalioDateFormatKind.Gregorian, false, false, false),
                        Service.BuildDateText(today, ZenlalioDateFormatKind.Reiwa, false, false, false),
                        Service.BuildDateText(today, ZenlalioDateFormatKind.GregorianWithEra, false, false, false),
                        Service.BuildDateText(today, ZenlalioDateFormatKind.ReiwaWithGregorian, false, false, false)
                    }
                }
            }));
        }

        protected override void HandleMessage(string messageType, string jsonString, JsonSerializerSettings jsonSettings)
        {
            // Every other message type is ignored without a reply.
            if (messageType != "insert")
            {
                return;
            }

            var payload = DeserializePayload<DateInsertRequest>(jsonString, jsonSettings);
            if (payload == null)
            {
                return;
            }

            try
            {
                // The date is read again here rather than reused from initialization, so a form
                // left open past midnight inserts relative to the new day.
                Service.InsertDate(Globals.ThisAddIn.Application, payload, DateTime.Today);
                SendCompleted("印付_日付");
            }
            catch (Exception exception)
            {
                // The error text goes to the shell first, and the exception is then rethrown so it
                // still reaches this method's caller.
                SendError(exception.Message);
                throw;
            }
        }
    }
}

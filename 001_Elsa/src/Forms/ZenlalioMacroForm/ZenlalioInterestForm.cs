/*
 * Backs an interest calculation dialog. Initialization sends only today's date. After that the
 * shell can send "preview", which is answered with a "previewReady" message whose text comes from
 * BuildInterestCalculationText, or "insert", which writes the calculation into the host document
 * through InsertInterestCalculation. Both use DateTime.Today as read when the message arrives.
 */
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using Elsa.UserId;
using Newtonsoft.Json;
using System;
using System.Drawing;

namespace Elsa.Forms.ZenlalioMacroForm
{
    public sealed class ZenlalioInterestForm : ZenlalioMacroFormBase
    {
        public ZenlalioInterestForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher)
            : base(userId, service, settings, exceptionCatcher, "金利計算", "InterestShellReady")
        {
            Name = "ZenlalioInterestForm";
        }

        public override bool UsesReactShell => true;

        public override Size DesiredShellClientSize => new Size(720, 720);

        protected override void SendInitializeMessage()
        {
            SendMessage(JsonConvert.SerializeObject(new
            {
                type = "initialize",
                payload = new
                {
                    today = DateTime.Today.ToString("yyyy-MM-dd")
                }
            }));
        }

        protected override void HandleMessage(string messageType, string jsonString, JsonSerializerSettings jsonSettings)
        {
            // Both accepted types share one request shape, so the payload is deserialized once
            // before branching.
            if (messageType != "insert" && messageType != "preview")
            {
                return;
            }

            var payload = DeserializePayload<InterestCalculationRequest>(jsonString, jsonSettings);
            if (payload == null)
            {
                return;
            }

            if (messageType == "preview")
            {
                // Preview touches no document and has no try/catch, so an exception from building
                // the text propagates without SendError being called.
                SendMessage(JsonConvert.SerializeObject(new
                {
                    type = "previewReady",
                    text = Service.BuildInterestCalculationText(payload, DateTime.Today)
                }));
                return;
            }

            try
            {
                Service.InsertInterestCalculation(Globals.ThisAddIn.Application, payload, DateTime.Today);
                SendCompleted("金利計算");
            }
            catch (Exception exception)
            {
                SendError(exception.Message);
                // Rethrown after the shell has been sent the error text.
                throw;
            }
        }
    }
}

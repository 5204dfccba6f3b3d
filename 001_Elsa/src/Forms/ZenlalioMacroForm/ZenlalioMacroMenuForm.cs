using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using Elsa.Settings.Services;
using Newtonsoft.Json;
using System;

namespace Elsa.Forms.ZenlalioMacroForm
{
    /// <summary>
    /// The macro menu shown in the macro task pane. Its items either run a macro on the selection
    /// at once (the kinds its help bubbles explain: rank, contractClause, contractClauseReverse,
    /// deleteLineBreaks, disableTrackFormatting, configureRank, repairNumberingRanks) or open a
    /// macro dialog ("openForm", and "reindex" for the article-number repair dialog).
    /// </summary>
    public sealed class ZenlalioMacroMenuForm : ZenlalioMacroFormBase
    {
        /// <summary>
        /// Names "openForm" takes, one per macro dialog.
        /// </summary>
        public const string ArticleNumberRepairFormName = "articleNumberRepair";

        private readonly Action<string> _openForm;

        /// <param name="openForm">Opens the macro dialog of that name for the pane's window.</param>
        public ZenlalioMacroMenuForm(
            UserId.UserId userId,
            IZenlalioMacroService service,
            BaseWebViewForm.FormSettings settings,
            ExceptionCatcher exceptionCatcher,
            Action<string> openForm) : base(userId, service, settings, exceptionCatcher, "macro_menu.html", "マクロ")
        {
            _openForm = openForm;
            Name = "ZenlalioMacroMenuForm";
        }

        /// <summary>
        /// Tells the page the stored three-character rank setting.
        /// </summary>
        protected override void SendInitializeMessage()
        {
            SendMessage(JsonConvert.SerializeObject(new
            {
                type = "initialize",
                payload = new { useThreeCharRank = SettingsService.Instance.ZenlalioMacroUseThreeCharRank }
            }));
        }

        protected override void HandleMessage(string messageType, string jsonString, JsonSerializerSettings jsonSettings)
        {
            var payload = DeserializePayload<MenuPayload>(jsonString, jsonSettings) ?? new MenuPayload();
            var application = Globals.ThisAddIn.Application;
            var useThreeCharRank = SettingsService.Instance.ZenlalioMacroUseThreeCharRank;
            try
            {
                switch (messageType)
                {
                    case "openForm":
                        if (!string.IsNullOrEmpty(payload.Form))
                        {
                            _openForm(payload.Form!);
                        }
                        return;
                    case "reindex":
                        _openForm(ArticleNumberRepairFormName);
                        return;
                    case "rank":
                        Service.ApplyRankInput(application, payload.Rank, payload.Rewrite, useThreeCharRank);
                        break;
                    case "contractClause":
                        Service.ApplyContractClauseInput(application, false);
                        break;
                    case "contractClauseReverse":
                        Service.ApplyContractClauseInput(application, true);
                        break;
                    case "deleteLineBreaks":
                        Service.DeleteLineBreaksInSelection(application);
                        break;
                    case "disableTrackFormatting":
                        Service.DisableTrackFormatting(application);
                        break;
                    case "configureRank":
                        // The page's choice is stored, so the other rank macros use it from now on.
                        SettingsService.Instance.ZenlalioMacroUseThreeCharRank = payload.UseThreeCharRank;
                        Service.ConfigureNumberingRanks(application, payload.UseThreeCharRank);
                        break;
                    case "repairNumberingRanks":
                        Service.RepairNumberingRanks(application, useThreeCharRank);
                        break;
                    default:
                        return;
                }

                SendCompleted("マクロを実行しました。");
            }
            catch (Exception)
            {
                SendError("マクロの実行に失敗しました。");
                throw;
            }
        }

        /// <summary>
        /// What the menu's items carry: the dialog to open, the rank to give and whether it
        /// replaces a mark already there, and the three-character rank choice.
        /// </summary>
        public sealed class MenuPayload
        {
            public string? Form { get; set; }

            public int Rank { get; set; }

            public bool Rewrite { get; set; }

            public bool UseThreeCharRank { get; set; }
        }
    }
}

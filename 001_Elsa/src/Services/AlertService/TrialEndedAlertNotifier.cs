/*
 * Decides on each organization change whether to show the trial-ended or the ending-soon alert,
 * with ended taking priority so at most one appears per change. Without an active window the
 * alert's URL and IDs are held as pending and shown on the next window activation. IDs are marked
 * dismissed only when the show call returns without throwing. Since ShowWithLinkButton swallows
 * errors after its argument checks, a false result mostly comes from those checks.
 */
using System;
using System.Collections.Generic;
using static System.Math;
using Elsa.Constants;
using Elsa.Forms.Alert;
using Elsa.Models;
using Elsa.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;

namespace Elsa.Services.AlertService
{
    /// <summary>
    /// 「契約が終了しました」本文アラートを出す処理。
    /// ドキュメント未オープン時は Window.Activate まで遅延する。
    /// </summary>
    public sealed class TrialEndedAlertNotifier
    {
        private readonly bool _isDevMode;

        private readonly ILogger? _logger;

        private readonly ISettings _settings;

        /// <summary>
        /// Pending ended-alert IDs; set together with _pendingOrgUrl and cleared together with it.
        /// </summary>
        private List<string>? _pendingAlertIds;

        private string? _pendingOrgUrl;

        private List<string>? _pendingWarningAlertIds;

        private string? _pendingWarningOrgUrl;

        public TrialEndedAlertNotifier(ISettings settings, bool isDevMode, ILogger? logger = null)
        {
            _settings = settings;
            _isDevMode = isDevMode;
            _logger = logger;
        }

        /// <summary>
        /// A null organization does nothing. A new pending value replaces any earlier one of the
        /// same kind.
        /// </summary>
        public void OnOrganizationChanged(MellatiaOrganization? org, Window? activeWindow)
        {
            if (org == null)
            {
                return;
            }

            // One timestamp is used for both evaluations so they agree on what "now" is.
            DateTime utcNow = DateTime.UtcNow;
            string orgUrl = TrialEndedAlertEvaluator.BuildOrganizationUrl(org.Id ?? string.Empty, _isDevMode);

            // 1) 期限切れの契約終了アラートを優先
            List<string> expiredAlertIds = TrialEndedAlertEvaluator.GetUndismissedAlertIds(_settings, org, utcNow);

            if (expiredAlertIds.Count > 0)
            {
                if (activeWindow != null)
                {
                    if (TryShowTrialEndedToast(activeWindow, orgUrl))
                    {
                        TrialEndedAlertEvaluator.MarkAlertsDismissed(_settings, expiredAlertIds);
                    }
                }
                else
                {
                    _logger?.LogInformation(AppLog.TrialEndedAlertPendingDocumentOpen);
                    _pendingOrgUrl = orgUrl;
                    _pendingAlertIds = expiredAlertIds;
                }

                // Returns even when warning IDs also exist; those are evaluated again on a later
                // change once the ended alerts are dismissed.
                return;
            }

            // 2) 残り7日以内の警告アラート
            List<string> warningIds = TrialEndedAlertEvaluator.GetUndismissedWarningAlertIds(_settings, org, utcNow);

            if (warningIds.Count == 0)
            {
                return;
            }

            if (activeWindow != null)
            {
                if (TryShowWarningToast(activeWindow, orgUrl))
                {
                    TrialEndedAlertEvaluator.MarkWarningAlertsDismissed(_settings, warningIds);
                }
            }
            else
            {
                _logger?.LogInformation(AppLog.TrialEndingSoonAlertPendingDocumentOpen);
                _pendingWarningOrgUrl = orgUrl;
                _pendingWarningAlertIds = warningIds;
            }
        }

        /// <summary>
        /// Handles the pending ended alert first and returns, leaving any pending warning for a
        /// later activation. Pending state is cleared before showing, so a failed show is not
        /// retried here; the IDs stay undismissed and come back on the next organization change.
        /// </summary>
        public void OnWindowActivate(Window window)
        {
            if (_pendingOrgUrl is string expiredUrl)
            {
                List<string>? expiredIds = _pendingAlertIds;

                _pendingOrgUrl = null;
                _pendingAlertIds = null;

                if (TryShowTrialEndedToast(window, expiredUrl) && expiredIds != null)
                {
                    TrialEndedAlertEvaluator.MarkAlertsDismissed(_settings, expiredIds);
                }

                return;
            }

            if (_pendingWarningOrgUrl is string warningUrl)
            {
                List<string>? warningIds = _pendingWarningAlertIds;

                _pendingWarningOrgUrl = null;
                _pendingWarningAlertIds = null;

                if (TryShowWarningToast(window, warningUrl) && warningIds != null)
                {
                    TrialEndedAlertEvaluator.MarkWarningAlertsDismissed(_settings, warningIds);
                }
            }
        }

        /// <summary>
        /// The return value decides whether the IDs get dismissed; errors are logged rather than
        /// rethrown.
        /// </summary>
        private bool TryShowTrialEndedToast(Window window, string organizationUrl)
        {
            try
            {
                AlertService.GetInstance().ShowWithLinkButton(window, Message.TRIAL_ENDED, Symbol.TRIAL_ENDED_ERROR_BUTTON_LABEL, organizationUrl, AlertKind.Default);
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, AppLog.TrialEndedAlertToastFailed);
                return false;
            }
        }

        private bool TryShowWarningToast(Window window, string organizationUrl)
        {
            try
            {
                // Uses the Warning kind, unlike the default kind of the ended alert.
                AlertService.GetInstance().ShowWithLinkButton(window, Message.TRIAL_ENDING_SOON, Symbol.TRIAL_ENDING_SOON_WARNING_BUTTON_LABEL, organizationUrl, AlertKind.Warning);
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, AppLog.TrialEndingSoonAlertToastFailed);
                return false;
            }
        }
    }
}

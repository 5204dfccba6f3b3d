/*
 * Works out which trial plugins of an organization have ended or are close to ending, turns each
 * into an alert ID, and filters out IDs the user already dismissed. Ended and warning states use
 * parallel sets of methods: an IsPlugin test, a GetUndismissed query that keeps only IDs missing
 * from a stored set, and a Mark call that merges IDs into that set. The two dismissed sets are
 * stored in settings under separate keys. Because the ID includes the trial end text, a changed
 * end date yields a new ID and the alert is shown again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static System.Math;
using Elsa.Constants;
using Elsa.Models;
using Elsa.Settings.Interfaces;

namespace Elsa.Services.AlertService
{
    /// <summary>
    /// OSS/INPIT の契約期間終了判定と dismissedTrialEndedAlerts による抑止。
    /// </summary>
    public static class TrialEndedAlertEvaluator
    {
        private const string URL_STAGING = "https://staging.portal.example";

        private const string URL = "https://portal.example";

        private const string STORAGE_KEY = "dismissedTrialEndedAlerts";
        private const string WARNING_STORAGE_KEY = "dismissedTrialWarningAlerts";

        public const int WarningDays = 7;

        public static string BuildOrganizationUrl(string organizationId, bool isDevMode)
        {
            // Base address picked by dev mode, then the organization page path, then the ID.
            return (isDevMode ? URL_STAGING : URL) + Page.ORGANIZATION + organizationId;
        }

        /// <summary>「1 プラグイン種別・≒1 契約」相当の識別子（OSS / INPIT が別レコードならそれぞれにID分割）</summary>
        public static string BuildAlertId(string organizationId, string pluginType, string? trialEnd)
        {
            // Prefix, organization ID, plugin type and trial end joined with Symbol.UNDERSCORE; a
            // null trialEnd leaves the last segment empty.
            return Form.ORGANIZATION_TRIAL_ENDED_ALERT_ID_PREFIX + organizationId + Symbol.UNDERSCORE + pluginType + Symbol.UNDERSCORE + (trialEnd ?? string.Empty);
        }

        public static bool IsPluginTrialEnded(MellatiaPlugin plugin, DateTime utcNow)
        {
            // Requires a trial, active plugin whose TrialEnd parses; blank or unparseable text
            // means not ended, and an end exactly equal to utcNow counts as ended.
            return plugin.BillingType == Organization.BillingType.TRIAL && plugin.Status == Organization.Status.ACTIVE
            && !string.IsNullOrWhiteSpace(plugin.TrialEnd) && DateTime.TryParse(plugin.TrialEnd, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime trialEndUtcOrOffset)
            && trialEndUtcOrOffset <= utcNow;
        }

        /// <summary>
        /// Returns an empty list before touching settings when nothing has ended; a missing stored
        /// set is treated as empty.
        /// </summary>
        public static List<string> GetUndismissedAlertIds(ISettings settings, MellatiaOrganization organization, DateTime utcNow)
        {
            string organizationId = organization.Id ?? string.Empty;

            List<MellatiaPlugin> endedPlugins = organization.Plugins.Where(p => IsPluginTrialEnded(p, utcNow)).ToList();

            if (endedPlugins.Count == 0)
            {
                return new List<string>();
            }

            HashSet<string> dismissed = settings.GetObject<HashSet<string>>(STORAGE_KEY) ?? new HashSet<string>();

            return endedPlugins.Select(p => BuildAlertId(organizationId, p.Type, p.TrialEnd)).Where(id => !dismissed.Contains(id)).ToList();
        }

        public static bool IsPluginTrialEndingSoon(MellatiaPlugin plugin, DateTime utcNow)
        {
            // Rejects everything IsPluginTrialEnded accepts, so a plugin is never both ended and
            // ending soon.
            if (plugin.BillingType != Organization.BillingType.TRIAL || plugin.Status != Organization.Status.ACTIVE
            || string.IsNullOrWhiteSpace(plugin.TrialEnd) || !DateTime.TryParse(plugin.TrialEnd, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime trialEndUtcOrOffset)
            || trialEndUtcOrOffset <= utcNow)
            {
                return false;
            }

            // Example: 6.5 days left gives true, 7.2 days left gives false.
            return (trialEndUtcOrOffset - utcNow).TotalDays <= WarningDays;
        }

        public static string BuildWarningAlertId(string organizationId, string pluginType, string? trialEnd)
        {
            return Form.ORGANIZATION_TRIAL_WARNING_ALERT_ID_PREFIX + organizationId + Symbol.UNDERSCORE + pluginType + Symbol.UNDERSCORE + (trialEnd ?? string.Empty);
        }

        public static List<string> GetUndismissedWarningAlertIds(ISettings settings, MellatiaOrganization organization, DateTime utcNow)
        {
            string organizationId = organization.Id ?? string.Empty;

            List<MellatiaPlugin> soonPlugins = organization.Plugins.Where(p => IsPluginTrialEndingSoon(p, utcNow)).ToList();

            if (soonPlugins.Count == 0)
            {
                return new List<string>();
            }

            HashSet<string> dismissed = settings.GetObject<HashSet<string>>(WARNING_STORAGE_KEY) ?? new HashSet<string>();

            return soonPlugins.Select(p => BuildWarningAlertId(organizationId, p.Type, p.TrialEnd)).Where(id => !dismissed.Contains(id)).ToList();
        }

        /// <summary>
        /// Read, merge, write back; an empty list skips the write, and duplicates are absorbed by
        /// the set. Nothing here ever removes IDs.
        /// </summary>
        public static void MarkWarningAlertsDismissed(ISettings settings, List<string> alertIds)
        {
            if (alertIds.Count == 0)
            {
                return;
            }

            HashSet<string> set = settings.GetObject<HashSet<string>>(WARNING_STORAGE_KEY) ?? new HashSet<string>();

            foreach (string id in alertIds)
            {
                set.Add(id);
            }

            settings.SetObject(WARNING_STORAGE_KEY, set);
        }

        /// <summary>
        /// Same read-merge-write as MarkWarningAlertsDismissed, but against the ended-alert key.
        /// </summary>
        public static void MarkAlertsDismissed(ISettings settings, List<string> alertIds)
        {
            if (alertIds.Count == 0)
            {
                return;
            }

            HashSet<string> set = settings.GetObject<HashSet<string>>(STORAGE_KEY) ?? new HashSet<string>();

            foreach (string id in alertIds)
            {
                set.Add(id);
            }

            settings.SetObject(STORAGE_KEY, set);
        }
    }
}

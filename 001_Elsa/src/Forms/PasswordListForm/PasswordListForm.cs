using System;
using System.Globalization;
using System.Linq;
using Elsa.Authentication.Storage;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Settings.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Elsa.Forms.PasswordListForm
{
    /// <summary>
    /// The saved password list: sends the page the records of the password store (never the
    /// passwords) when it asks, and deletes the one it names.
    /// </summary>
    public sealed class PasswordListForm : PageTaskPaneForm
    {
        /// <summary>
        /// The page, relative to the add-in's folder.
        /// </summary>
        private const string PageEntry = "password-list/index.html";

        // Message types: from the page, then to the page.
        private const string RequestPasswordListMessageType = "requestPasswordList";
        private const string DeletePasswordMessageType = "deletePassword";
        private const string PasswordListStateMessageType = "passwordListState";

        private readonly DpapiPasswordStore _passwordStore;

        public PasswordListForm(DpapiPasswordStore passwordStore, ExceptionCatcher exceptionCatcher)
            : base(exceptionCatcher, PageEntry)
        {
            _passwordStore = passwordStore;
            Text = "Saved Passwords";
        }

        /// <summary>
        /// The page asks for the list once it is ready.
        /// </summary>
        protected override void HandleMessage(string type, string jsonString)
        {
            if (type == RequestPasswordListMessageType)
            {
                SendState();
                return;
            }

            if (type == DeletePasswordMessageType)
            {
                var payload = JObject.Parse(jsonString).GetValue("payload", StringComparison.OrdinalIgnoreCase) as JObject;
                var id = (string?)payload?.GetValue("id", StringComparison.OrdinalIgnoreCase);
                DeleteRecord(id);
                SendState();
            }
        }

        /// <summary>
        /// Removes the record the list named; an id no record has (already deleted) changes nothing.
        /// </summary>
        private void DeleteRecord(string? id)
        {
            var record = _passwordStore.ListRecords().FirstOrDefault(r => IdOf(r) == id);
            if (record is null)
            {
                _logger?.LogInformation("Password list: no saved record to delete");
                return;
            }

            _passwordStore.Remove(record);
            _logger?.LogInformation("Password list: deleted a saved {Kind} password", record.Kind);
        }

        private void SendState()
        {
            var items = _passwordStore.ListRecords()
                .OrderByDescending(r => r.UpdatedAtTicks)
                .Select(ToItem)
                .ToList();
            var state = new PasswordListStatePayload
            {
                Enabled = SettingsService.Instance.PasswordAgentEnabled,
                Count = items.Count,
                Items = items
            };
            Send(PasswordListStateMessageType, state);
        }

        private static PasswordListItem ToItem(DocumentPasswordRecord record)
        {
            var separator = record.FilePath.LastIndexOfAny(new[] { '/', '\\' });
            return new PasswordListItem
            {
                Id = IdOf(record),
                FilePath = record.FilePath,
                FileName = separator < 0 ? record.FilePath : record.FilePath.Substring(separator + 1),
                Kind = record.Kind.ToString(),
                UpdatedAt = new DateTime(record.UpdatedAtTicks, DateTimeKind.Utc).ToString("o", CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// A record has no id of its own; its kind, save time and path tell it from every other.
        /// </summary>
        private static string IdOf(DocumentPasswordRecord record) =>
            record.Kind + "|" + record.UpdatedAtTicks.ToString(CultureInfo.InvariantCulture) + "|" + record.FilePath;
    }
}

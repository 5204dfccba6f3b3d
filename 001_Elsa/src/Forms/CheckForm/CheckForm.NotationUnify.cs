using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.NotationUnifyService;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Elsa.Forms.CheckForm
{
    /// <summary>
    /// The notation unify route's rule files (FormatScannerMessages): the page uploads a CSV,
    /// activates, renames, deletes and downloads files, all through the add-in's rule file store.
    /// The upload and the CSV request are answered under their own type with their messageId.
    /// </summary>
    public sealed partial class CheckForm
    {
        public const string UploadNotationUnifyRuleFileMessageType = "upload_notation_unify_rule_file";
        public const string ToggleNotationUnifyRuleFileMessageType = "toggle_notation_unify_rule_file";
        public const string DeleteNotationUnifyRuleFileMessageType = "delete_notation_unify_rule_file";
        public const string RenameNotationUnifyRuleFileMessageType = "rename_notation_unify_rule_file";
        public const string RequestNotationUnifyRuleFileCsvMessageType = "request_notation_unify_rule_file_csv";

        /// <summary>
        /// Sent as the upload's error when the CSV yields no rule: an empty file, a header with
        /// nothing after it, or a file that cannot be parsed.
        /// </summary>
        private const string NoUsableRule = "CSV に使えるルールがありません";

        /// <summary>
        /// When this is null, every rule-file message is ignored, and neither an upload nor a CSV
        /// request gets an answer.
        /// </summary>
        private readonly INotationUnifyRuleFileStore? _ruleFileStore;

        private void HandleRuleFileMessage(string messageType, string jsonString)
        {
            if (_ruleFileStore is not { } store)
            {
                return;
            }

            switch (messageType)
            {
                case UploadNotationUnifyRuleFileMessageType:
                    var upload = Read<UploadNotationUnifyRuleFileMessage>(jsonString).Payload;
                    // FromBase64String throws FormatException on content that is not valid base64,
                    // and it is not caught here.
                    var csv = Convert.FromBase64String(upload.ContentBase64);
                    var entries = ReadRules(csv);
                    // A CSV without a usable rule is not saved; the page receives only the error.
                    if (entries.Count == 0)
                    {
                        Send(messageType, new { messageId = upload.MessageId, error = NoUsableRule });
                    }
                    else
                    {
                        // The original bytes are stored along with the parsed rules, so the CSV
                        // request can return the file exactly as uploaded.
                        Send(messageType, new { messageId = upload.MessageId, file = store.Save(upload.FileName, entries, csv) });
                    }

                    break;
                case ToggleNotationUnifyRuleFileMessageType:
                    var toggle = Read<ToggleNotationUnifyRuleFileMessage>(jsonString).Payload;
                    store.SetActive(toggle.Id, toggle.Active);
                    break;
                case DeleteNotationUnifyRuleFileMessageType:
                    store.Delete(Read<DeleteNotationUnifyRuleFileMessage>(jsonString).Payload.Id);
                    break;
                case RenameNotationUnifyRuleFileMessageType:
                    var rename = Read<RenameNotationUnifyRuleFileMessage>(jsonString).Payload;
                    store.Rename(rename.Id, rename.Name);
                    break;
                case RequestNotationUnifyRuleFileCsvMessageType:
                    var request = Read<RequestNotationUnifyRuleFileCsvMessage>(jsonString).Payload;
                    // An unknown id still gets an answer carrying its messageId, with a null name
                    // and null content.
                    var file = store.Get(request.Id);
                    Send(messageType, new
                    {
                        messageId = request.MessageId,
                        id = request.Id,
                        fileName = file?.Name,
                        contentBase64 = file?.OriginalCsv is { } content ? Convert.ToBase64String(content) : null
                    });
                    break;
            }
        }

        private static T Read<T>(string jsonString) => JsonConvert.DeserializeObject<T>(jsonString, SharedJsonSerializerSettings.UpperCase)!;

        /// <summary>
        /// The rules of a CSV (UTF-8): a row of column names (誤表記, 正表記, メッセージ), then one rule
        /// a row; a row without its from or to is no rule, and a CSV that cannot be read has none.
        /// </summary>
        private static List<NotationUnifyRuleEntry> ReadRules(byte[] csv)
        {
            var entries = new List<NotationUnifyRuleEntry>();
            using var parser = new TextFieldParser(new MemoryStream(csv), Encoding.UTF8) { TextFieldType = FieldType.Delimited };
            parser.SetDelimiters(",");
            try
            {
                // The first row is the header and is skipped. On an empty CSV this returns null,
                // and the loop never runs.
                parser.ReadFields();
                while (!parser.EndOfData)
                {
                    var fields = parser.ReadFields();
                    // Columns after the third are ignored. For example, "a,b" becomes a rule from
                    // a to b with an empty message, while "a,,m" is skipped.
                    if (fields.Length >= 2 && fields[0].Length > 0 && fields[1].Length > 0)
                    {
                        entries.Add(new NotationUnifyRuleEntry(fields[0], fields[1], fields.Length > 2 ? fields[2] : string.Empty));
                    }
                }
            }
            catch (MalformedLineException)
            {
                // A single malformed row discards the whole file, so a partly broken CSV saves
                // nothing.
                return [];
            }

            return entries;
        }
    }
}

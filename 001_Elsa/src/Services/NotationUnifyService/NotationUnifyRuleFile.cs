using System.Collections.Generic;

namespace Elsa.Services.NotationUnifyService;

/// <summary>
/// One rule file the user uploaded: its rules, whether they are checked (Active), and the CSV
/// they were read from.
/// </summary>
public class NotationUnifyRuleFile
{
    public NotationUnifyRuleFile(string id, string name, bool active, IReadOnlyList<NotationUnifyRuleEntry> entries, byte[]? originalCsv)
    {
        Id = id;
        Name = name;
        Active = active;
        Entries = entries;
        OriginalCsv = originalCsv;
    }

    public string Id { get; set; }

    public string Name { get; set; }

    public bool Active { get; set; }

    public IReadOnlyList<NotationUnifyRuleEntry> Entries { get; set; }

    public byte[]? OriginalCsv { get; set; }
}

/// <summary>
/// One rule of a file: write To instead of From (誤表記 → 正表記), with the message shown.
/// </summary>
public class NotationUnifyRuleEntry
{
    public NotationUnifyRuleEntry(string from, string to, string message)
    {
        From = from;
        To = to;
        Message = message;
    }

    public string From { get; set; }

    public string To { get; set; }

    public string Message { get; set; }
}

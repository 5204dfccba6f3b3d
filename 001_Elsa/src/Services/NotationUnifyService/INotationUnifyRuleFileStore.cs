/*
 * Stores notation-unify rule files by id: list, get, save from entries with optional original CSV
 * bytes, set active, rename and delete.
 */
using System;
using R3;
using System.Collections.Generic;

namespace Elsa.Services.NotationUnifyService;

public interface INotationUnifyRuleFileStore : IDisposable
{
    /// <summary>
    /// Emits Unit, so subscribers learn only that a new value was emitted.
    /// </summary>
    Observable<Unit> RulesRevision { get; }

    IReadOnlyList<NotationUnifyRuleFile> List();
    NotationUnifyRuleFile? Get(string id);

    NotationUnifyRuleFile Save(
        string name,
        IReadOnlyList<NotationUnifyRuleEntry> entries,
        byte[]? originalCsv);

    bool SetActive(string id, bool active);
    bool Rename(string id, string newName);
    bool Delete(string id);
}

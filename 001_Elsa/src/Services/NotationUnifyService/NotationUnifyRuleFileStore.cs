using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using R3;

namespace Elsa.Services.NotationUnifyService;

/// <summary>
/// The rule files in one JSON file (NotationUnifyRuleFiles.json) in the add-in's local data
/// folder, beside its settings. A file saved is active; every change is written at once and then
/// announced on RulesRevision.
/// </summary>
public sealed class NotationUnifyRuleFileStore : INotationUnifyRuleFileStore
{
    private const string FileName = "NotationUnifyRuleFiles.json";

    private readonly object _lock = new();
    private readonly Subject<Unit> _rulesRevision = new();
    private readonly string _path;
    private readonly List<NotationUnifyRuleFile> _files;

    /// <param name="folder">The add-in's local data folder (where SettingsService keeps the settings).</param>
    public NotationUnifyRuleFileStore(string folder)
    {
        _path = Path.Combine(folder, FileName);
        _files = File.Exists(_path) ? JsonConvert.DeserializeObject<List<NotationUnifyRuleFile>>(File.ReadAllText(_path)) ?? [] : [];
    }

    public Observable<Unit> RulesRevision => _rulesRevision;

    public IReadOnlyList<NotationUnifyRuleFile> List()
    {
        lock (_lock)
            return _files.ToList();
    }

    public NotationUnifyRuleFile? Get(string id)
    {
        lock (_lock)
            return _files.FirstOrDefault(f => f.Id == id);
    }

    public NotationUnifyRuleFile Save(string name, IReadOnlyList<NotationUnifyRuleEntry> entries, byte[]? originalCsv)
    {
        var file = new NotationUnifyRuleFile(Guid.NewGuid().ToString("N"), name, true, entries, originalCsv);
        lock (_lock)
        {
            _files.Add(file);
            Write();
        }

        _rulesRevision.OnNext(Unit.Default);
        return file;
    }

    public bool SetActive(string id, bool active) => Change(id, file => file.Active = active);

    public bool Rename(string id, string newName) => Change(id, file => file.Name = newName);

    public bool Delete(string id) => Change(id, file => _files.Remove(file));

    public void Dispose() => _rulesRevision.Dispose();

    /// <summary>
    /// False when no file has the id.
    /// </summary>
    private bool Change(string id, Action<NotationUnifyRuleFile> change)
    {
        lock (_lock)
        {
            var file = _files.FirstOrDefault(f => f.Id == id);
            if (file == null)
                return false;
            change(file);
            Write();
        }

        _rulesRevision.OnNext(Unit.Default);
        return true;
    }

    private void Write()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonConvert.SerializeObject(_files));
    }
}

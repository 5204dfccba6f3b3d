/*
 * Keeps the add-in's settings in one cached SettingsStorage model backed by a JSON file under the
 * local application data folder. Construction creates the folder, migrates legacy
 * Properties.Settings values into a new file when none exists, then loads the file into the cache,
 * falling back to defaults on any failure. Property getters read the cache. Setters and SetObject
 * change it under _lock, stamp LastModified and pass a Clone of the model to SettingsFileWriter,
 * which writes it in the background. Arbitrary objects are kept as JSON strings in the model's
 * Objects dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Elsa.Settings.Storage;
using Microsoft.Extensions.Logging;
using R3;

namespace Elsa.Settings.Services;

/// <summary>
/// 設定ファイルの読み書きサービス
/// </summary>
public sealed class SettingsService : Interfaces.ISettings
{
    /// <summary>
    /// Lazy&lt;T&gt; in its default thread-safe mode builds the service on first access to
    /// Instance, so the file is created and read then rather than at type load.
    /// </summary>
    private static readonly Lazy<Interfaces.ISettings> _instance = new(() => new SettingsService());

    private readonly string _settingsFilePath;
    /// <summary>
    /// The file name prefix depends on FeatureConfiguration.MellatiaAuthentication, so the two
    /// configurations keep separate settings files in the same folder.
    /// </summary>
    private SettingsService() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Elsa.Strings.AppDataFolderName), Elsa.Configuration.FeatureConfiguration.MellatiaAuthentication ? Elsa.Strings.Mellatia : Elsa.Strings.Gemini) { }
    private ILogger? _logger;
    private readonly object _lock = new();
    private readonly SettingsFileWriter _fileWriter;
    private readonly string _prefix;
    private readonly string _settingsDirectory;
    /// <summary>
    /// Starts as a bare model; the constructor replaces it with the loaded or default settings
    /// before any member can read it.
    /// </summary>
    private SettingsStorage _cachedModel = new();

    /// <summary>
    /// SettingsServiceのコンストラクタ（テスト用途向けに公開）
    /// </summary>
    /// <param name="settingsDirectory">設定ファイルを保存するディレクトリパス</param>
    /// <param name="prefix">設定ファイル名の接頭辞</param>
    public SettingsService(string settingsDirectory, string prefix)
    {
        _prefix = prefix;
        _settingsDirectory = settingsDirectory;
        // Appends Strings.Dash only when the prefix does not already end with it, so prefix P and
        // P followed by Dash both map to the same file, P + Dash + SettingsJsonExtension.
        var fileNamePrefix = _prefix.EndsWith(Elsa.Strings.Dash) ? _prefix : _prefix + Elsa.Strings.Dash;
        _settingsFilePath = Path.Combine(settingsDirectory, fileNamePrefix + Elsa.Strings.SettingsJsonExtension);
        // Passes method groups so the writer builds fresh serializer options and resolves the
        // logger at the moment it writes.
        _fileWriter = new SettingsFileWriter(_settingsFilePath, GetSerializerOptions, GetLogger);

        // 設定ディレクトリが存在しない場合は作成（UIスレッドをブロックしないよう先に作成）
        if (!Directory.Exists(settingsDirectory))
        {
            // This must come before EnsureSettingsFileExists, because its StreamWriter cannot
            // create missing folders; a failure here is swallowed, and the later write then fails
            // and is logged there.
            try { Directory.CreateDirectory(settingsDirectory); } catch { }
        }

        // Runs before the load, so a first start reads the migrated legacy values instead of plain
        // defaults.
        EnsureSettingsFileExists();

        // 初期ロード（読み込みでディレクトリ作成はしない）
        try { _cachedModel = LoadSettings(); } catch { _cachedModel = CreateDefaultSettings(); }
    }

    /// <summary>
    /// Each read asks ElsaLogger for a new logger and stores it in _logger; the null-conditional
    /// calls elsewhere cover a null result.
    /// </summary>
    private ILogger? Logger => _logger = Logging.ElsaLogger.Instance.CreateLogger(Elsa.Strings.SettingsString);

    public static Interfaces.ISettings Instance => _instance.Value;

    /// <summary>
    /// Every property below follows this pattern: the getter reads the cached model via Snapshot,
    /// and the setter hands a lambda assigning that one field to SaveModifiedProperty, or to
    /// SaveModifiedPropertyForRef for reference types.
    /// </summary>
    public bool EnableAddin
    {
        get
        {
            var model = Snapshot();
            return model.EnableAddin;
        }
        set
        {
            SaveModifiedProperty(model => model.EnableAddin = value, nameof(EnableAddin), value);
        }
    }

    public bool AutoUpdateEnabled
    {
        get
        {
            var model = Snapshot();
            return model.AutoUpdateEnabled;
        }
        set
        {
            SaveModifiedProperty(model => model.AutoUpdateEnabled = value, nameof(AutoUpdateEnabled), value);
        }
    }

    public bool ZenlalioMacroEnabled
    {
        get
        {
            var model = Snapshot();
            return model.ZenlalioMacroEnabled;
        }
        set
        {
            SaveModifiedProperty(model => model.ZenlalioMacroEnabled = value, nameof(ZenlalioMacroEnabled), value);
        }
    }

    public bool ZenlalioMacroUseThreeCharRank
    {
        get
        {
            var model = Snapshot();
            return model.ZenlalioMacroUseThreeCharRank;
        }
        set
        {
            SaveModifiedProperty(model => model.ZenlalioMacroUseThreeCharRank = value, nameof(ZenlalioMacroUseThreeCharRank), value);
        }
    }

    public bool PasswordAgentEnabled
    {
        get
        {
            var model = Snapshot();
            return model.PasswordAgentEnabled;
        }
        set
        {
            SaveModifiedProperty(model => model.PasswordAgentEnabled = value, nameof(PasswordAgentEnabled), value);
        }
    }

    public Elsa.Models.DurationWithUnit UpdateCheckInterval
    {
        get
        {
            var model = Snapshot();
            return model.UpdateCheckInterval;
        }
        set
        {
            SaveModifiedProperty(model => model.UpdateCheckInterval = value, nameof(UpdateCheckInterval), value);
        }
    }

    public Elsa.Models.DurationWithUnit TokenRefreshInterval
    {
        get
        {
            var model = Snapshot();
            return model.TokenRefreshInterval;
        }
        set
        {
            SaveModifiedProperty(model => model.TokenRefreshInterval = value, nameof(TokenRefreshInterval), value);
        }
    }

    public Elsa.Models.DurationWithUnit AuthenticationExpirationPeriod
    {
        get
        {
            var model = Snapshot();
            return model.AuthenticationExpirationPeriod;
        }
        set
        {
            SaveModifiedProperty(model => model.AuthenticationExpirationPeriod = value, nameof(AuthenticationExpirationPeriod), value);
        }
    }

    /// <summary>
    /// Assigning null stores null in the model, and it is written as an explicit JSON null because
    /// DefaultIgnoreCondition is Never.
    /// </summary>
    public string? SelectedOrganization
    {
        get
        {
            var model = Snapshot();
            return model.SelectedOrganization;
        }
        set
        {
            SaveModifiedPropertyForRef(model => model.SelectedOrganization = value, nameof(SelectedOrganization), value);
        }
    }

    public bool WelcomeShown
    {
        get
        {
            var model = Snapshot();
            return model.WelcomeShown;
        }
        set
        {
            SaveModifiedProperty(model => model.WelcomeShown = value, nameof(WelcomeShown), value);
        }
    }

    public bool StartupGuideDismissed
    {
        get
        {
            var model = Snapshot();
            return model.StartupGuideDismissed;
        }
        set
        {
            SaveModifiedProperty(model => model.StartupGuideDismissed = value, nameof(StartupGuideDismissed), value);
        }
    }

    public bool TeamAssistantGuideDismissed
    {
        get
        {
            var model = Snapshot();
            return model.TeamAssistantGuideDismissed;
        }
        set
        {
            SaveModifiedProperty(model => model.TeamAssistantGuideDismissed = value, nameof(TeamAssistantGuideDismissed), value);
        }
    }

    public bool DiffViewerSwapLeftRight
    {
        get
        {
            var model = Snapshot();
            return model.DiffViewerSwapLeftRight;
        }
        set
        {
            SaveModifiedProperty(model => model.DiffViewerSwapLeftRight = value, nameof(DiffViewerSwapLeftRight), value);
        }
    }

    public Elsa.Services.StyleProofreading.StyleProofreadingSettings? StyleProofreadingSettings
    {
        get
        {
            var model = Snapshot();
            return model.StyleProofreadingSettings;
        }
        set
        {
            SaveModifiedPropertyForRef(model => model.StyleProofreadingSettings = value, nameof(StyleProofreadingSettings), value);
        }
    }

    /// <summary>
    /// Missing Objects, a missing key, an empty string or a failed deserialization (logged with the
    /// key) all return null. Deserialization runs inside the lock, so SetObject cannot replace the
    /// entry meanwhile.
    /// </summary>
    public T? GetObject<T>(string key) where T : class
    {
        string? jsonString;
        lock (_lock)
        {
            if (_cachedModel.Objects?.TryGetValue(key, out jsonString) == true && !string.IsNullOrEmpty(jsonString))
            {
                try
                {
                    return JsonSerializer.Deserialize<T>(jsonString, GetSerializerOptions());
                }
                catch (Exception ex)
                {
                    Logger?.LogError(Elsa.Strings.DeserializeObjectFailedLogPrefix, key, ex.Message);
                    return null;
                }
            }
            return null;
        }
    }

    public void SetObject<T>(string key, T? value) where T : class
    {
        lock (_lock)
        {
            try
            {
                _cachedModel.Objects ??= new Dictionary<string, string>();

                // A null value deletes the entry rather than storing JSON null; GetObject then
                // returns null for that key, just as for a key that was never set.
                if (value == null)
                {
                    _cachedModel.Objects.Remove(key);
                }
                else
                {
                    // Serialization comes before the LastModified stamp and the save, so if it
                    // throws, the old entry stays, no write is queued, and the failure is logged
                    // with the key.
                    _cachedModel.Objects[key] = JsonSerializer.Serialize(value, GetSerializerOptions());
                }

                _cachedModel.LastModified = DateTimeOffset.UtcNow;
                SaveSettings(_cachedModel.Clone());
            }
            catch (Exception ex)
            {
                Logger?.LogError(Elsa.Strings.SerializeObjectFailedLogPrefix, key, ex.Message);
            }
        }
    }

    /// <summary>
    /// Returns the shared cached instance, not a copy; the lock covers only reading the field, so
    /// getters read values off the live model.
    /// </summary>
    private SettingsStorage Snapshot()
    {
        lock (_lock)
        {
            return _cachedModel;
        }
    }

    /// <summary>
    /// Any problem yields defaults instead of an exception. That covers a missing file, blank or
    /// whitespace-only text, JSON that deserializes to null (the literal null), and any read or
    /// parse error. With RespectNullableAnnotations on, a JSON null in a non-nullable property also
    /// throws and so ends in defaults.
    /// </summary>
    private SettingsStorage LoadSettings()
    {
        try
        {
            if (!File.Exists(_settingsFilePath))
            {
                return CreateDefaultSettings();
            }

            string json;
            using (var reader = new StreamReader(_settingsFilePath))
            {
                json = reader.ReadToEnd();
            }
            if (string.IsNullOrWhiteSpace(json))
            {
                return CreateDefaultSettings();
            }

            var options = GetSerializerOptions();
            return JsonSerializer.Deserialize<SettingsStorage>(json, options) ?? CreateDefaultSettings();
        }
        catch
        {
            return CreateDefaultSettings();
        }
    }

    // Convenience wrapper for primitive (value) properties
    private void SaveModifiedProperty<T>(Action<SettingsStorage> updateAction, string name, T newValue)
    {
        lock (_lock)
        {
            try
            {
                // The lambda mutates the live cached model, so getters see the new value even if
                // the save below fails.
                updateAction(_cachedModel);
                _cachedModel.LastModified = DateTimeOffset.UtcNow;

                // Hands the writer the result of Clone() rather than the live model, which later
                // setters keep changing while the writer serializes later.
                SaveSettings(_cachedModel.Clone());
            }
            catch (Exception ex)
            {
                Logger?.LogError(Elsa.Strings.SavePropertyFailedLogPrefix, name, ex.Message);
            }
        }
    }

    // Convenience wrapper for reference (class) properties
    private void SaveModifiedPropertyForRef<T>(Action<SettingsStorage> updateAction, string name, T? newValue) where T : class
    {
        // Same steps as SaveModifiedProperty; only the class constraint on T differs, and null
        // values are stored as given.
        lock (_lock)
        {
            try
            {
                updateAction(_cachedModel);
                _cachedModel.LastModified = DateTimeOffset.UtcNow;
                SaveSettings(_cachedModel.Clone());
            }
            catch (Exception ex)
            {
                Logger?.LogError(Elsa.Strings.SavePropertyFailedLogPrefix, name, ex.Message);
            }
        }
    }

    private void SaveSettings(SettingsStorage settings)
    {
        // Only queues the snapshot; the file write happens later in SettingsFileWriter, and its
        // errors are logged there, not thrown here.
        _fileWriter.Save(settings);
    }

    private SettingsStorage CreateDefaultSettings()
    {
        var defaultSettings = new SettingsStorage();
        defaultSettings.Version = Strings.CurrentVersion;
        // TrimEnd removes every trailing '-', so a prefix of "abc--" is stored as "abc".
        defaultSettings.Prefix = _prefix.TrimEnd('-');
        defaultSettings.LastModified = DateTimeOffset.UtcNow;
        // 機能はデフォルトで無効に変更
        defaultSettings.EnableAddin = false;
        defaultSettings.AutoUpdateEnabled = false;
        defaultSettings.ZenlalioMacroEnabled = false;
        defaultSettings.ZenlalioMacroUseThreeCharRank = false;
        defaultSettings.PasswordAgentEnabled = false;
        // Default periods are an update check and a token refresh every 1 hour, and authentication
        // that expires after 30 days. Members not set here, such as WelcomeShown, keep whatever
        // SettingsStorage initializes them to.
        defaultSettings.UpdateCheckInterval = new Elsa.Models.DurationWithUnit(1, Elsa.Models.DurationUnit.Hours);
        defaultSettings.TokenRefreshInterval = new Elsa.Models.DurationWithUnit(1, Elsa.Models.DurationUnit.Hours);
        defaultSettings.AuthenticationExpirationPeriod = new Elsa.Models.DurationWithUnit(30, Elsa.Models.DurationUnit.Days);
        defaultSettings.SelectedOrganization = null;
        return defaultSettings;
    }

    /// <summary>
    /// Builds a new options object on every call. It is used both for the settings file and for
    /// SetObject values, so both get camelCase names and indented output, and null properties are
    /// always written.
    /// </summary>
    private JsonSerializerOptions GetSerializerOptions() => new JsonSerializerOptions
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        RespectNullableAnnotations = true
    };

    /// <summary>
    /// Acts only when the JSON file is absent. It starts from defaults, copies three values from
    /// the legacy Properties.Settings store, and writes the file synchronously, bypassing
    /// SettingsFileWriter, so the LoadSettings call right after can read it. Errors, including a
    /// missing folder, are logged and construction continues.
    /// </summary>
    private void EnsureSettingsFileExists()
    {
        try
        {
            if (File.Exists(_settingsFilePath))
                return;

            // 既存の .settings から移行
            var defaultSettings = CreateDefaultSettings();
            defaultSettings.EnableAddin = Elsa.Properties.Settings.Default.EnableAddin;
            // The legacy AutoUpdateEnabled is a string, hence ParseBool; an empty legacy
            // SelectedOrganization becomes null.
            defaultSettings.AutoUpdateEnabled = ParseBool(Elsa.Properties.Settings.Default.AutoUpdateEnabled);
            defaultSettings.SelectedOrganization = string.IsNullOrEmpty(Elsa.Properties.Settings.Default.SelectedOrganization) ? null : Elsa.Properties.Settings.Default.SelectedOrganization;
            // These repeat the defaults from CreateDefaultSettings; no legacy interval values are
            // carried over.
            defaultSettings.UpdateCheckInterval = new Elsa.Models.DurationWithUnit(1, Elsa.Models.DurationUnit.Hours);
            defaultSettings.TokenRefreshInterval = new Elsa.Models.DurationWithUnit(1, Elsa.Models.DurationUnit.Hours);
            defaultSettings.AuthenticationExpirationPeriod = new Elsa.Models.DurationWithUnit(30, Elsa.Models.DurationUnit.Days);

            var json = JsonSerializer.Serialize(defaultSettings, GetSerializerOptions());
            using (var writer = new StreamWriter(_settingsFilePath))
            {
                writer.Write(json);
            }

            Logger?.LogInformation(Elsa.Strings.MigrationCompleted);
        }
        catch (Exception ex)
        {
            Logger?.LogError(Elsa.Strings.DefaultSettingsCreateFailedLogPrefix, ex.Message);
        }
    }

    /// <summary>
    /// Null or empty gives false. Otherwise the text is lowercased with the current culture and
    /// compared exactly with Strings.True, so any input whose lowercase form equals that string
    /// yields true.
    /// </summary>
    private static bool ParseBool(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return false;

        return value.ToLower() == Elsa.Strings.True;
    }

    /// <summary>
    /// Method form of Logger, handed to SettingsFileWriter, which calls it only when a write fails.
    /// </summary>
    private ILogger? GetLogger() => Logger;
}

/*
 * Data shapes for the JSON messages passed between the style proofreading web page and the host.
 * Each message class pairs a Type string with a typed Payload. Every property is backed by a field
 * that starts out non-null: an empty string, a new payload, an empty list or
 * StyleProofreadingSettings.CreateDefault(). So a message that arrives without a payload still
 * yields usable objects. The setters store whatever they are given, null included. The fix and
 * select messages share the single-issue payload, the fix-many message carries a list of issues,
 * and the options shape pairs font names with settings.
 */
using Elsa.Lib;
using Elsa.Services.StyleProofreading;


namespace Elsa.Forms.StyleProofreadingForm;

/// <summary>
/// A check request: settings to check against, plus a flag about saving them.
/// </summary>
public sealed class StyleProofreadingCheckMessage
{
  public string Type
  {
    get => type;
    set => type = value;
  }

  public StyleProofreadingCheckPayload Payload
  {
    get => payload;
    set => payload = value;
  }

  private string type = string.Empty;
  private StyleProofreadingCheckPayload payload = new StyleProofreadingCheckPayload();
}


/// <summary>
/// A request to fix a single issue.
/// </summary>
public sealed class StyleProofreadingFixMessage
{
  public string Type
  {
    get => type;
    set => type = value;
  }

  public StyleProofreadingIssuePayload Payload
  {
    get => payload;
    set => payload = value;
  }

  private string type = string.Empty;
  private StyleProofreadingIssuePayload payload = new StyleProofreadingIssuePayload();
}


/// <summary>
/// A request to fix several issues at once; an absent list deserializes as an empty one.
/// </summary>
public sealed class StyleProofreadingFixManyMessage
{
  public string Type
  {
    get => type;
    set => type = value;
  }

  public StyleProofreadingIssuesPayload Payload
  {
    get => payload;
    set => payload = value;
  }

  private string type = string.Empty;
  private StyleProofreadingIssuesPayload payload = new StyleProofreadingIssuesPayload();
}


/// <summary>
/// A request to select the place a single issue refers to.
/// </summary>
public sealed class StyleProofreadingSelectMessage
{
  public string Type
  {
    get => type;
    set => type = value;
  }

  public StyleProofreadingIssuePayload Payload
  {
    get => payload;
    set => payload = value;
  }

  private string type = string.Empty;
  private StyleProofreadingIssuePayload payload = new StyleProofreadingIssuePayload();
}


/// <summary>
/// The result of a settings import: default settings unless replaced, plus an optional error text.
/// </summary>
public sealed class StyleProofreadingImportSettingsResult
{
  public StyleProofreadingSettings Settings
  {
    get => settings;
    set => settings = value;
  }

  public string? Error { get; set; }

  private StyleProofreadingSettings settings = StyleProofreadingSettings.CreateDefault();
}

public sealed class StyleProofreadingCheckPayload
{
  public StyleProofreadingSettings Settings
  {
    get => settings;
    set => settings = value;
  }

  /// <summary>
  /// Defaults to false when the field is absent.
  /// </summary>
  public bool SaveSettings { get; set; }

  private StyleProofreadingSettings settings = StyleProofreadingSettings.CreateDefault();
}

public sealed class StyleProofreadingIssuePayload
{
  public StyleProofreadingIssue Issue
  {
    get => issue;
    set => issue = value;
  }

  private StyleProofreadingIssue issue = new StyleProofreadingIssue();
}

public sealed class StyleProofreadingIssuesPayload
{
  public List<StyleProofreadingIssue> Issues
  {
    get => issues;
    set => issues = value;
  }

  private List<StyleProofreadingIssue> issues = new List<StyleProofreadingIssue>();
}

/// <summary>
/// Font names and current settings together; both start empty or default.
/// </summary>
public sealed class StyleProofreadingOptions
{
  public List<string> FontNames
  {
    get => fontNames;
    set => fontNames = value;
  }

  public StyleProofreadingSettings Settings
  {
    get => settings;
    set => settings = value;
  }

  private List<string> fontNames = new List<string>();
  private StyleProofreadingSettings settings = StyleProofreadingSettings.CreateDefault();
}

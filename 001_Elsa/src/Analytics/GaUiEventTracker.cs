/*
 * Builds normalized UI element ids and forwards UI interaction events to the shared
 * instrumentation instance as GaMeasurementProtocolUiEvent objects. Ids are lowercased and each
 * run of characters other than a-z and 0-9 becomes a single underscore. Track turns every null
 * text field into an empty string before sending, and TrackMenuClick is Track with the event name
 * "menu_click" and click mode "left".
 */
using Elsa.OpenTelemetry;
using System;
using System.Text;

namespace Elsa.Analytics
{
  public static class GaUiEventTracker
  {
    public static string BuildElementId(string prefix, string? rawValue)
    {
      // A null or blank prefix becomes "ui", and a blank raw value becomes empty so that only the
      // prefix is returned; for example ("Main Menu", "Open File!") gives "main_menu_open_file".
      var normalizedPrefix = Normalize(prefix, "ui");
      var normalizedRawValue = Normalize(rawValue, string.Empty);

      // Keep the base id stable when no extra raw value is provided.
      if (normalizedRawValue.Length > 0)
      {
        return normalizedPrefix + "_" + normalizedRawValue;
      }

      return normalizedPrefix;
    }

    public static void TrackMenuClick(string uiLocation, string? uiLabel, string? elementId, string? attributes = null)
    {
      Track("menu_click", uiLocation, uiLabel, elementId, "left", attributes);
    }

    public static void Track(string eventName, string uiLocation, string? uiLabel, string? elementId, string? clickMode = null, string? attributes = null)
    {
      Instrumentation.Instance.TrackGaUiEvent(new GaMeasurementProtocolUiEvent
      {
        EventName = eventName,
        UiLocation = uiLocation ?? string.Empty,
        UiLabel = uiLabel ?? string.Empty,
        ElementId = elementId ?? string.Empty,
        ClickMode = clickMode ?? string.Empty,
        Attributes = attributes ?? string.Empty
      });
    }

    private static string Normalize(string? value, string fallback)
    {
      if (value is null)
      {
        return fallback;
      }

      // Keep ids human readable in analytics but still predictable for grouping/filtering.
      if (string.IsNullOrWhiteSpace(value))
      {
        return fallback;
      }

      var builder = new StringBuilder(value.Length);
      var previousWasSeparator = false;

      foreach (char rawChar in value)
      {
        var ch = char.ToLowerInvariant(rawChar);
        // Only ASCII letters and digits are kept, so accented letters and other scripts count as
        // separators.
        var isAlphaNumeric = (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9');

        if (isAlphaNumeric)
        {
          builder.Append(ch);
          previousWasSeparator = false;
          continue;
        }

        if (!previousWasSeparator)
        {
          builder.Append('_');
          previousWasSeparator = true;
        }
      }

      // Trimming drops the underscores left by leading or trailing punctuation; input made only of
      // punctuation, such as "!!", ends up empty and falls back.
      var normalized = builder.ToString().Trim('_');
      return normalized.Length == 0 ? fallback : normalized;
    }
  }
}

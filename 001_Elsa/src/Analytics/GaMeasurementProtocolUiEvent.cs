namespace Elsa.Analytics
{
  /// <summary>
  /// One UI event for the Google Analytics Measurement Protocol, as GaUiEventTracker fills it.
  /// </summary>
  public sealed class GaMeasurementProtocolUiEvent
  {
    public string EventName { get; init; } = string.Empty;

    public string UiLocation { get; init; } = string.Empty;

    public string UiLabel { get; init; } = string.Empty;

    public string ElementId { get; init; } = string.Empty;

    public string ClickMode { get; init; } = string.Empty;

    public string Attributes { get; init; } = string.Empty;
  }
}

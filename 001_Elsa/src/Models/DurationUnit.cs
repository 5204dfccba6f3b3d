using System.Text.Json.Serialization;

namespace Elsa.Models;

/// <summary>
/// Serialised as the member name, so renaming a member changes the JSON.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<DurationUnit>))]
public enum DurationUnit
{
    /// <summary>
    /// 秒単位
    /// </summary>
    Seconds,
    /// <summary>
    /// 分単位
    /// </summary>
    Minutes,
    /// <summary>
    /// 時間単位
    /// </summary>
    Hours,
    /// <summary>
    /// 日単位
    /// </summary>
    Days
}

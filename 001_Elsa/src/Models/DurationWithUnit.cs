/*
 * Pairs an amount with a unit and converts it to a TimeSpan; any unit other than days, hours or
 * minutes, including an undefined value, is read as seconds.
 */
using System;

namespace Elsa.Models;

public struct DurationWithUnit
{
    public double Value { get; set; }
    public DurationUnit Unit { get; set; }

    public DurationWithUnit(double value, DurationUnit unit)
    {
        Value = value;
        Unit = unit;
    }

    public TimeSpan ToTimeSpan() => Unit switch
    {
        DurationUnit.Days => TimeSpan.FromDays(Value),
        DurationUnit.Hours => TimeSpan.FromHours(Value),
        DurationUnit.Minutes => TimeSpan.FromMinutes(Value),
        _ => TimeSpan.FromSeconds(Value)
    };
}

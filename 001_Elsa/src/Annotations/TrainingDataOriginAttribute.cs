namespace Elsa.Annotations;

/// <summary>
/// Where the code of a type comes from.
/// </summary>
public enum TrainingDataOriginType
{
    OwnCode,
}

/// <summary>
/// Records where the code of a type comes from. A marker only: nothing reads it.
/// </summary>
[AttributeUsage(AttributeTargets.All, Inherited = false)]
public sealed class TrainingDataOriginAttribute(TrainingDataOriginType origin) : Attribute
{
    public TrainingDataOriginType Origin { get; } = origin;
}

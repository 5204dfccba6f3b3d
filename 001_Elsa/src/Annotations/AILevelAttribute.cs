namespace Elsa.Annotations;

/// <summary>
/// How much of a type's code was produced with AI help.
/// </summary>
public enum AILevel
{
    Written,
}

/// <summary>
/// Records how much of a type's code was produced with AI help. A marker only: nothing reads it.
/// </summary>
[AttributeUsage(AttributeTargets.All, Inherited = false)]
public sealed class AILevelAttribute(AILevel level) : Attribute
{
    public AILevel Level { get; } = level;
}

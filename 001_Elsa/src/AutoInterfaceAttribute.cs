namespace Elsa;

/// <summary>
/// Marks a class whose interface (I + class name) mirrors its public members. A marker only:
/// the interfaces are written by hand beside the classes, and nothing reads this attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class AutoInterfaceAttribute : Attribute
{
}

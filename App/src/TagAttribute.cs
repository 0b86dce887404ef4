using System;

/// <summary>
/// Marks an attribute class that the compiler emits into this assembly itself.
/// </summary>
[AttributeUsage(AttributeTargets.All, Inherited = false)]
internal sealed class TagAttribute : Attribute
{
}

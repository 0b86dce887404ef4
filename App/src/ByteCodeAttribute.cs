using System;

/// <summary>
/// The default nullability flag of the references inside a type or method (the companion of
/// EmbeddedDataAttribute, which holds the flags of a single reference).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method |
AttributeTargets.Module | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
[Tag]
internal sealed class ByteCodeAttribute : Attribute
{
    public readonly byte Flag;
    public ByteCodeAttribute(byte value)
    {
        Flag = value;
    }
}

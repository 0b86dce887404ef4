/*
 * Attribute that carries one byte array on a class, member, parameter, return value or generic
 * parameter. It is applied at most once per target and is not inherited.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
AllowMultiple = false, Inherited = false)]
[Tag]
internal sealed class EmbeddedDataAttribute : Attribute
{
    public readonly byte[] Payload;
    public EmbeddedDataAttribute(byte value)
    {
        // A single byte is wrapped in a new one-element array.
        Payload = new byte[] { value };
    }
    public EmbeddedDataAttribute(byte[] value)
    {
        Payload = value;
    }
}

/*
 * A parameter-only, non-inherited attribute that stores one boolean given at construction and
 * returns it from GetFlag.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal sealed class ParameterFlagAttribute : Attribute
{
    private readonly bool uninitialized;

    public ParameterFlagAttribute(bool uninitialized)
    {
        this.uninitialized = uninitialized;
    }

    public bool GetFlag()
    {
        return this.uninitialized;
    }
}

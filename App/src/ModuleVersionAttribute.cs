/*
 * Module-level attribute recording one integer version, applied at most once and not inherited.
 */
using System;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
[Tag]
internal sealed class ModuleVersionAttribute : Attribute
{
    public readonly int Version;
    public ModuleVersionAttribute(int version)
    {
        Version = version;
    }
}

/*
 * Attribute that stores one label string given at construction, for properties, parameters and
 * return values; several may be applied to one target, and derived members do not inherit it.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage()]
[System.Diagnostics.DebuggerNonUserCode()]
internal sealed class LabelAttribute : System.Attribute {
    private readonly string validString;

    public LabelAttribute(string assertString) {
        this.validString = assertString;
    }

    public string GetLabel() {
        return this.validString;
    }
}

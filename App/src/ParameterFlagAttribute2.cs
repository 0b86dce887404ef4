/*
 * Attribute for method parameters that carries one boolean, read through IsEnabled, and is not
 * inherited by overriding members.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal sealed class ParameterFlagAttribute2 : Attribute
{
	private readonly bool enabled;

	public ParameterFlagAttribute2(bool inlier)
	{
		enabled = inlier;
	}

	public bool IsEnabled()
	{
		return enabled;
	}
}

/*
 * Write-only wrapper passing a Vector3 array to the effect parameter.
 */
using evveTix.SharpDXIntegration;
using SharpDX;


public sealed class Vector3ArrayParameter : EffectParameterWrapper
{
    public Vector3[] Value
    {
        set { param.SetValue(value); }
    }
}

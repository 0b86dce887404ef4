/*
 * Reads and writes the wrapped effect parameter as a Vector3.
 */
using evveTix.SharpDXIntegration;
using SharpDX;

public sealed class Vector3EffectParameter : EffectParameterWrapper
{
	public Vector3 Value
	{
		get
		{
			return this.param.GetValue<Vector3>();
		}
		set
		{
			this.param.SetValue<Vector3>(value);
		}
	}
}

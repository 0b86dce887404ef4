/*
 * Exposes a wrapped effect parameter as an unsigned integer value.
 */
using evveTix.SharpDXIntegration;

public sealed class IntParam : EffectParameterWrapper
{
	public uint Value
	{
		get
		{
			return param.GetValue<uint>();
		}
		set
		{
			param.SetValue(value);
		}
	}
}

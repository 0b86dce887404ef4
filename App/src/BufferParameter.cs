/*
 * Exposes the wrapped effect parameter as a Buffer property, getting and setting it as a resource.
 */
using evveTix.SharpDXIntegration;
using SharpDX.Toolkit.Graphics;

public sealed class BufferParameter : evveTix.SharpDXIntegration.EffectParameterWrapper
{
	public Buffer Value
	{
		get
		{
			return this.param.GetResource<Buffer>();
		}
		set
		{
			this.param.SetResource<Buffer>(value);
		}
	}
}

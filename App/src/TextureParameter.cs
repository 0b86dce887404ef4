/*
 * Exposes an effect parameter as a Texture2DBase property, read and written through the inherited
 * param's resource methods.
 */
using evveTix.SharpDXIntegration;
using SharpDX.Toolkit.Graphics;

public sealed class TextureParameter : EffectParameterWrapper
{
	public Texture2DBase Value {
		get {
			TextureParameter a = this;
			return a.param.GetResource<Texture2DBase>();
		}
		set {
			TextureParameter a = this;
			a.param.SetResource<Texture2DBase>(value);
		}
	}
}

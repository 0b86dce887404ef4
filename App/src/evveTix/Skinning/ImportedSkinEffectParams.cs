/*
 * Groups typed handles for the parameters of an imported skinned-model effect, covering the bone
 * texture, transforms, lighting and material. The constructor keeps the effect and passes this
 * object and the effect to EffectParameterWrapper.BindParameters.
 */
using evveTix.SharpDXIntegration;
using SharpDX.Toolkit.Graphics;

namespace evveTix.Skinning
{
  public class ImportedSkinEffectParams
  {
    public FloatParameter BonesCount;
    public FloatParameter CharacterScale;
    public TextureParameter TransformsTexture;
    public MatrixParameter WorldViewProjection, WorldInverseTranspose;
    public FloatParameter Alpha;

    public Vector3EffectParameter LightPosition;
    public ColorParameter DiffuseLightColor;
    public ColorParameter AmbientLightColor;

    public TextureParameter MaterialTexture;

    private readonly Effect effect;

    public ImportedSkinEffectParams(Effect e)
    {
      effect = e;
      // The fields are only usable after this call, so the object must be built from the effect it
      // will drive.
      EffectParameterWrapper.BindParameters(this, e);
    }
  }
}

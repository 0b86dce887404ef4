/*
 * Collects typed handles for a skinning effect's parameters and techniques. These cover colour
 * palette, morph weights, bone transforms and morph targets, lighting and background/foreground
 * textures. The constructor hands this object and the effect to
 * EffectParameterWrapper.BindParameters.
 */
using evveTix.SharpDXIntegration;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;

namespace evveTix.Skinning
{
  public class SkinningEffect
  {
    public FloatParameter Alpha;

    public IntEffectParameter MaxColorPaletteSize;
    public EffectParameter ColorPalette;

    public IntEffectParameter MaxMorphTargets;
    public EffectParameter MorphWeights;

    public IntEffectParameter MaxBones;
    public EffectParameter BoneTransforms;
    public EffectParameter BoneMorphs;
    public MatrixParameter WorldViewProjection, WorldInverseTranspose, WorldViewToLightProjection;
    public Vector3EffectParameter InverseLightDirection;
    public ColorParameter LightColor, AmbientLightColor;

    public TextureParameter MorphTargetsTexture;
    public TextureParameter BackgroundTexture, ForegroundTexture;

    /// <summary>
    /// Four techniques are exposed; callers pick one of them for each draw.
    /// </summary>
    public EffectTechnique SkinnedTechnique, MorphableTechnique, XORTechnique, MorphableXORTechnique;

    private readonly Effect effect;

    public SkinningEffect(Effect e)
    {
      effect = e;

      // Binding happens once here, so a later change of effect needs a new instance.
      EffectParameterWrapper.BindParameters(this, e);
    }
  }
}

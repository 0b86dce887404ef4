/*
 * Holds the shader parameters and techniques of a single-camera batch rendering effect, with cell
 * scale and clip corners, as public fields bound once in the constructor. Binding matches each
 * field name to a parameter or technique name in the effect, so renaming a field changes which
 * shader value it targets.
 */
using evveTix.SharpDXIntegration;
using SharpDX;
using SharpDX.Toolkit.Graphics;

namespace evveTix.Skinning
{
	class BatchRenderingEffectParams
	{
		public Vector2ParameterWrapper CellScale;
		public Vector2ParameterWrapper LeftTopClip;
		public Vector2ParameterWrapper RightBottomClip;
		public FloatParameter Alpha;
		public FloatParameter Saturation;
		public FloatParameter KinectFarPlaneDistance;
		public FloatParameter KinectNearPlaneDistance;
		public MatrixParameter ViewProjection;
		public Vector3EffectParameter CameraPosition;
		public Vector3EffectParameter CameraDirection;
		public FloatParameter CameraCoord;
		public Vector3EffectParameter LightPosition;
		public ColorParameter DiffuseLightColor;
		public ColorParameter AmbientLightColor;
		public TextureParameter PositionsTexture;
		public TextureParameter NormalsTexture;
		public TextureParameter CellCoordsTexture;
		public TextureParameter UVShiftTexture;
		public TextureParameter BackgroundTexture;
		public TextureParameter ForegroundTexture;
		public TextureParameter DiffuseTexture;
		public TextureParameter OtherCharactersTexture;
		/// <summary>
		/// Techniques are looked up in effect.Techniques rather than Parameters, under the same
		/// name-matching rule.
		/// </summary>
		public EffectTechnique MainTechnique;
		public EffectTechnique XORTechnique;
		public EffectTechnique XORTechnique_FP;
		public EffectTechnique MainTechniqueZ;
		public EffectTechnique XORTechniqueZ;
		public EffectTechnique SimpleZTechnique;

		/// <summary>
		/// Because this field is typed Effect, BindParameters skips it.
		/// </summary>
		private readonly Effect effect;

		public BatchRenderingEffectParams(Effect e)
		{
			this.effect = e;
			EffectParameterWrapper.BindParameters(this, e);
		}

	}
}

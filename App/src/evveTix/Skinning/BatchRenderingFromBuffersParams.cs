/*
 * Binds, by field name, the parameters and techniques of a batch rendering effect that reads its
 * vertex data from buffers. Vertexes, UVShifts and CellCoords take the place of the position,
 * normal, UV shift and cell coordinate textures in BatchRenderingEffectParams. It keeps the single
 * camera, the cell scale and the clip corners.
 */
using evveTix.SharpDXIntegration;
using SharpDX;
using SharpDX.Toolkit.Graphics;

namespace evveTix.Skinning
{
	class BatchRenderingFromBuffersParams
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
		/// <summary>
		/// CameraIndex, MaxGenerationSize and VertexCount are integer parameters added by this
		/// buffer-based variant.
		/// </summary>
		public IntParam CameraIndex;
		public IntParam MaxGenerationSize;
		public IntParam VertexCount;
		public Vector3EffectParameter LightPosition;
		public ColorParameter DiffuseLightColor;
		public ColorParameter AmbientLightColor;
		public BufferParameter Vertexes;
		public BufferParameterWrapper UVShifts;
		public CellCoordsBufferParam CellCoords;
		public TextureParameter BackgroundTexture;
		public TextureParameter ForegroundTexture;
		public TextureParameter DiffuseTexture;
		public TextureParameter OtherCharactersTexture;
		public EffectTechnique MainTechnique;
		public EffectTechnique XORTechnique;
		public EffectTechnique XORTechnique_FP;
		public EffectTechnique MainTechniqueZ;
		public EffectTechnique XORTechniqueZ;
		public EffectTechnique SimpleZTechnique;

		private readonly Effect effect;

		public BatchRenderingFromBuffersParams(Effect e)
		{
			effect = e;
			EffectParameterWrapper.BindParameters(this, e);
		}

	}
}

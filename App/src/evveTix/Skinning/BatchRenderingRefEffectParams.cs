/*
 * Binds, by field name, the parameters and techniques of a multi-camera batch rendering effect. It
 * has the same set as BatchRenderingEffectParams2 plus MaxCamerasCount and CameraIndex. As in the
 * other parameter classes, the constructor does all binding through
 * EffectParameterWrapper.BindParameters, so each field name must equal its shader name.
 */
using evveTix.SharpDXIntegration;
using SharpDX;
using SharpDX.Toolkit.Graphics;

namespace evveTix.Skinning
{
    class BatchRenderingRefEffectParams
    {
        public FloatParameter Alpha;
        public FloatParameter Saturation;
        public FloatParameter KinectFarPlaneDistance;
        public FloatParameter KinectNearPlaneDistance;
        /// <summary>
        /// This field comes before the camera arrays, but field order does not matter because
        /// binding is by name.
        /// </summary>
        public IntParam MaxCamerasCount;
        public MatrixArrayParameter ViewProjection;
        public Vector3ArrayParameter CameraPosition;
        public Vector3ArrayParameter CameraDirection;
        public IntParam CameraIndex;
        public IntParam CamerasCount;
        public IntParam EvalsCount;
        public Vector3EffectParameter LightPosition;
        public ColorParameter DiffuseLightColor;
        public ColorParameter AmbientLightColor;
        public TextureParameter PositionsTexture;
        public TextureParameter NormalsTexture;
        public TextureParameter UVShiftTexture;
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

        public BatchRenderingRefEffectParams(Effect e)
        {
            this.effect = e;
            EffectParameterWrapper.BindParameters(this, e);
        }

    }
}

/*
 * Binds, by field name, the parameters and techniques of a batch rendering effect that handles
 * several cameras at once. View-projection matrices and camera positions and directions are array
 * parameters, alongside the integer parameters CamerasCount and EvalsCount. Unlike
 * BatchRenderingEffectParams, it has no cell scale, no clip corners and no cell coordinate
 * texture.
 */
using evveTix.SharpDXIntegration;
using SharpDX;
using SharpDX.Toolkit.Graphics;

namespace evveTix.Skinning
{
    class BatchRenderingEffectParams2
    {
        public FloatParameter Alpha;
        public FloatParameter Saturation;
        public FloatParameter KinectFarPlaneDistance;
        public FloatParameter KinectNearPlaneDistance;
        public MatrixArrayParameter ViewProjection;
        public Vector3ArrayParameter CameraPosition;
        public Vector3ArrayParameter CameraDirection;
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

        public BatchRenderingEffectParams2(Effect e)
        {
            this.effect = e;
            // Binding in the constructor means every matching field is set as soon as the object
            // exists; only fields whose types BindParameters recognises are touched.
            EffectParameterWrapper.BindParameters(this, e);
        }

    }
}

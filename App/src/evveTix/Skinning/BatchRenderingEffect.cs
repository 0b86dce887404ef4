/*
 * Subclass of Effect that holds typed handles to a batch shader's parameters and techniques,
 * grouped as cell and clip layout, blending, depth and palette, camera and lighting, geometry
 * textures and layered image textures.
 */
using zalleLixMath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace evveTix.Skinning {
    internal class BatchRenderingEffect : Effect {
        /// <summary>
        /// Cell scale and the clip corners are 2D vectors, so the clip region is a rectangle given
        /// by its left-top and right-bottom points.
        /// </summary>
        public EffectVector2 CellScale;
        public EffectVector2 LeftTopClip;
        public EffectVector2 RightBottomClip;


        public EffectFloat Alpha;
        public EffectFloat Saturation;

        public EffectFloat KinectFarPlaneDistance;
        public EffectFloat KinectNearPlaneDistance;
        public EffectInt MaxColorPaletteSize;
        /// <summary>
        /// ColorPalette and LayerDepth are plain EffectParameter, unlike their typed neighbours,
        /// and each follows an integer upper bound.
        /// </summary>
        public EffectParameter ColorPalette;
        public EffectInt MaxLayers;
        public EffectParameter LayerDepth;

        public EffectMatrix ViewProjection;
        public EffectVector3 CameraPosition;
        public EffectVector3 CameraDirection;
        public EffectFloat CameraCoord;
        public EffectVector3 LightPosition;
        public EffectColor DiffuseLightColor;
        public EffectColor AmbientLightColor;

        public EffectTexture PositionsTexture;
        public EffectTexture NormalsTexture;
        public EffectTexture CellCoordsTexture;
        public EffectTexture UVShiftTexture;

        public EffectTexture BackgroundTexture;
        public EffectTexture ForegroundTexture;
        public EffectTexture DiffuseTexture;
        public EffectTexture OtherCharactersTexture;

        /// <summary>
        /// Main and XOR each have a Z counterpart, and XOR also has an _FP variant; the class
        /// itself does not choose which technique is applied.
        /// </summary>
        public EffectTechnique MainTechnique;
        public EffectTechnique XORTechnique;
        public EffectTechnique XORTechnique_FP;
        public EffectTechnique MainTechniqueZ;
        public EffectTechnique XORTechniqueZ;
        public EffectTechnique SimpleZTechnique;
    }
}

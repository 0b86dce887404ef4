/*
 * Typed handles for a skinning shader: bone count, character scale and a transforms texture, world
 * matrices, alpha, one light with its colours, and a material texture.
 */
using zalleLixMath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace evveTix.Skinning {
    public class ImportedSkinEffect : Effect {
        public EffectFloat BonesCount;
        public EffectFloat CharacterScale;
        public EffectTexture TransformsTexture;

        public EffectMatrix WorldViewProjection;
        public EffectMatrix WorldInverseTranspose;

        public EffectFloat Alpha;

        public EffectVector3 LightPosition;
        public EffectColor DiffuseLightColor;
        public EffectColor AmbientLightColor;

        public EffectTexture MaterialTexture;
    }
}

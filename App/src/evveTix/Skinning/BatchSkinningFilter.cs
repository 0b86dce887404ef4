/*
 * Skins a character model on the GPU in batches. The constructor packs each render vertex's
 * position, normal, bone weights, bone indices and mask value into one-row textures and binds them
 * to the "Skinning" effect. Each Transform call hands the poses to a SkinningRenderer, binds that
 * renderer's two layer targets as Dual0 and Dual1, and renders into the pass target. A second
 * target receives normals when they are enabled. The constructor itself runs one pass with T-pose
 * copies in every batch slot, so the targets hold data before the first Transform.
 */
using evveTix.CharacterAnimation;
using evveTix.Video;
using SharpDX;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using Buffer = SharpDX.Toolkit.Graphics.Buffer;

namespace evveTix.Skinning
{
    public class BatchSkinningFilter : RenderPass
    {
        private readonly Character3D character;
        private readonly SkinnedCharacter model;
        private readonly int modelVerticesCount;

        private readonly Texture2D positionsTexture, normalsTexture, weightsTexture, indicesTexture, mixTexture;

        private readonly EffectParameter dual0Param, dual1Param;
        private readonly EffectParameter normalsTextureParam, positionsTextureParam;

        private readonly EffectTechnique techniqueMain, techniqueNoNormals;
        private bool enableNormals = true;

        private readonly int maxBatchSize;
        /// <summary>
        /// Owns the SkinningRenderer that turns per-frame poses into the Dual0 and Dual1 inputs;
        /// Dispose releases it with this filter.
        /// </summary>
        private readonly SkinningRenderer absPoseBatch;

        /// <summary>
        /// Second output for transformed normals, sized from the main target because render targets
        /// bound together must share dimensions.
        /// </summary>
        private readonly RenderTarget2D normalsRT;

        public BatchSkinningFilter(ContentManager contentManager, Character3D character, SkinnedCharacter model, int maxBatchSize)
          : base(contentManager, "Skinning", PixelFormats2.Rgba32Float, model.GetVertexCount(), maxBatchSize)
        {
            this.character = character;
            this.model = model;
            this.maxBatchSize = maxBatchSize;
            VertexData[] vertices = model.BuildRenderVertices();
            modelVerticesCount = vertices.Length;
            // Each per-vertex array has one entry per render vertex, so texel i of every texture
            // describes vertex i.
            var positions = new Vector4[vertices.Length];
            var normals = new Vector4[vertices.Length];
            var boneWeights = new Half4[vertices.Length];
            var boneIndices = new Half4[vertices.Length];
            var mixes = new float[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                // w = 1 lets a matrix's translation move positions, while w = 0 on the normal
                // keeps translation off directions.
                positions[i] = new Vector4(vertices[i].Position, 1);
                normals[i] = new Vector4(vertices[i].Normal, 0);
                // Bone weights and indices travel in the Binormal and Tangent fields and are
                // stored as half floats, which hold integer indices exactly only up to 2048.
                boneWeights[i] = vertices[i].Binormal;
                boneIndices[i] = vertices[i].Tangent;
                // The mask array needs at least one entry per render vertex, or this indexing
                // throws.
                mixes[i] = model.GetVertexMasks()[i];
            }

            // Immutable textures cannot be written after creation, so replacing these inputs goes
            // through Set instead.
            positionsTexture = GraphicsExtensions.CreateTextureFromData(device, vertices.Length, 1, PixelFormats2.Rgba32Float, positions, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
            normalsTexture = GraphicsExtensions.CreateTextureFromData(device, vertices.Length, 1, PixelFormats2.Rgba32Float, normals, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
            weightsTexture = GraphicsExtensions.CreateTextureFromData(device, vertices.Length, 1, PixelFormats2.Rgba16Float, boneWeights, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
            indicesTexture = GraphicsExtensions.CreateTextureFromData(device, vertices.Length, 1, PixelFormats2.Rgba16Float, boneIndices, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
            mixTexture = GraphicsExtensions.CreateTextureFromData(device, vertices.Length, 1, PixelFormats2.R32Float, mixes, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);

            absPoseBatch = new SkinningRenderer(contentManager, character, maxBatchSize);

            normalsRT = GraphicsExtensions.CreateRenderTarget(device, 
              GetTarget().Width, 
              GetTarget().Height, 
              PixelFormats2.Rgba32Float, 
              TextureFlags.RenderTarget | TextureFlags.ShaderResource,
              1);

            // Positions and Normals keep their parameter handles because Set may rebind them
            // later; the other inputs stay fixed.
            positionsTextureParam = effect.Parameters["Positions"];
            positionsTextureParam.SetResource(positionsTexture);
            normalsTextureParam = effect.Parameters["Normals"];
            normalsTextureParam.SetResource(normalsTexture);
            effect.Parameters["BonesCount"].SetValue(character.Bones.Count);
            effect.Parameters["Weights"].SetResource(weightsTexture);
            effect.Parameters["Indices"].SetResource(indicesTexture);
            effect.Parameters["Mixes"].SetResource(mixTexture);
            dual0Param = effect.Parameters["Dual0"];
            dual1Param = effect.Parameters["Dual1"];

            // Technique 0 writes positions and normals; the named technique is the one used when
            // normals are disabled.
            techniqueMain = effect.Techniques[0];
            techniqueNoNormals = effect.Techniques["TechniqueSkinning_NoNormals"];

            // Point sampling with clamping reads each vertex texel as is, without mixing in
            // neighbouring texels.
            SetSamplers(effect, device.SamplerStates.PointClamp);

            // Must run last, because Apply relies on the parameters, techniques and normals target
            // set above.
            Init();
        }

        public bool EnableNormals
        {
            get { return enableNormals; }
            set
            {
                enableNormals = value;
                // The new technique takes effect on the next Apply, which then also binds one
                // target instead of two.
                effect.CurrentTechnique = enableNormals ? techniqueMain : techniqueNoNormals;
            }
        }

        public int ModelVerticesCount
        {
            get { return modelVerticesCount; }
        }

        public int MaxBatchSize
        {
            get { return maxBatchSize; }
        }

        public SkinningRenderer AbsPoseBatch
        {
            get { return absPoseBatch; }
        }

        public override void Dispose()
        {
            positionsTexture.Dispose();
            normalsTexture.Dispose();
            weightsTexture.Dispose();
            indicesTexture.Dispose();
            mixTexture.Dispose();

            normalsRT.Dispose();

            absPoseBatch.Dispose();

            base.Dispose();
        }

        public Texture2DBase GetTransformedNormals()
        {
            // Null tells callers that no normals are produced; normalsRT is not bound while
            // normals are off and keeps older contents.
            if (!enableNormals) return null;
            return normalsRT;
        }

        public void UploadJointOffsets()
        {
            absPoseBatch.UploadBoneOffsets();
        }

        /// <summary>
        /// Later passes read these textures instead of the constructor's. The caller keeps
        /// ownership, and Dispose releases only the textures built in the constructor.
        /// </summary>
        public void Set(Texture2DBase positionsTexture, Texture2DBase normalsTexture)
        {
            positionsTextureParam.SetResource(positionsTexture);
            normalsTextureParam.SetResource(normalsTexture);
        }

        private void Init()
        {
            // Each batch slot gets its own clone of the T-pose, so changing one frame does not
            // touch the character's pose or the other slots.
            var frames = new PoseStore[MaxBatchSize];
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i] = new PoseStore();
                frames[i].KeyPose1 = character.TPose.Clone();
            }
            absPoseBatch.UpdateFrames(frames);
            Apply(frames);
        }

        public void Transform(PoseStore[] frames)
        {
            // Poses must reach the SkinningRenderer first, because Apply reads its layer targets.
            absPoseBatch.UpdateFrames(frames);
            Apply(frames);
        }

        private void Apply(PoseStore[] frames)
        {
            // With normals on, the main target and normalsRT are bound together so one pass writes
            // both.
            if (enableNormals) BindTargets(new[] { (SharpDX.Direct3D11.RenderTargetView)GetTarget(), (SharpDX.Direct3D11.RenderTargetView)normalsRT });
            else BindTargets(new[] { (SharpDX.Direct3D11.RenderTargetView)GetTarget() });
            dual0Param.SetResource(AbsPoseBatch.GetLayerTargetD());
            dual1Param.SetResource(AbsPoseBatch.GetLayerTargetE());

            // Opaque blending overwrites the targets instead of mixing with the previous pass's
            // output.
            device.SetBlendState(device.BlendStates.Opaque);
            Apply6();
            OnAfterRender();
        }

    }
}

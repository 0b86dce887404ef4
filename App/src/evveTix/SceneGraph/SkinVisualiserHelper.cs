/*
 * Poses and redraws a skinned Model through per-part clones of a shader effect. Initialize clones
 * the source effect for every mesh part, keeps handles to each clone's parameters and technique
 * indices, seeds bone rotations from the bind pose, and bakes vertex positions once.
 * UpdateSkinMatrices composes relative bone matrices parent-first, and ApplySkinMatrices turns
 * them into final skin matrices and uploads them together with the world/view/projection, palette
 * and vote arrays, then picks a technique. BakeSkinnedVertices rebuilds the first mesh's vertex
 * buffer from a color texture, and RenderDepthMap renders the model from the light into a texture
 * that it hands back to the effects. SourceModel must be set before Initialize, and Initialize
 * must run before any member that touches effect parameters or the arrays it creates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace evveTix.SceneGraph
{
    public sealed class SkinVisualiserHelper
    {
        /// <summary>
        /// Must contain bones named "Shoulder" and "Head" and at least one mesh, and must be
        /// assigned before Initialize.
        /// </summary>
        public Model SourceModel;
        public Effect CurrentEffect;
        /// <summary>
        /// Read by ApplySkinMatrices and RenderDepthMap, so a change reaches the shader only on
        /// their next call.
        /// </summary>
        public Matrix WorldMatrix = Matrix.Identity;
        public Matrix ViewMatrix;
        public Matrix ProjectionMatrix;
        /// <summary>
        /// When true, ApplySkinMatrices also uploads both vote arrays and selects the
        /// shaded-with-distance technique; otherwise it selects Visualize.
        /// </summary>
        public bool UseSelectedTechnique;

        /// <summary>
        /// Local translation of the first skin bone, used as the root offset and as the target the
        /// light looks at in RenderDepthMap.
        /// </summary>
        private Vector3 rootTranslation;
        private Quaternion[] boneRotations;
        /// <summary>
        /// Local transform of the "Head" bone, applied first in every inverse bind matrix.
        /// </summary>
        private Matrix headTransform;

        private GraphicsDevice graphicsDevice;
        /// <summary>
        /// Index of "Shoulder"; skin slot i stands for model bone i + firstBoneIndex.
        /// </summary>
        private int firstBoneIndex;
        /// <summary>
        /// The technique indices stay 0 when no technique with the searched name exists.
        /// </summary>
        private int visualizeTechnique;
        private int groundTruthTechnique;
        private int facingRatioTechnique;
        private int depthMapTechnique;
        private int shadedWithDistanceTechnique;
        private RenderTarget2D depthRenderTarget;
        private Texture2D depthTexture;
        /// <summary>
        /// Read from the shader's DepthMapWidthHeight; the depth render target is square with this
        /// side.
        /// </summary>
        private int depthMapSize;
        /// <summary>
        /// Only ApplySkinMatrices reads this, so SetScale has no visible effect until skin matrices
        /// are applied again.
        /// </summary>
        private float scale = 1.0f;
        /// <summary>
        /// The lists hold one entry per mesh part, because each part gets its own clone;
        /// single-handle fields keep only the last part's clone.
        /// </summary>
        private List<EffectParameter> depthMapTextureParameters = new List<EffectParameter>();
        private EffectParameter worldScaleParameter;
        private List<EffectParameter> worldInverseTransposeParameters = new List<EffectParameter>();
        private List<EffectParameter> worldViewProjParameters = new List<EffectParameter>();
        private List<EffectParameter> shadowWorldViewProjParameters = new List<EffectParameter>();
        private List<EffectParameter> lightPositionParameters = new List<EffectParameter>();
        /// <summary>
        /// ApplySkinMatrices resets this to (0,0,4) each time, and RenderDepthMap uploads it.
        /// </summary>
        private Vector3 lightPosition;
        private List<EffectParameter> lightDirectionParameters = new List<EffectParameter>();
        private Vector3 lightDirection;
        private List<EffectParameter> emissiveIntensityParameters = new List<EffectParameter>();
        private float emissiveIntensity;
        private EffectParameter startDepthParameter;
        private EffectParameter endDepthParameter;
        private Matrix[] absoluteBoneTransforms;
        /// <summary>
        /// One per model bone, built once from the bind pose.
        /// </summary>
        private Matrix[] inverseBindTransforms;
        /// <summary>
        /// Filled with relative matrices, then transformed in place into final skin matrices.
        /// </summary>
        private Matrix[] skinMatrices;
        /// <summary>
        /// Nine colors; each instance clones it into palette, so per-instance edits leave the
        /// default intact.
        /// </summary>
        public static Vector4[] DefaultPalette;
        private List<EffectParameter> bonesParameters = new List<EffectParameter>();
        private EffectParameter depthColorsParameter;
        /// <summary>
        /// Counts bones from "Shoulder" to the end, or stops just before "Head" when Head lies
        /// after Shoulder.
        /// </summary>
        private int skinBoneCount;
        private int visColorCount;
        private EffectParameter visColorTextureParameter;
        private EffectParameter visColorVotesParameter;
        /// <summary>
        /// Length comes from the shader's VisColorCount; each entry weights one color layer in the
        /// bake and in the shaded technique.
        /// </summary>
        private float[] colorVotes;
        private EffectParameter visBonesVotesParameter;
        /// <summary>
        /// One entry per skin bone, all zero at start; used as per-bone offsets along the normal.
        /// </summary>
        private float[] boneVotes;
        private Vector4[] palette = (Vector4[]) DefaultPalette.Clone();
        private SkinnedVertex[] vertices;
        /// <summary>
        /// Starts at 0, so it stays 0 when every vertex has negative Y.
        /// </summary>
        private float maxHeight;

        static SkinVisualiserHelper()
        {
            Color whiteColor = Color.Violet;
            Color blackColor = Color.Indigo;
            DefaultPalette = new Vector4[] { whiteColor.ToVector4(), blackColor.ToVector4(), Color.Yellow.ToVector4(), Color.Gray.ToVector4(), Color.Magenta.ToVector4(), Color.Cyan.ToVector4(), Color.Orange.ToVector4(), Color.White.ToVector4(), Color.Black.ToVector4() };
        }

        /// <summary>
        /// Returns the scale that the next ApplySkinMatrices will apply.
        /// </summary>
        public float GetScale() => 
            this.scale;

        public void SetScale(float value)
        {
            this.scale = value;
        }

        /// <summary>
        /// Stays null until RenderDepthMap has run once.
        /// </summary>
        public Texture2D GetPreviewTexture() => 
            this.depthTexture;

        /// <summary>
        /// Touches only the last mesh part's clone.
        /// </summary>
        public float ReadScaleParameter() => 
            this.worldScaleParameter.GetValueSingle();

        public void WriteScaleParameter(float value)
        {
            this.worldScaleParameter.SetValue(value);
        }

        /// <summary>
        /// Reads and writes only the first part's clone; RenderDepthMap later overwrites every
        /// clone from the lightPosition field.
        /// </summary>
        public Vector3 ReadLightPosition() => 
            this.lightPositionParameters[0].GetValueVector3();

        public void WriteLightPosition(Vector3 value)
        {
            this.lightPositionParameters[0].SetValue(value);
        }

        /// <summary>
        /// StartDepth is stored as a grey Vector4 with alpha 1, so reading its X returns the value
        /// written.
        /// </summary>
        public float ReadTint() => 
            this.startDepthParameter.GetValueVector4().X;

        public void WriteTint(float value)
        {
            this.startDepthParameter.SetValue(new Vector4(value, value, value, 1f));
        }

        /// <summary>
        /// EndDepth uses the same grey encoding as StartDepth.
        /// </summary>
        public float ReadGlow() => 
            this.endDepthParameter.GetValueVector4().X;

        public void WriteGlow(float value)
        {
            this.endDepthParameter.SetValue(new Vector4(value, value, value, 1f));
        }

        /// <summary>
        /// The getters and setters cover palette entries 0 to 6 only; edits reach the shader on the
        /// next ApplySkinMatrices.
        /// </summary>
        public Color GetPaletteColor0() => 
            new Color(this.palette[0]);

        public void SetPaletteColor0(Color value)
        {
            this.palette[0] = value.ToVector4();
        }

        public Color GetPaletteColor1() => 
            new Color(this.palette[1]);

        public void SetPaletteColor1(Color value)
        {
            this.palette[1] = value.ToVector4();
        }

        public Color GetPaletteColor2() => 
            new Color(this.palette[2]);

        public void SetPaletteColor2(Color value)
        {
            this.palette[2] = value.ToVector4();
        }

        public Color GetPaletteColor3() => 
            new Color(this.palette[3]);

        public void SetPaletteColor3(Color value)
        {
            this.palette[3] = value.ToVector4();
        }

        public Color GetPaletteColor4() => 
            new Color(this.palette[4]);

        public void SetPaletteColor4(Color value)
        {
            this.palette[4] = value.ToVector4();
        }

        public Color GetPaletteColor5() => 
            new Color(this.palette[5]);

        public void SetPaletteColor5(Color value)
        {
            this.palette[5] = value.ToVector4();
        }

        public Color GetPaletteColor6() => 
            new Color(this.palette[6]);

        public void SetPaletteColor6(Color value)
        {
            this.palette[6] = value.ToVector4();
        }

        private Texture2D GetVisColorTexture() => 
            this.visColorTextureParameter.GetValueTexture2D();

        /// <summary>
        /// Returns the live array, so a caller's edits change what is uploaded in shaded mode and
        /// what the next bake blends.
        /// </summary>
        public float[] GetBlendWeights() => 
            this.colorVotes;

        public float[] GetBoneData() => 
            this.boneVotes;

        /// <summary>
        /// Replaces every part's effect with a clone of sourceEffect and then poses and bakes the
        /// model; colorTexture must hold the layout BakeSkinnedVertices reads.
        /// </summary>
        public void Initialize(Effect sourceEffect, Texture2D colorTexture)
        {
            this.CurrentEffect = sourceEffect;
            this.graphicsDevice = this.CurrentEffect.GraphicsDevice;
            this.firstBoneIndex = this.SourceModel.Bones["Shoulder"].Index;
            this.skinBoneCount = this.SourceModel.Bones.Count - this.firstBoneIndex;
            ModelBone bone = this.SourceModel.Bones["Head"];
            this.headTransform = bone.Transform;
            // Example: Shoulder at 3, Head at 10, 20 bones: the count starts at 17 and becomes 7,
            // covering bones 3 to 9.
            if (bone.Index > this.firstBoneIndex)
            {
                this.skinBoneCount = bone.Index - this.firstBoneIndex;
            }
            this.skinMatrices = new Matrix[this.skinBoneCount];
            this.boneRotations = new Quaternion[this.skinBoneCount];
            // These identity values are overwritten with bind-pose rotations after the mesh loop.
            for (int k = 0; k < this.boneRotations.Length; k++)
            {
                this.boneRotations[k] = Quaternion.Identity;
            }
            this.absoluteBoneTransforms = new Matrix[this.SourceModel.Bones.Count];
            // Captured once, so the inverse bind matrices always refer to the pose the model
            // loaded in.
            this.SourceModel.CopyAbsoluteBoneTransformsTo(this.absoluteBoneTransforms);
            this.inverseBindTransforms = new Matrix[this.SourceModel.Bones.Count];
            int index = 0;
            while (index < this.SourceModel.Bones.Count)
            {
                // Under XNA's row-vector order the Head transform acts first and the inverse
                // absolute transform second.
                this.inverseBindTransforms[index] = this.headTransform * Matrix.Invert(this.absoluteBoneTransforms[index]);
                index++;
            }
            foreach (ModelMesh mesh in this.SourceModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // The part's existing effect is used only to reach its graphics device for the
                    // clone.
                    BasicEffect effect = part.Effect as BasicEffect;
                    Effect effect2 = sourceEffect.Clone(effect.GraphicsDevice);
                    // Every clone comes from the same source, so the technique indices found agree
                    // across parts.
                    for (int i = 0; i < effect2.Techniques.Count; i++)
                    {
                        if (effect2.Techniques[i].Name == "Visualize")
                        {
                            this.visualizeTechnique = i;
                        }
                        if (effect2.Techniques[i].Name == "VisualizeGroundTruth")
                        {
                            this.groundTruthTechnique = i;
                        }
                        if (effect2.Techniques[i].Name == "VisualizeDepthMap")
                        {
                            this.depthMapTechnique = i;
                        }
                        if (effect2.Techniques[i].Name == "VisualizeFacingRatio")
                        {
                            this.facingRatioTechnique = i;
                        }
                        if (effect2.Techniques[i].Name == "VisualizeShadedWithDistance")
                        {
                            this.shadedWithDistanceTechnique = i;
                        }
                    }
                    this.depthMapTextureParameters.Add(effect2.Parameters["DepthMapTexture"]);
                    this.depthMapSize = effect2.Parameters["DepthMapWidthHeight"].GetValueInt32();
                    this.startDepthParameter = effect2.Parameters["StartDepth"];
                    // Must follow the assignment of startDepthParameter, which WriteTint writes
                    // through; the same holds for WriteGlow below.
                    this.WriteTint(0.5f);
                    this.endDepthParameter = effect2.Parameters["EndDepth"];
                    this.WriteGlow(0.5f);
                    this.bonesParameters.Add(effect2.Parameters["Bones"]);
                    this.worldInverseTransposeParameters.Add(effect2.Parameters["WorldInverseTranspose"]);
                    this.worldViewProjParameters.Add(effect2.Parameters["WorldViewProj"]);
                    this.shadowWorldViewProjParameters.Add(effect2.Parameters["ShadowWorldViewProj"]);
                    this.lightPositionParameters.Add(effect2.Parameters["LightPosition"]);
                    this.lightPosition = this.lightPositionParameters[this.lightPositionParameters.Count - 1].GetValueVector3();
                    this.lightDirectionParameters.Add(effect2.Parameters["LightDirection"]);
                    // A fixed direction is uploaded to each clone, replacing whatever default it
                    // had.
                    this.lightDirection = new Vector3(0.3f, -0.7f, -1f);
                    this.lightDirectionParameters[this.lightDirectionParameters.Count - 1].SetValue(this.lightDirection);
                    this.emissiveIntensityParameters.Add(effect2.Parameters["EmissiveLightIntensity"]);
                    this.emissiveIntensity = this.emissiveIntensityParameters[this.emissiveIntensityParameters.Count - 1].GetValueSingle();
                    this.depthColorsParameter = effect2.Parameters["DepthColorsArray"];
                    // After this, mesh.Draw renders the part with the clone instead of its
                    // original effect.
                    part.Effect = effect2;
                    this.visColorCount = effect2.Parameters["VisColorCount"].GetValueInt32();
                    this.visColorTextureParameter = effect2.Parameters["VisColorTexture"];
                    this.visColorTextureParameter.SetValue(colorTexture);
                    this.visColorVotesParameter = effect2.Parameters["VisColorVotesArray"];
                    this.colorVotes = new float[this.visColorCount];
                    // Gives the third color layer full weight, which needs VisColorCount to be at
                    // least three.
                    this.colorVotes[2] = 1f;
                    this.visColorVotesParameter.SetValue(this.colorVotes);
                    this.visBonesVotesParameter = effect2.Parameters["VisBonesVotesArray"];
                    this.boneVotes = new float[this.skinBoneCount];
                    this.worldScaleParameter = effect2.Parameters["WorldScale"];
                }
            }
            // Taken after the loop so it comes from the model's bone, not from an effect.
            this.rootTranslation = this.SourceModel.Bones[this.firstBoneIndex].Transform.Translation;
            for (int j = 0; j < this.boneRotations.Length; j++)
            {
                this.boneRotations[j] = Quaternion.CreateFromRotationMatrix(this.SourceModel.Bones[j + this.firstBoneIndex].Transform);
            }
            // Camera sits at z = -4 looking at the origin, with a 45 degree field of view and a
            // 4:3 aspect.
            this.ViewMatrix = Matrix.CreateLookAt(new Vector3(0f, 0f, -4f), Vector3.Zero, Vector3.Up);
            this.ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(0.7853982f, 1.3333334f, 0.1f, 100f);
            // Needs boneRotations and rootTranslation filled above.
            this.UpdateSkinMatrices();
            // Vector4 texels and preserved contents keep the depth map readable after the target
            // is switched away.
            this.depthRenderTarget = new RenderTarget2D(this.graphicsDevice, this.depthMapSize, this.depthMapSize, 1, SurfaceFormat.Vector4, MultiSampleType.None, 0, RenderTargetUsage.PreserveContents);
            this.depthTexture = null;
            // ReadVertices must run first because the bake reads the vertices it stores.
            this.ReadVertices();
            this.BakeSkinnedVertices();
        }

        /// <summary>
        /// Takes relative bone matrices composed elsewhere; Array.Copy throws when the input has
        /// fewer than skinBoneCount entries.
        /// </summary>
        internal void CopySkinMatrices(Matrix[] matrices)
        {
            Array.Copy(matrices, this.skinMatrices, this.skinMatrices.Length);
            this.ApplySkinMatrices();
        }

        /// <summary>
        /// Builds relative matrices slot by slot, so each bone's parent must lie in the skin range
        /// at a lower slot and already be computed.
        /// </summary>
        private void UpdateSkinMatrices()
        {
            for (int i = 0; i < this.skinMatrices.Length; i++)
            {
                if (i == 0)
                {
                    // Only the root slot takes rootTranslation; the others use their own bind
                    // translations.
                    this.skinMatrices[i] = Matrix.CreateFromQuaternion(this.boneRotations[0]) * Matrix.CreateTranslation(this.rootTranslation);
                }
                else
                {
                    this.skinMatrices[i] = Matrix.CreateFromQuaternion(this.boneRotations[i]);
                    this.skinMatrices[i].Translation = this.SourceModel.Bones[i + this.firstBoneIndex].Transform.Translation;
                    int index = this.SourceModel.Bones[i + this.firstBoneIndex].Parent.Index - this.firstBoneIndex;
                    // Row-vector order: the local matrix comes first, then the parent's, e.g. slot
                    // 2 with parent slot 1 becomes local2 * skin[1].
                    Matrix.Multiply(ref this.skinMatrices[i], ref this.skinMatrices[index], out this.skinMatrices[i]);
                }
            }
            this.ApplySkinMatrices();
        }

        /// <summary>
        /// Transforms skinMatrices in place, so a second call on the same data would compound; both
        /// callers refill the array first.
        /// </summary>
        private void ApplySkinMatrices()
        {
            Matrix scaleMatrix = Matrix.CreateScale(this.scale);
            for (int i = 0; i < this.skinMatrices.Length; i++)
            {
                Matrix.Multiply(ref scaleMatrix, ref this.skinMatrices[i], out this.skinMatrices[i]);
                // The result is inverseBind * scale * relative for each skin bone.
                Matrix.Multiply(ref this.inverseBindTransforms[i + this.firstBoneIndex], ref this.skinMatrices[i], out this.skinMatrices[i]);
            }
            this.lightPosition = new Vector3(0f, 0f, 4f);
            foreach (EffectParameter ep in this.bonesParameters)
            {
                ep.SetValue(this.skinMatrices);
            }
            foreach (EffectParameter ep2 in this.worldInverseTransposeParameters)
            {
                // Inverse transpose of the world matrix keeps normals perpendicular to surfaces
                // under non-uniform scale.
                Matrix matrix = Matrix.Transpose(Matrix.Invert(this.WorldMatrix));
                ep2.SetValue(matrix);
            }
            foreach (EffectParameter ep3 in this.worldViewProjParameters)
            {
                ep3.SetValue((this.WorldMatrix * this.ViewMatrix) * this.ProjectionMatrix);
            }
            // Uploads the whole palette through the last clone's handle only.
            this.depthColorsParameter.SetValue(this.palette);
            if (this.UseSelectedTechnique)
            {
                this.visColorVotesParameter.SetValue(this.colorVotes);
                this.visBonesVotesParameter.SetValue(this.boneVotes);
                this.SetTechnique(this.shadedWithDistanceTechnique);
            }
            else
            {
                this.SetTechnique(this.visualizeTechnique);
            }
        }

        /// <summary>
        /// Draws with whatever technique was last selected; SaveStateMode.None leaves render states
        /// as the effects set them.
        /// </summary>
        public void DrawModel()
        {
            if (this.SourceModel != null)
            {
                foreach (ModelMesh mesh in this.SourceModel.Meshes)
                {
                    mesh.Draw(SaveStateMode.None);
                }
            }
        }

        /// <summary>
        /// The index is applied to every effect of every mesh, so it must be valid for all clones.
        /// </summary>
        private void SetTechnique(int techniqueIndex)
        {
            foreach (ModelMesh mesh in this.SourceModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques[techniqueIndex];
                }
            }
        }

        /// <summary>
        /// Renders the model from the light into depthRenderTarget and gives the result to every
        /// clone; it leaves the depth-map technique selected until ApplySkinMatrices picks another.
        /// </summary>
        private void RenderDepthMap()
        {
            foreach (EffectParameter param in this.lightPositionParameters)
            {
                param.SetValue(this.lightPosition);
            }
            // Example: light (0,0,4) and root (0,1,0) give (0,1,-4) before the view transform and
            // normalizing.
            this.lightDirection = this.rootTranslation - this.lightPosition;
            this.lightDirection = Vector3.TransformNormal(this.lightDirection, this.ViewMatrix);
            this.lightDirection.Normalize();
            foreach (EffectParameter param2 in this.lightDirectionParameters)
            {
                param2.SetValue(this.lightDirection);
            }
            foreach (EffectParameter param3 in this.lightDirectionParameters)
            {
                param3.SetValue(this.lightDirection);
            }
            // The light camera looks at the root with a 90 degree field of view and a square
            // aspect to match the square target.
            Matrix matrix = Matrix.CreateLookAt(this.lightPosition, this.rootTranslation, Vector3.Up);
            Matrix matrix2 = Matrix.CreatePerspectiveFieldOfView(1.5707964f, 1f, 0.01f, 100f);
            Matrix world = (this.WorldMatrix * matrix) * matrix2;
            foreach (EffectParameter param4 in this.shadowWorldViewProjParameters)
            {
                param4.SetValue(world);
            }
            // The current target is saved so drawing resumes where the caller was rendering.
            RenderTarget2D currentRenderTarget = (RenderTarget2D) this.graphicsDevice.GetRenderTarget(0);
            this.graphicsDevice.SetRenderTarget(0, this.depthRenderTarget);
            this.SetTechnique(this.depthMapTechnique);
            // Texels that no mesh covers keep the clear color.
            this.graphicsDevice.Clear(Color.Red);
            foreach (ModelMesh mesh in this.SourceModel.Meshes)
            {
                mesh.Draw(SaveStateMode.None);
            }
            this.graphicsDevice.SetRenderTarget(0, currentRenderTarget);
            // The texture is taken only after the previous target is restored.
            this.depthTexture = this.depthRenderTarget.GetTexture();
            foreach (EffectParameter param5 in this.depthMapTextureParameters)
            {
                param5.SetValue(this.depthTexture);
            }
        }

        public float GetMaxHeight() => 
            this.maxHeight;

        /// <summary>
        /// Reads the first part of the first mesh into vertices; the SkinnedVertex layout must
        /// match that buffer's stride.
        /// </summary>
        private void ReadVertices()
        {
            this.SourceModel.Meshes[0].MeshParts[0].VertexDeclaration.GetVertexElements();
            VertexBuffer vertexBuffer = this.SourceModel.Meshes[0].VertexBuffer;
            ModelMeshPart part = this.SourceModel.Meshes[0].MeshParts[0];
            this.vertices = new SkinnedVertex[part.NumVertices];
            int bytesPerVertex = vertexBuffer.SizeInBytes / part.NumVertices;
            int vertexStructSize = Marshal.SizeOf(typeof(SkinnedVertex));
            vertexBuffer.GetData<SkinnedVertex>(this.vertices);
            for (int i = 0; i < this.vertices.Length; i++)
            {
                this.maxHeight = (float) Math.Max(this.vertices[i].Position.Y, (double) this.maxHeight);
            }
        }

        /// <summary>
        /// Rebuilds each vertex from the originals kept in vertices, so repeated bakes do not
        /// compound.
        /// </summary>
        public void BakeSkinnedVertices()
        {
            Vector4[] textureData = new Vector4[this.GetVisColorTexture().Width * this.GetVisColorTexture().Height];
            this.GetVisColorTexture().GetData<Vector4>(textureData);
            SkinnedVertex[] vertexData = new SkinnedVertex[this.vertices.Length];
            List<Color> list = new List<Color>();
            int index = 0;
            while (index < vertexData.Length)
            {
                if (!list.Contains(this.vertices[index].Color))
                {
                    list.Add(this.vertices[index].Color);
                }
                vertexData[index] = this.vertices[index];
                vertexData[index].Position = Vector3.Zero;
                vertexData[index].Normal = Vector3.Zero;
                // VertexIndex is scaled by the texture width to pick a column, e.g. 0.25 with
                // width 400 gives column 100.
                float texel = this.vertices[index].VertexIndex * this.GetVisColorTexture().Width;
                int column = (int) Math.Round((double) texel);
                int colorIndex = 0;
                while (colorIndex < this.GetBlendWeights().Length)
                {
                    // Layer c keeps positions in block 2c and normals in block 2c+1, each block
                    // holding one texel per vertex; e.g. 100 vertices, c = 2, column 7 reads
                    // texels 407 and 507.
                    Vector3 position = this.ToVector3(textureData[(colorIndex * 2 * vertexData.Length) + column]);
                    Vector3 normalSample = this.ToVector3(textureData[((colorIndex * 2) + 1) * vertexData.Length + column]);
                    vertexData[index].Position += this.GetBlendWeights()[colorIndex] * position;
                    vertexData[index].Normal += this.GetBlendWeights()[colorIndex] * normalSample;
                    colorIndex++;
                }
                // The blended normal is used without normalizing.
                Vector3 normal = vertexData[index].Normal;
                Vector4 blendIndices = vertexData[index].BlendIdices.ToVector4();
                Vector4 blendWeight = vertexData[index].BlendWeight;
                // Each of the four blend indices picks a boneVotes entry and pushes the vertex
                // along the normal by vote times weight, e.g. normal (0,1,0), vote 0.1, weight 0.5
                // adds 0.05 to Y; indices must be below skinBoneCount.
                int boneX = (int) Math.Round((double) blendIndices.X);
                float weightX = blendWeight.X;
                vertexData[index].Position += ((normal * this.GetBoneData()[boneX]) * weightX);
                int boneY = (int) Math.Round((double) blendIndices.Y);
                float weightY = blendWeight.Y;
                vertexData[index].Position += ((normal * this.GetBoneData()[boneY]) * weightY);
                int boneZ = (int) Math.Round((double) blendIndices.Z);
                float weightZ = blendWeight.Z;
                vertexData[index].Position += ((normal * this.GetBoneData()[boneZ]) * weightZ);
                int boneW = (int) Math.Round((double) blendIndices.W);
                float weightW = blendWeight.W;
                vertexData[index].Position += ((normal * this.GetBoneData()[boneW]) * weightW);
                index++;
            }
            VertexBuffer vertexBuffer = this.SourceModel.Meshes[0].VertexBuffer;
            // Overwrites the buffer ReadVertices read from, while the array in vertices keeps the
            // original data.
            vertexBuffer.SetData<SkinnedVertex>(vertexData);
        }

        private Vector3 ToVector3(Vector4 value) => 
            new Vector3(value.X, value.Y, value.Z);

        [Serializable]
        public struct SkinnedVertex
        {
            public Vector3 Position;
            public Byte4 BlendIdices;
            public Vector4 BlendWeight;
            public Vector3 Normal;
            public Color Color;
            public float VertexIndex;
        }
    }
}

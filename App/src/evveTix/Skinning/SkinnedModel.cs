/*
 * Builds one reshaped, merged skinned mesh and a matching bone hierarchy for a character from a
 * shared actor model. The constructor picks the named meshes and joins their vertices into one
 * array. It rebases their indices into one 16-bit index list and samples one clamped value per
 * vertex from the supplied texture. It then records each joint's offset from its parent and bakes
 * per-joint scales and displacements into vertex positions and normals. A factory then builds a
 * Character3D whose bones skip transition joints, and BuildVertices maps each vertex's blend
 * indices onto those bones' slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using evveTix;
using evveTix.ModelData;
using evveTix.CharacterAnimation;

namespace evveTix.Skinning {
    public sealed class SkinnedModel : IDisposable {
        readonly ContentManager contentManager;
        readonly ActorModelData actorModelData;

        readonly GraphicsDevice graphicsDevice;

        /// <summary>
        /// Ordered as limbNodesToExtract, which fixes the order of the merged vertex and index
        /// arrays.
        /// </summary>
        readonly SkinnedMeshData[] skinnedMeshes;

        // Posture parameters
        SharpDX.Vector3[] jointOffset;
        /// <summary>
        /// Each joint's offset after reshaping: its parent's scale times the original offset, plus
        /// its displacement. Non-root entries become each bone's DefaultOffset, and the root entry
        /// becomes the T-pose translation.
        /// </summary>
        SharpDX.Vector3[] scaledJointOffset;
        /// <summary>
        /// Joints flagged here get no Bone3D, and vertices weighted to them are bound to their
        /// nearest unflagged ancestor instead.
        /// </summary>
        bool[] jointTransition;
        /// <summary>
        /// Maps each joint index to the value a skinned vertex stores as its bone index. It is the
        /// identity mapping until BuildVertices overwrites it.
        /// </summary>
        int[] jointAlignment;

        readonly ushort[] extractedIndices;
        /// <summary>
        /// Vertex blend indices are relative to this joint, so every lookup into joint-indexed
        /// arrays adds rootIndex.
        /// </summary>
        readonly int rootIndex;
        Character3D character;
        int boneNum;

        /// <summary>
        /// Vertical extent of the reshaped mesh, handed to the character as DefaultHeight.
        /// </summary>
        float modelHeight;
        float modelYMax;
        float modelYMin;

        SkinnedVertexData[] skinnedVertexDatas;
        /// <summary>
        /// One value per merged vertex, clamped to [0, 1], returned by GetVertexMasks.
        /// </summary>
        float[] indirectAlphaValues;
        mj ambientOcclusionSamplingShader;
        int primitiveCount;
        /// <summary>
        /// Bound as PositionMapTexture during sampling. Dispose does not release it.
        /// </summary>
        public readonly Texture2D Texture;

        public static string[] BoneNameGroupOne = {
            StringLookup.cpr(-2113639819),
            StringLookup.cpr(-2113639810),
            StringLookup.cpr(-2113639862),
        };
        public static string[] BoneNameGroupTwo = {
            StringLookup.cpr(-2113639819),
            StringLookup.cpr(-2113639849),
            StringLookup.cpr(-2113639862),
        };
        public static string[] BoneNameGroupThree = {
            StringLookup.cpr(-2113640027),
            StringLookup.cpr(-2113639862),
        };
        public static string[] BoneNameGroupFour = {
            StringLookup.cpr(-2113640027),
        };

        /// <summary>
        /// Only the pinned factory flags these joints as transition joints, through
        /// MarkTransitionJoints.
        /// </summary>
        static string[] LimbNodesAll = {
            StringLookup.cpr(-2113640018),
            StringLookup.cpr(-2113640060),
            StringLookup.cpr(-2113639666),
            StringLookup.cpr(-2113639583),
            StringLookup.cpr(-2113639565),
            StringLookup.cpr(-2113639614),
            StringLookup.cpr(-2113639592),
            StringLookup.cpr(-2113639759),
            StringLookup.cpr(-2113639893),
            StringLookup.cpr(-2113639717),
            StringLookup.cpr(-2113639787),
            StringLookup.cpr(-2113639801),
            StringLookup.cpr(-2113639700),
            StringLookup.cpr(-2113639709),
            StringLookup.cpr(-2113639736),
            StringLookup.cpr(-2113639687),
            StringLookup.cpr(-2113640038),
            StringLookup.cpr(-2113639947),
            StringLookup.cpr(-2113639988),
            StringLookup.cpr(-2113640156),
            StringLookup.cpr(-2113639877),
        };

        /// <summary>
        /// Being protected in a sealed class, it is reached only through the two factories. The
        /// call order matters: the merge allocates skinnedVertexDatas for the sampling step, and
        /// SelectJointsToRotate fills jointOffset and allocates the arrays ApplyCustomTransform
        /// writes.
        /// </summary>
        protected SkinnedModel(ContentManager contentManager, string[] limbNodesToExtract, Texture2D depthTexture) {
            this.contentManager = contentManager;
            actorModelData = Cleanup.gan(contentManager, "Characters/Character");
            this.Texture = depthTexture;

            graphicsDevice = ShaderFactory.idc(contentManager);

            skinnedMeshes = ExtractSkinnedMeshData(actorModelData, limbNodesToExtract);
            // The root is found by name. Its index then serves as the base for every blend index.
            rootIndex = actorModelData.Joints[StringLookup.cpr(-2113639834)].Index;

            extractedIndices = ExtractIndices(skinnedMeshes);

            RecomputeModelBoundingBox();
            CreateCachedVertexDatas(depthTexture);
            SelectJointsToRotate();

            ApplyCustomTransform();
        }

        public ushort[] GetIndices() { return extractedIndices; }
        public Character3D GetCharacter() { return character; }
        public int GetVertexCount() { return skinnedVertexDatas.Length; }
        public float[] GetVertexMasks() { return indirectAlphaValues; }
        public int GetPrimitiveCount() { return primitiveCount; }

        /// <summary>
        /// Flags the LimbNodesAll joints before the character is built, so those joints are folded
        /// into their ancestors.
        /// </summary>
        static public SkinnedModel CreatePinned(ContentManager contentManager, string[] limbNodesToExtract, Texture2D depthTexture) {
            var skinned = new SkinnedModel(contentManager, limbNodesToExtract, depthTexture);
            skinned.MarkTransitionJoints();
            skinned.CreateActorAbstract();

            return skinned;
        }

        /// <summary>
        /// Leaves every transition flag false, so each joint from the root onward becomes its own
        /// bone.
        /// </summary>
        static public SkinnedModel CreateUnpinned(ContentManager contentManager, string[] limbNodesToExtract, Texture2D depthTexture) {
            var skinned = new SkinnedModel(contentManager, limbNodesToExtract, depthTexture);
            skinned.CreateActorAbstract();

            return skinned;
        }

        /// <summary>
        /// Single throws if a name matches no mesh or more than one mesh.
        /// </summary>
        static SkinnedMeshData[] ExtractSkinnedMeshData(ActorModelData actorModelData, string[] nodeNames) {
            return (from nodeName in nodeNames
                                 select actorModelData.Meshes.Single(meshData => meshData.Name == nodeName)).ToArray();
        }

        /// <summary>
        /// Concatenates the index lists, shifting each mesh's indices by the vertices before it.
        /// Example: if mesh A has 100 vertices and both meshes use indices [0,1,2], the result is
        /// [0,1,2,100,101,102].
        /// </summary>
        static ushort[] ExtractIndices(SkinnedMeshData[] skinnedMeshes) {
            var extractedIndices = new ushort[skinnedMeshes.Sum(a => a.Indices.Length)];
            var offsetIndices = 0;
            ushort offsetVertices = 0;

            for (var i = 0; i < skinnedMeshes.Length; i++) {
                var indices = skinnedMeshes[i].Indices;

                for (var j = 0; j < indices.Length; j++) {
                    extractedIndices[offsetIndices + j] = (ushort)(offsetVertices + indices[j]);
                }

                offsetIndices += indices.Length;
                // The running offset is a ushort to match the 16-bit index format. The cast wraps
                // once the vertex total passes 65535.
                offsetVertices = (ushort)(offsetVertices + skinnedMeshes[i].Vertexes.Length);
            }

            return extractedIndices;
        }

        /// <summary>
        /// Sums vertex and primitive counts, then copies every mesh's vertices into one array in
        /// mesh order. That array's indices line up with the output of ExtractIndices.
        /// </summary>
        void RecomputeModelBoundingBox() {
            var vertexCount = 0;
            for (var j = 0; j < skinnedMeshes.Length; j++) {
                vertexCount += skinnedMeshes[j].Vertexes.Length;
                primitiveCount += skinnedMeshes[j].PrimitiveCount;
            }

            skinnedVertexDatas = new SkinnedVertexData[vertexCount];
            var skinnedVertexOffset = 0;
            for (var j = 0; j < skinnedMeshes.Length; j++) {
                for (int k = 0; k < skinnedMeshes[j].Vertexes.Length; k++) {
                    skinnedVertexDatas[skinnedVertexOffset + k] = skinnedMeshes[j].Vertexes[k];
                }
                skinnedVertexOffset += skinnedMeshes[j].Vertexes.Length;
            }

            for (int i = 0; i < skinnedVertexDatas.Length; i++) {
                // This starts from the field's default of 0, so negative Y values never lower it.
                // ApplyCustomTransform later replaces the value with the reshaped extent.
                modelHeight = (float)Math.Max(skinnedVertexDatas[i].Position.Y, modelHeight);
            }
        }

        /// <summary>
        /// Sets up the sampling object with one output element per vertex and binds two samplers
        /// and the texture. It passes it a buffer of per-vertex texture coordinates and reads one
        /// float per vertex back into indirectAlphaValues.
        /// </summary>
        void CreateCachedVertexDatas(Texture2D depthTexture) {
            indirectAlphaValues = new float[skinnedVertexDatas.Length];

            ambientOcclusionSamplingShader = new mj(contentManager, "LightSampleFilterEffect", adk.loa, skinnedVertexDatas.Length, 1);
            ambientOcclusionSamplingShader.wdx().Parameters["DepthClampSampler"].SetResource(graphicsDevice.SamplerStates.PointClamp);
            ambientOcclusionSamplingShader.wdx().Parameters["DepthTextureSampler"].SetResource(graphicsDevice.SamplerStates.LinearWrap);

            // Despite its name, this holds each vertex's texture coordinate, in merged vertex
            // order.
            var positions = skinnedVertexDatas.Select(a => a.TextureCoordinate).ToArray();
            // The buffer is disposed as soon as the readback finishes, because the values are
            // already copied into indirectAlphaValues.
            using (var positionBuffer = Cleanup.gav<SharpDX.Vector2>(graphicsDevice, skinnedVertexDatas.Length, 1, adk.lob, positions, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable)) {
                ambientOcclusionSamplingShader.wdx().Parameters["PositionMapTexture"].SetResource(depthTexture);
                ((SharpDX.Toolkit.Graphics.Texture)ambientOcclusionSamplingShader.__n6c60677f874767f0103a9377(positionBuffer)).GetData(indirectAlphaValues, 0, 0, false);
            }

            for (int i = 0; i < skinnedVertexDatas.Length; i++) {
                // Example: -0.2 becomes 0, 1.3 becomes 1, and 0.4 stays 0.4.
                indirectAlphaValues[i] = Math.Min(1f, Math.Max(0f, indirectAlphaValues[i]));
            }
        }

        /// <summary>
        /// Derives each joint's offset from the absolute bind-pose transforms, not from its local
        /// matrix. It also allocates the per-joint arrays that later steps fill.
        /// </summary>
        void SelectJointsToRotate() {
            var transforms = new Matrix[actorModelData.Joints.Count];
            actorModelData.CopyAbsoluteBoneTransformsTo(transforms);
            jointOffset = new SharpDX.Vector3[actorModelData.Joints.Count];
            jointAlignment = new int[actorModelData.Joints.Count];
            for (var i = 0; i < actorModelData.Joints.Count; i++) {
                SharpDX.Vector3 parentTranslation = SharpDX.Vector3.Zero;
                if (actorModelData.JointsArray[i].Parent != null) {
                    var parentIndex = actorModelData.JointsArray[i].Parent.Index;
                    parentTranslation = transforms[parentIndex].TranslationVector;
                }

                // Example: a parent at (0,1,0) and a joint at (0,1.5,0.1) give an offset of
                // (0,0.5,0.1). A parentless joint keeps its absolute translation.
                jointOffset[i] = transforms[i].TranslationVector - parentTranslation;

                jointAlignment[i] = i;
            }

            scaledJointOffset = new SharpDX.Vector3[actorModelData.Joints.Count];
            jointTransition = new bool[actorModelData.Joints.Count];
        }

        /// <summary>
        /// Flags each LimbNodesAll joint. It must run after SelectJointsToRotate has allocated
        /// jointTransition.
        /// </summary>
        void MarkTransitionJoints() {
            foreach (var nodeName in LimbNodesAll) {
                var joint = actorModelData.Joints[nodeName];
                jointTransition[joint.Index] = true;
            }
        }

        void MarkTransitionBranches() {
            RecurseTransition(actorModelData.Joints["Chest"]);
            RecurseTransition(actorModelData.Joints["L_Sholder"]);
            RecurseTransition(actorModelData.Joints["R_Sholder"]);
            RecurseTransition(actorModelData.Joints["L_Arm_Upper"]);
            RecurseTransition(actorModelData.Joints["R_Arm_Upper"]);
            RecurseTransition(actorModelData.Joints["L_Arm_Lower"]);
            RecurseTransition(actorModelData.Joints["R_Arm_Lower"]);
            RecurseTransition(actorModelData.Joints["Neck"]);
            RecurseTransition(actorModelData.Joints["L_Eye_Root"]);
            RecurseTransition(actorModelData.Joints["R_Eye_Root"]);
        }

        void RecurseTransition(ActorJointData j) {
            jointTransition[j.Index] = true;
            foreach (var child in j.Children) {
                var child_ = child;
                RecurseTransition(child_);
            }
        }

        /// <summary>
        /// Assigns a scale or displacement to chosen joints from the size values and builds a
        /// reshaped absolute transform per joint. It then re-skins every vertex with the matrices
        /// that map the bind pose to the reshaped pose.
        /// </summary>
        void ApplyCustomTransform() {
            var jointScale = new Vector3[actorModelData.Joints.Count];
            var jointDisplacement = new Vector3[actorModelData.Joints.Count];
            for (int i = 0; i < actorModelData.Joints.Count; i++) {
                jointScale[i] = Vector3.One;
                jointDisplacement[i] = Vector3.Zero;
            }

            sg sizes = sg.iho;

            Vector3 firstPairScale = new Vector3(sizes.ihr(), sizes.iht(), sizes.ihx());
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579036)].Index] = firstPairScale;
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579231)].Index] = firstPairScale;

            Vector3 tripleScale = new Vector3(sizes.ihv(), sizes.iht(), sizes.ihx());
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113577075)].Index] = tripleScale;
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113577029)].Index] = tripleScale;
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113577051)].Index] = tripleScale;

            // Moving a joint by offset × (factor − 1) puts it at factor × its offset. Example:
            // factor 1.2 with offset (0,0.1,0) gives displacement (0,0.02,0).
            jointDisplacement[actorModelData.Joints[StringLookup.cpr(-2113639583)].Index] = jointOffset[actorModelData.Joints[StringLookup.cpr(-2113639583)].Index] * (sizes.iid() - 1f);

            // The products are component-wise. Example: factor 1.1 gives (0.1,−0.1,0.4), so an
            // offset of (0.1,0.1,0.1) moves by (0.01,−0.01,0.04).
            Vector3 stretchDirection = (sizes.iif() - 1f) * new Vector3(1f, -1f, 4f);
            jointDisplacement[actorModelData.Joints[StringLookup.cpr(-2113639787)].Index] = jointOffset[actorModelData.Joints[StringLookup.cpr(-2113639787)].Index] * stretchDirection;
            jointDisplacement[actorModelData.Joints[StringLookup.cpr(-2113639801)].Index] = jointOffset[actorModelData.Joints[StringLookup.cpr(-2113639801)].Index] * stretchDirection;

            // Y uses the size value itself rather than value − 1, so the displacement's Y is
            // offset.Y times that value.
            Vector3 lift = new Vector3(0f, sizes.iij(), sizes.iih() - 1f);
            jointDisplacement[actorModelData.Joints[StringLookup.cpr(-2113639700)].Index] = jointOffset[actorModelData.Joints[StringLookup.cpr(-2113639700)].Index] * lift;
            jointDisplacement[actorModelData.Joints[StringLookup.cpr(-2113639709)].Index] = jointOffset[actorModelData.Joints[StringLookup.cpr(-2113639709)].Index] * lift;

            Vector3 rootScale = new Vector3(sizes.ihz(), 1f, sizes.iib());
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113639834)].Index] = rootScale;

            Vector3 secondPairScale = new Vector3(sizes.iin(), sizes.iir(), sizes.iir());
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579020)].Index] = secondPairScale;
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579215)].Index] = secondPairScale;

            Vector3 thirdPairScale = new Vector3(sizes.iip(), sizes.iir(), sizes.iir());
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579068)].Index] = thirdPairScale;
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579263)].Index] = thirdPairScale;

            // With depthFactor at 1, the Z scale equals the X scale for both of the next pairs.
            float depthFactor = 1f;
            Vector3 fourthPairScale = new Vector3(sizes.iix(), sizes.iit(), sizes.iix() * depthFactor);
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579238)].Index] = fourthPairScale;
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579190)].Index] = fourthPairScale;

            Vector3 fifthPairScale = new Vector3(sizes.iix(), sizes.iiv(), sizes.iix() * depthFactor);
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579159)].Index] = fifthPairScale;
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113579175)].Index] = fifthPairScale;

            Vector3 verticalScale = new Vector3(1f, sizes.iil(), 1f);
            jointScale[actorModelData.Joints[StringLookup.cpr(-2113578929)].Index] = verticalScale;

            // These are fixed displacements that do not depend on the size values.
            jointDisplacement[actorModelData.Joints[StringLookup.cpr(-2113578920)].Index] = new Vector3(0.0f, -0.02f, 0.0f);
            jointDisplacement[actorModelData.Joints[StringLookup.cpr(-2113578929)].Index] = new Vector3(0.0f, -0.005f, 0.0f);

            float leg_size_ground = Math.Abs(actorModelData.Joints[StringLookup.cpr(-2113579175)].Offset.Y);

            float spine_size_ground = Math.Abs(actorModelData.Joints[StringLookup.cpr(-2113579355)].Offset.Y);

            // The growth of both lengths under their Y scales. Example: leg 0.8, spine 0.5, iit
            // 1.1, iiv 1.0 gives 0.88 + 0.5 − 1.3 = 0.08, and the root rises by that amount.
            float body_size_increase = leg_size_ground * sizes.iit() + spine_size_ground * sizes.iiv() - (leg_size_ground + spine_size_ground);
            var rootJoint = actorModelData.JointsArray[rootIndex];

            jointDisplacement[rootJoint.Index] = new Vector3(0.0f, body_size_increase, 0.0f);

            var localMatrix = new Matrix[actorModelData.Joints.Count];
            var absoluteTransponse = new Matrix[actorModelData.Joints.Count];
            var localTransformResults = new Matrix[actorModelData.Joints.Count];

            // A parent's entries are read before the child's, so parents must come before children
            // in JointsArray. A later parent would be read as an all-zero matrix.
            for (int i = 0; i < actorModelData.Joints.Count; i++) {
                var bindPoseOffset = Matrix.Translation(jointOffset[i]);

                var newScale = Matrix.Scaling(jointScale[i]) * Matrix.Translation(jointDisplacement[i]) * bindPoseOffset;

                var parentMatrix = Matrix.Identity;
                var parentIR = Matrix.Identity;
                var parentBindPoseScale = SharpDX.Vector3.One;

                var scaleIR = Matrix.Identity;
                if (actorModelData.JointsArray[i].Parent != null) {
                    var parentIndex = actorModelData.JointsArray[i].Parent.Index;
                    parentMatrix = localMatrix[parentIndex];
                    parentIR = absoluteTransponse[parentIndex];
                    parentBindPoseScale = jointScale[parentIndex];
                    // Undoes the parent's scale so it does not compound into the child's own
                    // scale. A zero parent scale component makes this infinite.
                    scaleIR = Matrix.Scaling(SharpDX.Vector3.One / parentBindPoseScale);
                    // For children, the bind offset is stretched by the parent's scale before the
                    // displacement is added, instead of using bindPoseOffset.
                    newScale = Matrix.Scaling(jointScale[i]) * Matrix.Translation(parentBindPoseScale * jointOffset[i] + jointDisplacement[i]);
                }

                // Chains the bind-pose translations in SharpDX row-vector order (child × parent)
                // into the joint's bind-pose absolute transform.
                localMatrix[i] = bindPoseOffset * parentMatrix;
                var localMatrixInv = Matrix.Invert(localMatrix[i]);

                absoluteTransponse[i] = newScale * scaleIR * parentIR;
                // Inverse bind pose times reshaped pose, which maps a bind-pose vertex to its
                // reshaped position.
                localTransformResults[i] = localMatrixInv * absoluteTransponse[i];
                scaledJointOffset[i] = parentBindPoseScale * jointOffset[i] + jointDisplacement[i];
            }

            modelYMax = float.MinValue;
            modelYMin = float.MaxValue;
            for (var i = 0; i < skinnedVertexDatas.Length; i++) {
                var indices = skinnedVertexDatas[i].BlendIndices;
                var weights = (Vector4)skinnedVertexDatas[i].BlendWeight;
                var position = skinnedVertexDatas[i].Position;
                var normal = skinnedVertexDatas[i].Normal;

                // new Matrix() is all zeros, so the sum below is a pure weighted blend of the four
                // joint matrices.
                var posTransform = new Matrix();
                posTransform += weights.X * localTransformResults[indices.X + rootIndex];
                posTransform += weights.Y * localTransformResults[indices.Y + rootIndex];
                posTransform += weights.Z * localTransformResults[indices.Z + rootIndex];
                posTransform += weights.W * localTransformResults[indices.W + rootIndex];

                // TransformCoordinate divides by the resulting w. Weights that do not sum to 1
                // therefore still land near a blended point.
                position = Vector3.TransformCoordinate(position, posTransform);
                normal = Vector3.TransformNormal(normal, posTransform);
                // Re-normalised because scaling and blending change the normal's length.
                normal.Normalize();
                skinnedVertexDatas[i].Position = position;
                skinnedVertexDatas[i].Normal = normal;

                modelYMax = (float)Math.Max(skinnedVertexDatas[i].Position.Y, modelYMax);
                modelYMin = (float)Math.Min(skinnedVertexDatas[i].Position.Y, modelYMin);
            }

            // Example: Y ranging from −0.02 to 1.7 gives a height of 1.72.
            modelHeight = modelYMax - modelYMin;

            // Applied after skinning, so these shifts move only the bones' default offsets, not
            // the baked mesh.
            scaledJointOffset[actorModelData.Joints[StringLookup.cpr(-2113578920)].Index].Y -= 0.05f;
            scaledJointOffset[actorModelData.Joints[StringLookup.cpr(-2113578920)].Index].Z -= 0.02f;
            scaledJointOffset[actorModelData.Joints[StringLookup.cpr(-2113578929)].Index].Y += 0.04f;
            scaledJointOffset[actorModelData.Joints[StringLookup.cpr(-2113578929)].Index].Z += 0.01f;
        }

        /// <summary>
        /// Resolves a joint to a bone slot. Joints at or before the root resolve to 0. Flagged
        /// joints resolve to their parent's result, and other joints use rna() of the bone sharing
        /// their name. It needs character to be built first.
        /// </summary>
        int CreateActorAbstractHierarchy(int index) {
            var data = actorModelData.JointsArray[index];
            if (index <= rootIndex) {
                return 0;
            }
            if (jointTransition[index]) {
                return CreateActorAbstractHierarchy(data.Parent.Index);
            }
            return character.Bones[character.BoneIndex(data.Name)].rna();
        }

        /// <summary>
        /// Recomputes the joint-to-bone mapping on every call, then converts each vertex.
        /// </summary>
        public ast[] BuildVertices() {

            for (int i = 0; i < actorModelData.Joints.Count; i++) {
                jointAlignment[i] = CreateActorAbstractHierarchy(i);
            }

            var vertexDatas = new ast[skinnedVertexDatas.Length];
            for (int i = 0; i < vertexDatas.Length; i++) {
                vertexDatas[i] = ConvertToActorAbstractVertex(skinnedVertexDatas[i]);
                // Stores the vertex's own position in the merged array.
                vertexDatas[i].qfl = i;
            }

            return vertexDatas;
        }

        ast ConvertToActorAbstractVertex(SkinnedVertexData vertex) {
            var aaVertex = new ast {
                qff = vertex.Position,
                qfg = vertex.Normal,
                qfj = vertex.TextureCoordinate,

                qfi = vertex.BlendWeight,
                qfh = UpdateBoneIndex(vertex.BlendIndices),
            };

            return aaVertex;
        }

        /// <summary>
        /// Half stores integers exactly only up to 2048, so bone slot values are kept within that
        /// range.
        /// </summary>
        Half4 UpdateBoneIndex(SharpDX.Int4 indices) {
            var result = new Half4();

            result.X = (Half)jointAlignment[rootIndex + indices.X];
            result.Y = (Half)jointAlignment[rootIndex + indices.Y];
            result.Z = (Half)jointAlignment[rootIndex + indices.Z];
            result.W = (Half)jointAlignment[rootIndex + indices.W];


            return result;
        }

        /// <summary>
        /// Builds one Bone3D for each unflagged joint from the root onward, named after the joint,
        /// and gives every bone an identity T-pose rotation. It then links each bone under the bone
        /// of its parent joint.
        /// </summary>
        void CreateActorAbstract() {
            var bones = new List<Tuple<ActorJointData, Bone3D>>();
            character = new Character3D();
            character.DefaultHeight = modelHeight;
            for (int i = 0; i < actorModelData.Joints.Count; i++) {
                // Joints before the root and flagged joints get no bone, which matches
                // CreateActorAbstractHierarchy.
                if (i >= rootIndex && !jointTransition[i]) {
                    var joint = actorModelData.JointsArray[i];

                    string bone_name;
                    bone_name = joint.Name;
                    // Only the very first bone is eligible for the rename, and only when it comes
                    // from the root-named joint.
                    if (character.Bones.Count == 0) {
                        if (bone_name == StringLookup.cpr(-2113639834)) {
                            bone_name = ago.mni;
                        }
                    }

                    var bone = new Bone3D(character, bone_name);
                    character.AddBone(bone);
                    // The root bone has no DefaultOffset. Its offset becomes the T-pose
                    // translation instead.
                    if (i > rootIndex) {
                        bone.DefaultOffset = scaledJointOffset[i];
                    }

                    bones.Add(Tuple.Create(joint, bone));
                }
            }
            boneNum = character.Bones.Count;
            character.TPose = new Pose3D(boneNum);
            var ic = scaledJointOffset[rootIndex];
            character.TPose.Translation = ic;

            for (int i = 0; i < boneNum; i++) {
                var bone = character.Bones[i];
                character.TPose.Rotations[i] = SharpDX.Quaternion.Identity;
                bone.RotationInBindPose = character.TPose.Rotations[i];

                bone.rmz.aegs(character.TPose.Rotations[i]);
                // bones[i] pairs with character.Bones[i] by position, because each AddBone call
                // above is matched by one bones.Add. Bone 0 is the root and has no parent to
                // attach to.
                if (i > 0) {
                    var childJoint = bones[i].Item1;

                    // Single throws if the parent joint has no bone, for example when the parent
                    // is flagged or comes before the root.
                    Bone3D data = bones.Single(x => x.Item1 == childJoint.Parent).Item2;
                    data.AddChild(bone);
                }
            }
            character.Root = character.Bones[0];
            // The current pose starts as a clone of the T-pose, so changing it leaves the T-pose
            // as it was.
            character.CurrentPose = character.TPose.Clone();

            character.InitDefaultCharacter();

        }

        /// <summary>
        /// Releases only the sampling object. The texture and content belong to the caller.
        /// </summary>
        public void Dispose() {
            if (ambientOcclusionSamplingShader != null) {
                ambientOcclusionSamplingShader.Dispose();
            }
        }

        struct PendingVertex {
            public SharpDX.Vector3 Position;
            public SharpDX.Half4 BlendIndices;
            public SharpDX.Vector4 BlendWeight;
            public SharpDX.Vector3 Normal;
            public SharpDX.Vector2 TextureCoordinate;
            public SharpDX.Color Color;
            public float LayerIndex;

            public ast ToVertexData() {
                var aaVertex = new ast {
                    qff = Position,
                    qfg = Normal,
                    qfh = BlendIndices,
                    qfi = (SharpDX.Half4)BlendWeight,
                    qfk = Color,
                    qfj = TextureCoordinate,
                    qfl = LayerIndex,
                };
                return aaVertex;
            }
        }
    }
}

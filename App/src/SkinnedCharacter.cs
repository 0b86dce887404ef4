/*
 * Loads an actor model, merges the chosen meshes into one vertex and index set, and reshapes it
 * into a fixed body shape whose skinned positions are baked straight into the vertices. The
 * constructor's steps run in a fixed order: the vertices are merged first, then a GPU pass samples
 * the bone weight texture at each vertex's UV to get a per-vertex mask, then joint rest offsets
 * are taken and the body reshaping is applied. A factory then builds the Character3D bone tree
 * from the reshaped offsets, optionally leaving out a fixed joint list. BuildRenderVertices needs
 * that tree, and Dispose releases the GPU pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using evveTix.CharacterAnimation;
using evveTix.ModelData;

public sealed class SkinnedCharacter : IDisposable
{
  /// <summary>
  /// Joint name groups resolved from the resource table when the type initializes; JointSetTwo
  /// shares its first and last names with JointSetOne and differs only in the middle one.
  /// </summary>
  public static string[] JointSetOne = new string[3]
  {
    ResourceStrings4.GetString(-194603919),
    ResourceStrings4.GetString(-194603892),
    ResourceStrings4.GetString(-194603880)
  };
  public static string[] JointSetTwo = new string[3]
  {
    ResourceStrings4.GetString(-194603919),
    ResourceStrings4.GetString(-194603885),
    ResourceStrings4.GetString(-194603880)
  };
  public static string[] JointSetThree = new string[2]
  {
    ResourceStrings4.GetString(-194603871),
    ResourceStrings4.GetString(-194603880)
  };
  public static string[] JointSetFour = new string[1]
  {
    ResourceStrings4.GetString(-194603871)
  };
  private readonly ContentManager content;
  private readonly ActorModelData model;
  private readonly GraphicsDevice graphicsDevice;
  private readonly SkinnedMeshData[] meshes;
  /// <summary>
  /// Rest offset of each joint from its parent, indexed like model.JointsArray and filled by
  /// BuildRestPose.
  /// </summary>
  private SharpDX.Vector3[] joints;
  /// <summary>
  /// Per-joint offset after reshaping (the parent-scaled rest offset plus the extra translation);
  /// it becomes each bone's DefaultOffset, and the root's entry becomes the T-pose translation.
  /// </summary>
  private SharpDX.Vector3[] offsets;
  /// <summary>
  /// True for joints left out of the bone tree; only BuildIgnoreAnimation sets entries, so a
  /// character made by Create keeps every joint from the root onward.
  /// </summary>
  private bool[] ignoreAnimation;
  /// <summary>
  /// Starts as the identity map from joint index to joint index, then BuildRenderVertices rewrites
  /// each entry to a bone depth, and those values are what go into the render vertices.
  /// </summary>
  private int[] customTreeSearchMap;
  private readonly ushort[] indices;
  /// <summary>
  /// Joint index of the model root; mesh blend indices count from this joint, so every lookup of
  /// joint data from a blend index adds it.
  /// </summary>
  private readonly int modelRootId;
  private Character3D baker;
  private int boneCount;
  /// <summary>
  /// First holds the highest raw vertex Y (never below zero, because it starts at zero), then
  /// BuildBody replaces it with the reshaped vertical span.
  /// </summary>
  private float characterHeight = 0.0f;
  private float minVertexHeight = 0.0f;
  private float maxVertexHeight = 0.0f;
  private SkinnedVertexData[] vertexes;
  private float[] confidences;
  private TexturePostProcessor depthGenerator;
  private int primitiveCount;
  public readonly Texture2D SourceTexture;
  /// <summary>
  /// Joints that CreateWithFixedJoints marks as ignored; several of them also get extra
  /// translations in BuildBody, and those still shape the mesh.
  /// </summary>
  private static string[] unselectableJoints = new string[21]
  {
    ResourceStrings4.GetString(-194603844),
    ResourceStrings4.GetString(-194603838),
    ResourceStrings4.GetString(-194603684),
    ResourceStrings4.GetString(-194603667),
    ResourceStrings4.GetString(-194603649),
    ResourceStrings4.GetString(-194603648),
    ResourceStrings4.GetString(-194603626),
    ResourceStrings4.GetString(-194603587),
    ResourceStrings4.GetString(-194603993),
    ResourceStrings4.GetString(-194604009),
    ResourceStrings4.GetString(-194603567),
    ResourceStrings4.GetString(-194603581),
    ResourceStrings4.GetString(-194603526),
    ResourceStrings4.GetString(-194603537),
    ResourceStrings4.GetString(-194604026),
    ResourceStrings4.GetString(-194603531),
    ResourceStrings4.GetString(-194603800),
    ResourceStrings4.GetString(-194603791),
    ResourceStrings4.GetString(-194603238),
    ResourceStrings4.GetString(-194603230),
    ResourceStrings4.GetString(-194603977)
  };

  /// <summary>
  /// Each step reads what the previous one built: vertex confidence and body reshaping need the
  /// merged vertices, and BuildBody needs the joints and offsets arrays made by BuildRestPose.
  /// </summary>
  protected SkinnedCharacter(
    ContentManager content,
    string[] meshNames,
    Texture2D boneWeightMap)
  {
    this.content = content;
    this.model = GraphicsExtensions.LoadActorModel(content, ResourceStrings4.GetString(-194603944));
    this.SourceTexture = boneWeightMap;
    this.graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(content);
    this.meshes = SkinnedCharacter.GetMeshes(this.model, meshNames);
    // The same root joint name is later matched in InitDefaultCharacter to rename the first bone.
    this.modelRootId = this.model.Joints[ResourceStrings4.GetString(-194603932)].Index;
    this.indices = SkinnedCharacter.GetIndices(this.meshes);
    this.BuildVertexData();
    this.BuildVertexConfidence(boneWeightMap);
    this.BuildRestPose();
    this.BuildBody();
  }

  public ushort[] GetIndices() => this.indices;

  public Character3D GetCharacter() => this.baker;

  public int GetVertexCount() => this.vertexes.Length;

  public float[] GetVertexMasks() => this.confidences;

  public int GetPrimitiveCount() => this.primitiveCount;

  /// <summary>
  /// Ignored joints are marked before the bone tree is built, so those joints never become bones.
  /// </summary>
  public static SkinnedCharacter CreateWithFixedJoints(
    ContentManager content,
    string[] meshNames,
    Texture2D boneWeightMap)
  {
    SkinnedCharacter skinnedCharacter = new SkinnedCharacter(content, meshNames, boneWeightMap);
    skinnedCharacter.BuildIgnoreAnimation();
    skinnedCharacter.InitDefaultCharacter();
    return skinnedCharacter;
  }

  /// <summary>
  /// Without BuildIgnoreAnimation, every joint from the root index onward becomes a bone.
  /// </summary>
  public static SkinnedCharacter Create(
    ContentManager content,
    string[] meshNames,
    Texture2D boneWeightMap)
  {
    SkinnedCharacter skinnedCharacter = new SkinnedCharacter(content, meshNames, boneWeightMap);
    skinnedCharacter.InitDefaultCharacter();
    return skinnedCharacter;
  }

  private static SkinnedMeshData[] GetMeshes(
    ActorModelData model,
    string[] includedMeshNames)
  {
    // Single throws if zero or several meshes carry a name; the result follows the order of
    // includedMeshNames, and that order fixes the merged vertex and index layout.
    return includedMeshNames.Select<string, SkinnedMeshData>(m => model.Meshes.Single<SkinnedMeshData>(j => j.Name == m)).ToArray<SkinnedMeshData>();
  }

  /// <summary>
  /// Concatenates all index buffers, rebasing each mesh's indices by the number of vertices in the
  /// meshes before it, in the same order BuildVertexData copies vertices. For example, if the first
  /// mesh has 100 vertices, index 5 of the second mesh becomes 105.
  /// </summary>
  private static ushort[] GetIndices(SkinnedMeshData[] meshes)
  {
    ushort[] finalIndices = new ushort[meshes.Sum<SkinnedMeshData>(m => m.Indices.Length)];
    int indexOffset = 0;
    ushort vertexOffset = 0;
    for (int index = 0; index < meshes.Length; ++index)
    {
      ushort[] meshIndices = meshes[index].Indices;
      for (int index1 = 0; index1 < meshIndices.Length; ++index1)
        finalIndices[indexOffset + index1] = (ushort) (vertexOffset + meshIndices[index1]);
      indexOffset += meshIndices.Length;
      vertexOffset += (ushort) meshes[index].Vertexes.Length;
    }
    return finalIndices;
  }

  /// <summary>
  /// Counts vertices and primitives over all meshes, then copies each mesh's vertices back to back
  /// into one array.
  /// </summary>
  private void BuildVertexData()
  {
    int length = 0;
    for (int index = 0; index < this.meshes.Length; ++index)
    {
      length += this.meshes[index].Vertexes.Length;
      this.primitiveCount += this.meshes[index].PrimitiveCount;
    }
    this.vertexes = new SkinnedVertexData[length];
    int destinationIndex = 0;
    for (int index = 0; index < this.meshes.Length; ++index)
    {
      Array.Copy(this.meshes[index].Vertexes, 0, this.vertexes, destinationIndex, this.meshes[index].Vertexes.Length);
      destinationIndex += this.meshes[index].Vertexes.Length;
    }
    for (int index = 0; index < this.vertexes.Length; ++index)
      this.characterHeight = (float) Math.Max(vertexes[index].Position.Y, (double) this.characterHeight);
  }

  /// <summary>
  /// Packs every vertex's UV into a one-row Rg32Float texture, as wide as the vertex count, and
  /// runs the post-processing effect on it with the bone weight map bound. It then reads back one
  /// R32Float value per vertex and clamps each value to the range 0 to 1, so -0.2 becomes 0 and 1.3
  /// becomes 1.
  /// </summary>
  private void BuildVertexConfidence(Texture2D boneWeightMap)
  {
    this.confidences = new float[this.vertexes.Length];
    // The post-processor is kept in a field so that Dispose can release it; the UV texture below
    // is released as soon as its values have been read back.
    this.depthGenerator = new TexturePostProcessor(this.content, ResourceStrings4.GetString(-194603190), PixelFormats2.R32Float, this.vertexes.Length, 1);
    this.depthGenerator.GetEffect().Parameters[ResourceStrings4.GetString(-194524245)].SetResource<SamplerState>(this.graphicsDevice.SamplerStates.PointClamp);
    this.depthGenerator.GetEffect().Parameters[ResourceStrings4.GetString(-194603169)].SetResource<SamplerState>(this.graphicsDevice.SamplerStates.LinearWrap);
    using (Texture2D texture2D = GraphicsExtensions.CreateTextureFromData<SharpDX.Vector2>(this.graphicsDevice, this.vertexes.Length, 1, PixelFormats2.Rg32Float, this.vertexes.Select<SkinnedVertexData, SharpDX.Vector2>(vi => vi.TextureCoordinate).ToArray<SharpDX.Vector2>(), TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable))
    {
      this.depthGenerator.GetEffect().Parameters[ResourceStrings4.GetString(-194602368)].SetResource<Texture2D>(boneWeightMap);
      this.depthGenerator.Draw(texture2D).GetData<float>(this.confidences, 0, 0, false);
    }
    for (int index = 0; index < this.vertexes.Length; ++index)
      this.confidences[index] = (float) Math.Min(1.0, Math.Max(0.0, this.confidences[index]));
  }

  /// <summary>
  /// Each joint's rest offset is its absolute translation minus its parent's. For example, a parent
  /// at (0,1,0) and a child at (0,1.5,0.1) give the child (0,0.5,0.1). A joint with no parent keeps
  /// its absolute translation.
  /// </summary>
  private void BuildRestPose()
  {
    SharpDX.Matrix[] absoluteTransforms = new SharpDX.Matrix[this.model.Joints.Count];
    this.model.CopyAbsoluteBoneTransformsTo(absoluteTransforms);
    this.joints = new SharpDX.Vector3[this.model.Joints.Count];
    this.customTreeSearchMap = new int[this.model.Joints.Count];
    for (int index = 0; index < this.model.Joints.Count; ++index)
    {
      SharpDX.Vector3 vector3 = SharpDX.Vector3.Zero;
      if (this.model.JointsArray[index].Parent != null)
      {
        int index1 = this.model.JointsArray[index].Parent.Index;
        vector3 = absoluteTransforms[index1].TranslationVector;
      }
      this.joints[index] = absoluteTransforms[index].TranslationVector - vector3;
      this.customTreeSearchMap[index] = index;
    }
    // Allocated here so their entries start at zero vectors and false, which InitDefaultCharacter
    // reads when no joints are marked.
    this.offsets = new SharpDX.Vector3[this.model.Joints.Count];
    this.ignoreAnimation = new bool[this.model.Joints.Count];
  }

  private void BuildIgnoreAnimation()
  {
    for (int index = 0; index < SkinnedCharacter.unselectableJoints.Length; ++index)
    {
      ActorJointData joint = this.model.Joints[SkinnedCharacter.unselectableJoints[index]];
      this.ignoreAnimation[joint.Index] = true;
    }
  }

  /// <summary>
  /// Starts every joint at unit scale and zero translation, overrides chosen joints with values
  /// from BodyShape.Stretched, builds a reshaped transform for each joint, and then skins every
  /// vertex into the new shape.
  /// </summary>
  private void BuildBody()
  {
    SharpDX.Vector3[] scales = new SharpDX.Vector3[this.model.Joints.Count];
    SharpDX.Vector3[] translations = new SharpDX.Vector3[this.model.Joints.Count];
    for (int index = 0; index < this.model.Joints.Count; ++index)
    {
      scales[index] = SharpDX.Vector3.One;
      translations[index] = SharpDX.Vector3.Zero;
    }
    BodyShape shape = BodyShape.Stretched;
    SharpDX.Vector3 vector3_1 = new SharpDX.Vector3(shape.GetBoneScale01(), shape.GetBoneScale02(), shape.GetBoneScale04());
    scales[this.model.Joints[ResourceStrings4.GetString(-194548306)].Index] = vector3_1;
    scales[this.model.Joints[ResourceStrings4.GetString(-194548247)].Index] = vector3_1;
    SharpDX.Vector3 vector3_2 = new SharpDX.Vector3(shape.GetBoneScale03(), shape.GetBoneScale02(), shape.GetBoneScale04());
    scales[this.model.Joints[ResourceStrings4.GetString(-194554467)].Index] = vector3_2;
    scales[this.model.Joints[ResourceStrings4.GetString(-194554485)].Index] = vector3_2;
    scales[this.model.Joints[ResourceStrings4.GetString(-194554523)].Index] = vector3_2;
    // The translation is a fraction of the joint's own rest offset. If GetBoneScale07 returned
    // 1.1, the joint would move 0.1 of its offset further along the same direction.
    translations[this.model.Joints[ResourceStrings4.GetString(-194603667)].Index] = this.joints[this.model.Joints[ResourceStrings4.GetString(-194603667)].Index] * (shape.GetBoneScale07() - 1f);
    // SharpDX multiplies Vector3 by Vector3 per component. A scale of 1.1 gives (0.1,-0.1,0.4), so
    // the joint moves out in X, down in Y and four times as far in Z, relative to its offset.
    SharpDX.Vector3 vector3_3 = (shape.GetBoneScale08() - 1f) * new SharpDX.Vector3(1f, -1f, 4f);
    translations[this.model.Joints[ResourceStrings4.GetString(-194603567)].Index] = this.joints[this.model.Joints[ResourceStrings4.GetString(-194603567)].Index] * vector3_3;
    translations[this.model.Joints[ResourceStrings4.GetString(-194603581)].Index] = this.joints[this.model.Joints[ResourceStrings4.GetString(-194603581)].Index] * vector3_3;
    // Here Y uses GetBoneScale10 in full, not minus one, while Z uses GetBoneScale09 minus one.
    SharpDX.Vector3 vector3_4 = new SharpDX.Vector3(0.0f, shape.GetBoneScale10(), shape.GetBoneScale09() - 1f);
    translations[this.model.Joints[ResourceStrings4.GetString(-194603526)].Index] = this.joints[this.model.Joints[ResourceStrings4.GetString(-194603526)].Index] * vector3_4;
    translations[this.model.Joints[ResourceStrings4.GetString(-194603537)].Index] = this.joints[this.model.Joints[ResourceStrings4.GetString(-194603537)].Index] * vector3_4;
    scales[this.model.Joints[ResourceStrings4.GetString(-194603932)].Index] = new SharpDX.Vector3(shape.GetBoneScale05(), 1f, shape.GetBoneScale06());
    SharpDX.Vector3 vector3_5 = new SharpDX.Vector3(shape.GetBoneScale12(), shape.GetBoneScale14(), shape.GetBoneScale14());
    scales[this.model.Joints[ResourceStrings4.GetString(-194548290)].Index] = vector3_5;
    scales[this.model.Joints[ResourceStrings4.GetString(-194548231)].Index] = vector3_5;
    SharpDX.Vector3 vector3_6 = new SharpDX.Vector3(shape.GetBoneScale13(), shape.GetBoneScale14(), shape.GetBoneScale14());
    scales[this.model.Joints[ResourceStrings4.GetString(-194548274)].Index] = vector3_6;
    scales[this.model.Joints[ResourceStrings4.GetString(-194548727)].Index] = vector3_6;
    // A depthFactor of 1 keeps the depth scale equal to the width scale.
    float depthFactor = 1f;
    SharpDX.Vector3 vector3_7 = new SharpDX.Vector3(shape.GetBoneScale17(), shape.GetBoneScale15(), shape.GetBoneScale17() * depthFactor);
    scales[this.model.Joints[ResourceStrings4.GetString(-194548716)].Index] = vector3_7;
    scales[this.model.Joints[ResourceStrings4.GetString(-194548668)].Index] = vector3_7;
    SharpDX.Vector3 vector3_8 = new SharpDX.Vector3(shape.GetBoneScale17(), shape.GetBoneScale16(), shape.GetBoneScale17() * depthFactor);
    scales[this.model.Joints[ResourceStrings4.GetString(-194548703)].Index] = vector3_8;
    scales[this.model.Joints[ResourceStrings4.GetString(-194548655)].Index] = vector3_8;
    scales[this.model.Joints[ResourceStrings4.GetString(-194554529)].Index] = new SharpDX.Vector3(1f, shape.GetBoneScale11(), 1f);
    translations[this.model.Joints[ResourceStrings4.GetString(-194554518)].Index] = new SharpDX.Vector3(0.0f, -0.02f, 0.0f);
    translations[this.model.Joints[ResourceStrings4.GetString(-194554529)].Index] = new SharpDX.Vector3(0.0f, -0.005f, 0.0f);
    // The root is raised by how much the two scaled lengths exceed their rest lengths. For
    // example, lengths 0.4 and 0.45 with scales 1.1 and 1.05 give 0.44 + 0.4725 - 0.85 = 0.0625.
    float lowerLength = Math.Abs(this.model.Joints[ResourceStrings4.GetString(-194548655)].Offset.Y);
    float upperLength = Math.Abs(this.model.Joints[ResourceStrings4.GetString(-194548627)].Offset.Y);
    float lift = lowerLength * shape.GetBoneScale15() + upperLength * shape.GetBoneScale16() - (lowerLength + upperLength);
    ActorJointData rootJoint = this.model.JointsArray[this.modelRootId];
    translations[rootJoint.Index] = new SharpDX.Vector3(0.0f, lift, 0.0f);
    SharpDX.Matrix[] restTransforms = new SharpDX.Matrix[this.model.Joints.Count];
    SharpDX.Matrix[] posedTransforms = new SharpDX.Matrix[this.model.Joints.Count];
    SharpDX.Matrix[] bindPoseTransforms = new SharpDX.Matrix[this.model.Joints.Count];
    // This loop expects every parent's index to be lower than its child's, because a child reads
    // its parent's rest and posed matrices; a later parent would still be a zero matrix here.
    for (int index = 0; index < this.model.Joints.Count; ++index)
    {
      SharpDX.Matrix matrix2 = SharpDX.Matrix.Translation(this.joints[index]);
      // For a joint with no parent this is its final local transform; a child rebuilds it below
      // with its offset scaled by the parent's scale.
      SharpDX.Matrix matrix3 = SharpDX.Matrix.Scaling(scales[index]) * SharpDX.Matrix.Translation(translations[index]) * matrix2;
      SharpDX.Matrix matrix4 = SharpDX.Matrix.Identity;
      SharpDX.Matrix matrix5 = SharpDX.Matrix.Identity;
      SharpDX.Vector3 one = SharpDX.Vector3.One;
      SharpDX.Matrix matrix6 = SharpDX.Matrix.Identity;
      if (this.model.JointsArray[index].Parent != null)
      {
        int index1 = this.model.JointsArray[index].Parent.Index;
        matrix4 = restTransforms[index1];
        matrix5 = posedTransforms[index1];
        one = scales[index1];
        // The parent's scale is undone for the child, so the child's own scale does not stack on
        // the parent's. The parent's scale carries through only in the child's scaled offset.
        matrix6 = SharpDX.Matrix.Scaling(SharpDX.Vector3.One / one);
        matrix3 = SharpDX.Matrix.Scaling(scales[index]) * SharpDX.Matrix.Translation(one * this.joints[index] + translations[index]);
      }
      // The rest transforms follow SharpDX row-vector order (local first, then parent), giving
      // each joint's unreshaped placement in model space.
      restTransforms[index] = matrix2 * matrix4;
      SharpDX.Matrix matrix7 = SharpDX.Matrix.Invert(restTransforms[index]);
      posedTransforms[index] = matrix3 * matrix6 * matrix5;
      // The inverse rest transform times the posed transform maps a point from the original model
      // space to its reshaped position.
      bindPoseTransforms[index] = matrix7 * posedTransforms[index];
      // This is the same offset the child's local translation used, so bone DefaultOffsets match
      // the reshaped mesh. A parentless joint keeps a factor of one, so its offset is its rest
      // offset plus its translation.
      this.offsets[index] = one * this.joints[index] + translations[index];
    }
    // The extremes start at opposite infinities, so the first vertex sets both values.
    this.maxVertexHeight = float.MinValue;
    this.minVertexHeight = float.MaxValue;
    for (int index = 0; index < this.vertexes.Length; ++index)
    {
      SharpDX.Int4 blendIndices = this.vertexes[index].BlendIndices;
      SharpDX.Vector4 blendWeight = (SharpDX.Vector4) this.vertexes[index].BlendWeight;
      SharpDX.Vector3 position = this.vertexes[index].Position;
      SharpDX.Vector3 normal = this.vertexes[index].Normal;
      // Linear blend skinning: the four bind-pose matrices are summed, weighted by the vertex's
      // blend weights. The blend indices count from the root joint, so modelRootId is added to
      // each one.
      SharpDX.Matrix m = new SharpDX.Matrix();
      m += blendWeight.X * bindPoseTransforms[blendIndices.X + this.modelRootId];
      m += blendWeight.Y * bindPoseTransforms[blendIndices.Y + this.modelRootId];
      m += blendWeight.Z * bindPoseTransforms[blendIndices.Z + this.modelRootId];
      m += blendWeight.W * bindPoseTransforms[blendIndices.W + this.modelRootId];
      SharpDX.Vector3 vector3_9 = SharpDX.Vector3.TransformCoordinate(position, m);
      SharpDX.Vector3 vector3_10 = SharpDX.Vector3.TransformNormal(normal, m);
      // Non-uniform scaling changes a normal's length, so it is normalized again.
      vector3_10.Normalize();
      this.vertexes[index].Position = vector3_9;
      this.vertexes[index].Normal = vector3_10;
      this.maxVertexHeight = (float) Math.Max(vertexes[index].Position.Y, (double) this.maxVertexHeight);
      this.minVertexHeight = (float) Math.Min(vertexes[index].Position.Y, (double) this.minVertexHeight);
    }
    this.characterHeight = this.maxVertexHeight - this.minVertexHeight;
    // These offset changes come after the vertices were skinned, so they move only the bones'
    // DefaultOffsets and not the baked mesh.
    this.offsets[this.model.Joints[ResourceStrings4.GetString(-194554518)].Index].Y -= 0.05f;
    this.offsets[this.model.Joints[ResourceStrings4.GetString(-194554518)].Index].Z -= 0.02f;
    this.offsets[this.model.Joints[ResourceStrings4.GetString(-194554529)].Index].Y += 0.04f;
    this.offsets[this.model.Joints[ResourceStrings4.GetString(-194554529)].Index].Z += 0.01f;
  }

  /// <summary>
  /// Returns 0 for the root and any earlier joint. An ignored joint takes the value of its nearest
  /// ancestor that is not ignored, and any other joint takes the depth of its Character3D bone, so
  /// the bone tree must be built first. For example, an ignored joint under a bone of depth 3
  /// returns 3.
  /// </summary>
  private int GetCustomBoneTreeSearchReferenceBone(int index)
  {
    ActorJointData joint = this.model.JointsArray[index];
    if (index <= this.modelRootId)
      return 0;
    return this.ignoreAnimation[index] ? this.GetCustomBoneTreeSearchReferenceBone(joint.Parent.Index) : this.baker.Bones[this.baker.BoneIndex(joint.Name)].GetDepth();
  }

  /// <summary>
  /// Rebuilds the joint-to-depth map on every call, then converts each vertex; Size carries the
  /// vertex's position in the array.
  /// </summary>
  public VertexData[] BuildRenderVertices()
  {
    for (int index = 0; index < this.model.Joints.Count; ++index)
      this.customTreeSearchMap[index] = this.GetCustomBoneTreeSearchReferenceBone(index);
    VertexData[] vertexDataArray = new VertexData[this.vertexes.Length];
    for (int index = 0; index < vertexDataArray.Length; ++index)
    {
      vertexDataArray[index] = this.GetRenderVertex(this.vertexes[index]);
      vertexDataArray[index].Size = index;
    }
    return vertexDataArray;
  }

  /// <summary>
  /// The vertex fields are reused to carry skinning data: Binormal holds the blend weights and
  /// Tangent holds the mapped bone depths.
  /// </summary>
  private VertexData GetRenderVertex(SkinnedVertexData v) => new VertexData()
  {
    Position = v.Position,
    Normal = v.Normal,
    TexCoord = v.TextureCoordinate,
    Binormal = v.BlendWeight,
    Tangent = this.GetCustomBoneIndexes(v.BlendIndices)
  };

  /// <summary>
  /// Each blend index is offset by the root index and mapped to a bone depth; Half holds whole
  /// numbers exactly up to 2048, so depths below that keep their value.
  /// </summary>
  private SharpDX.Half4 GetCustomBoneIndexes(SharpDX.Int4 normalBoneIndexes)
  {
    return new SharpDX.Half4()
    {
      X = (SharpDX.Half)this.customTreeSearchMap[this.modelRootId + normalBoneIndexes.X],
      Y = (SharpDX.Half)this.customTreeSearchMap[this.modelRootId + normalBoneIndexes.Y],
      Z = (SharpDX.Half)this.customTreeSearchMap[this.modelRootId + normalBoneIndexes.Z],
      W = (SharpDX.Half)this.customTreeSearchMap[this.modelRootId + normalBoneIndexes.W]
    };
  }

  /// <summary>
  /// Adds one bone for each joint from the root onward that is not ignored, in joint index order,
  /// with all rotations at identity. It then links each bone to its parent's bone, sets the first
  /// bone as the tree root and starts the current pose from the T-pose.
  /// </summary>
  private void InitDefaultCharacter()
  {
    List<Tuple<ActorJointData, Bone3D>> tupleList = new List<Tuple<ActorJointData, Bone3D>>();
    this.baker = new Character3D();
    this.baker.DefaultHeight = this.characterHeight;
    for (int index = 0; index < this.model.Joints.Count; ++index)
    {
      if (index >= this.modelRootId && !this.ignoreAnimation[index])
      {
        ActorJointData actorJointData = this.model.JointsArray[index];
        string name = actorJointData.Name;
        // Only the first bone is renamed, and only when it carries the root joint's name.
        if (this.baker.Bones.Count == 0 && name == ResourceStrings4.GetString(-194603932))
          name = BoneNames.LookupKey01;
        Bone3D bone3D = new Bone3D(this.baker, name);
        this.baker.AddBone(bone3D);
        // The root bone gets no DefaultOffset; its offset becomes the T-pose translation instead.
        if (index > this.modelRootId)
          bone3D.DefaultOffset = this.offsets[index];
        // tupleList grows in step with AddBone, so entry i is read as the joint behind bone i.
        tupleList.Add(Tuple.Create<ActorJointData, Bone3D>(actorJointData, bone3D));
      }
    }
    this.boneCount = this.baker.Bones.Count;
    this.baker.TPose = new Pose3D(this.boneCount);
    this.baker.TPose.Translation = this.offsets[this.modelRootId];
    for (int index1 = 0; index1 < this.boneCount; ++index1)
    {
      Bone3D bone = this.baker.Bones[index1];
      this.baker.TPose.Rotations[index1] = SharpDX.Quaternion.Identity;
      bone.RotationInBindPose = this.baker.TPose.Rotations[index1];
      bone.Joint.SetAxisRotation(this.baker.TPose.Rotations[index1]);
      if (index1 > 0)
      {
        ActorJointData jointData = tupleList[index1].Item1;
        // Single needs exactly one entry for the parent joint, so every bone's parent joint must
        // also have been added as a bone.
        tupleList.Single<Tuple<ActorJointData, Bone3D>>(j => j.Item1 == jointData.Parent).Item2.AddChild(bone);
      }
    }
    this.baker.Root = this.baker.Bones[0];
    this.baker.CurrentPose = this.baker.TPose.Clone();
    this.baker.InitDefaultCharacter();
  }

  /// <summary>
  /// Only the post-processor is released; the bone weight texture passed in is not disposed here,
  /// so the caller still owns it.
  /// </summary>
  public void Dispose()
  {
    if (this.depthGenerator == null)
      return;
    this.depthGenerator.Dispose();
  }

  /// <summary>
  /// Holds one vertex with bone indices and weights; ToVertex stores them in Tangent and Binormal
  /// as GetRenderVertex does, with the weights converted to Half4 and the vertex index in Size.
  /// </summary>
  private struct PackedVertex
  {
    public SharpDX.Vector3 Position;
    public SharpDX.Half4 BoneIndices;
    public SharpDX.Vector4 BoneWeights;
    public SharpDX.Vector3 Normal;
    public SharpDX.Vector2 TextureCoordinates;
    public SharpDX.Color Color;
    public float VertexIndex;

    public VertexData ToVertex() => new VertexData()
    {
      Position = this.Position,
      Normal = this.Normal,
      Tangent = this.BoneIndices,
      Binormal = (SharpDX.Half4) this.BoneWeights,
      Tint = this.Color,
      TexCoord = this.TextureCoordinates,
      Size = this.VertexIndex
    };
  }
}

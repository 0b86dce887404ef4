/*
 * Loads a COLLADA-style scene into a skeleton, poses and meshes, then picks a motion retargeter
 * for a target character. Load(Stream) drives the steps in a fixed order. It parses the document,
 * sets the unit and up-axis rotation, finds the scene and its root joint node, and builds joints
 * recursively. It indexes channels, samplers and sources, loads images, builds the reference pose,
 * then reads per-frame animation and the meshes. The shared lookups (boneNodes, nodeToJoint and
 * the three id dictionaries) are filled before the steps that read them, so reordering these calls
 * breaks the lookups. BuildClip runs afterwards and tries mapping strategies in turn until one
 * yields a result.
 */
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport.ColladaObjectModel;
using evveTix.CharacterAnimation.MotionTransfer;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CullMode = SharpDX.Direct3D11.CullMode;

internal sealed class ColladaModelLoader : AnimationClipBase
{
    /// <summary>
    /// Kept from Load(Stream) so that LoadImages and ApplyMaterial can create textures later in the
    /// same load.
    /// </summary>
    private GraphicsDevice graphicsDevice;
    /// <summary>
    /// Full path of the model file; the stream overload uses it for the rig label and as the base
    /// for relative image URIs.
    /// </summary>
    private string filePath;
    private Project2 document;
    private Texture2D defaultTexture;
    /// <summary>
    /// Stays Meter unless the document's options supply a unit; every position read from the file
    /// goes through unit.Scale.
    /// </summary>
    private ScaleUnit unit = ScaleUnit.Meter;
    /// <summary>
    /// Identity for a Y-up file; otherwise a quarter-turn set in Load(Stream), applied to the root
    /// rotation and root translation of every pose.
    /// </summary>
    private Quaternion upAxisRotation = Quaternion.Identity;
    /// <summary>
    /// Holds one scene node per bone, added in the same CreateJoint step as GetRig().AddBone, so
    /// boneNodes[i] is read as the node of Bones[i].
    /// </summary>
    private readonly List<SceneNode2> boneNodes = new List<SceneNode2>();
    /// <summary>
    /// Lets mesh loading turn a scene node, or its nearest joint ancestor, into a bone index.
    /// </summary>
    private readonly Dictionary<SceneNode2, SkeletonJoint> nodeToJoint = new Dictionary<SceneNode2, SkeletonJoint>();
    /// <summary>
    /// The three dictionaries below are keyed by document id with the leading '#' removed and are
    /// filled by CollectLibraries; a later entry with the same id replaces an earlier one.
    /// </summary>
    private readonly Dictionary<string, KeyValueEntry> channels = new Dictionary<string, KeyValueEntry>();
    private readonly Dictionary<string, NamedItemList> samplers = new Dictionary<string, NamedItemList>();
    private readonly Dictionary<string, BoneInfo> sources = new Dictionary<string, BoneInfo>();

    public override void Load(string fileName, GraphicsDevice device)
    {
        // Stored before delegating, because the stream overload reads filePath for the skeleton
        // label and image paths.
        filePath = Path.GetFullPath(fileName);
        base.Load(fileName, device);
    }

    public override void Load(Stream stream, GraphicsDevice device)
    {
        // The finally block closes the stream whether parsing succeeds or throws.
        try
        {
            graphicsDevice = device;
            using (XmlReader reader = XmlReader.Create(stream))
            {
                document = new Project2(reader);
            }

            // units and up axis
            if (document.GetOptions() != null)
            {
                if (document.GetOptions().GetUnit() != null)
                {
                    unit = document.GetOptions().GetUnit();
                }
                ColladaUpAxis upAxis = document.GetOptions().GetUpAxis();
                // X-up files are turned a quarter-turn about Z and Z-up files a negative
                // quarter-turn about X; any other value leaves the identity.
                if (upAxis == ColladaUpAxis.X_UP)
                {
                    upAxisRotation = Quaternion.RotationAxis(Vector3.UnitZ, 1.5707964f);
                    upAxisRotation.Normalize();
                }
                else if (upAxis == ColladaUpAxis.Z_UP)
                {
                    upAxisRotation = Quaternion.RotationAxis(Vector3.UnitX, -1.5707964f);
                    upAxisRotation.Normalize();
                }
            }

            // scene
            if (document.GetExtras() == null)
            {
                throw new Exception(ResourceStrings4.GetString(-194546627));
            }
            // The scene reference must be non-empty and start with '#'; the text after it must
            // equal a marker's kind.
            if (string.IsNullOrEmpty(document.GetExtras().GetText()) || document.GetExtras().GetText()[0] != '#')
            {
                throw new Exception(ResourceStrings4.GetString(-194546583));
            }
            string sceneId = document.GetExtras().GetText().Substring(1);

            NamedGroup scene = null;
            foreach (NamedGroup candidate in document.GetMarkers())
            {
                if (candidate.GetKind() == sceneId)
                {
                    scene = candidate;
                    break;
                }
            }
            if (scene == null)
            {
                throw new Exception(ResourceStrings4.GetString(-194546513) + sceneId);
            }

            SceneNode2 rootNode = null;
            // Takes the first top-level scene item whose subtree contains a tagged joint node with
            // children.
            foreach (SceneNode2 node in scene.GetItems())
            {
                rootNode = FindJointNode(node);
                if (rootNode != null)
                    break;
            }
            // With no such node, the first scene item is tagged as a joint and used as root, so a
            // skeleton of at least that node can still be built.
            if (rootNode == null)
            {
                scene.GetItems()[0].SetTag(ResourceStrings4.GetString(-194549394));
                rootNode = scene.GetItems()[0];
            }

            // skeleton
            SetRig(new Skeleton());
            GetRig().Label = Path.GetFileNameWithoutExtension(filePath);
            GetRig().RootBone = CreateJoint(rootNode);
            // A null root or an empty bone list means the file holds no usable skeleton, and the
            // load stops here.
            if (GetRig().RootBone == null || GetRig().Bones.Count == 0)
            {
                throw new Exception(ResourceStrings4.GetString(-194546493));
            }

            // Channels, samplers and sources must be indexed before LoadAnimations looks them up
            // by id.
            CollectLibraries(document.GetItems());
            LoadImages();
            document.IndexMarker(scene);

            // refpose
            GetRig().RefPose = new Pose3D(GetRig().Bones.Count);
            GetRig().RefPose.SetRotationsToIdentity();
            // Each bone starts from its node's local rotation; the root entry is then replaced
            // with its world rotation and its scaled world translation, so the root pose already
            // carries the parent transforms.
            for (int i = 0; i < GetRig().Bones.Count; i++)
            {
                GetRig().RefPose.Rotations[i] = boneNodes[i].GetLocalRotation();
                GetRig().RefPose.Rotations[i].Normalize();
            }
            GetRig().RefPose.Translation = unit.Scale(boneNodes[0].ComputeWorldMatrix().TranslationVector);
            GetRig().RefPose.Rotations[0] = boneNodes[0].ComputeWorldRotation();
            GetRig().RefPose.Rotations[0].Normalize();

            // animation
            try
            {
                LoadAnimations();
            }
            catch
            {
                SetPoses(null);
            }

            LoadNodeMeshes(scene.GetItems());

            // With no animation, one frame equal to the reference pose is made so that the clip
            // always has at least one pose.
            if (GetPoses() == null || GetPoses().Length == 0)
            {
                SetPoses(new Pose3D[1]);
                GetPoses()[0] = GetRig().RefPose.Clone();
                GetRig().CurrentPose = GetRig().RefPose.Clone();
            }
            else
            {
                GetRig().CurrentPose = GetPoses()[0].Clone();
            }

            for (int i = 0; i < GetRig().Bones.Count; i++)
            {
                GetRig().Bones[i].Joint.SetAxisRotation(GetRig().RefPose.Rotations[i]);
            }

            // Meshes left without a texture by ApplyMaterial get the gray texture that LoadImages
            // created.
            if (GetRig().Textures != null)
            {
                foreach (ImportedMeshData mesh in GetRig().Textures)
                {
                    if (mesh.Texture == null)
                    {
                        mesh.Texture = defaultTexture;
                    }
                }
            }
        }
        finally
        {
            stream.Close();
        }
    }

    private void LoadAnimations()
    {
        // For each bone with a scene node, resolves each of the node's components to a channel,
        // then its sampler, then its time and matrix sources, and writes the matrices into the
        // poses.
        for (int boneIndex = 0; boneIndex < GetRig().Bones.Count; boneIndex++)
        {
            SkeletonJoint joint = GetRig().Bones[boneIndex];
            if (boneNodes[boneIndex] == null)
                continue;

            for (int k = 0; k < boneNodes[boneIndex].GetComponentCount(); k++)
            {
                TextElement3 component = boneNodes[boneIndex].GetComponentAt(k);
                // The lookup key joins the joint name and the component text with a fixed
                // separator and must match a channel key exactly.
                string target = joint.Name + ResourceStrings4.GetString(-194546447) + component.GetText();
                // A first component with no channel resets this bone's rotation on frames that
                // already exist; a later one keeps what an earlier animated component applied.
                // Frames created later start at identity.
                if (!channels.ContainsKey(target))
                {
                    if (GetPoses() != null && k == 0)
                    {
                        for (int frame = 0; frame < GetPoses().Length; frame++)
                        {
                            GetPoses()[frame].Rotations[boneIndex] = Quaternion.Identity;
                        }
                    }
                    continue;
                }

                KeyValueEntry channel = channels[target];
                if (string.IsNullOrEmpty(channel.Value()) || channel.Value()[0] != '#')
                {
                    throw new Exception(ResourceStrings4.GetString(-194545911) + target);
                }
                string samplerId = channel.Value().Substring(1);
                if (!samplers.ContainsKey(samplerId))
                {
                    throw new Exception(ResourceStrings4.GetString(-194545855) + samplerId);
                }
                NamedItemList sampler = samplers[samplerId];

                // Only the two parameters whose names match the input and output semantics are
                // used; if one appears twice, the last one wins.
                string inputId = null;
                string outputId = null;
                foreach (ColladaParameter parameter in sampler.GetItems())
                {
                    string semantic = parameter.GetName();
                    if (semantic == ResourceStrings4.GetString(-194544900))
                    {
                        inputId = parameter.GetValue();
                    }
                    else if (semantic == ResourceStrings4.GetString(-194546410))
                    {
                        outputId = parameter.GetValue();
                    }
                }

                // time source
                if (string.IsNullOrEmpty(inputId) || inputId[0] != '#')
                {
                    throw new Exception(ResourceStrings4.GetString(-194545817) + samplerId);
                }
                inputId = inputId.Substring(1);
                if (!sources.ContainsKey(inputId))
                {
                    throw new Exception(ResourceStrings4.GetString(-194545733) + inputId);
                }
                BoneInfo input = sources[inputId];
                // The time source must be one float per key with a single entry, at least two
                // keys, and a float count equal to the key count.
                if (input.GetAccessor() == null || input.GetFloatArray() == null
                    || input.GetAccessor().GetStep() != 1
                    || input.GetAccessor().GetEntries().Count != 1
                    || input.GetAccessor().GetEntries()[0].GetLocation() != ResourceStrings4.GetString(-194549151)
                    || input.GetAccessor().Count < 2
                    || input.GetFloatArray().Count != input.GetAccessor().Count)
                {
                    throw new NotSupportedException(ResourceStrings4.GetString(-194545709) + inputId);
                }
                // The first animated channel fixes the frame count and the frame duration, taken
                // from the first two key times; for times 0 and 0.04 that is 0.04 seconds.
                if (GetPoses() == null)
                {
                    SetPoses(new Pose3D[input.GetAccessor().Count]);
                    float[] times = input.GetFloatArray().ToFloatArray();
                    SetFrameDuration(cytaRia.TimeSpanHelper.FromSecondsPrecise(times[1] - times[0]));
                }
                else if (GetPoses().Length != input.GetAccessor().Count)
                {
                    throw new Exception(ResourceStrings4.GetString(-194546171) + inputId);
                }

                // transform source
                if (string.IsNullOrEmpty(outputId) || outputId[0] != '#')
                {
                    throw new Exception(ResourceStrings4.GetString(-194545817) + samplerId);
                }
                outputId = outputId.Substring(1);
                if (!sources.ContainsKey(outputId))
                {
                    throw new Exception(ResourceStrings4.GetString(-194546126) + outputId);
                }
                BoneInfo output = sources[outputId];
                // The transform source must hold one 16-float matrix per key, with exactly count ×
                // 16 floats.
                if (output.GetAccessor() == null || output.GetFloatArray() == null
                    || output.GetAccessor().GetStep() != 16
                    || output.GetAccessor().GetEntries().Count != 1
                    || output.GetAccessor().GetEntries()[0].GetLocation() != ResourceStrings4.GetString(-194549123)
                    || output.GetFloatArray().Count != output.GetAccessor().Count * output.GetAccessor().GetStep())
                {
                    throw new NotSupportedException(ResourceStrings4.GetString(-194546071) + outputId);
                }
                if (output.GetAccessor().Count != GetPoses().Length)
                {
                    throw new Exception(ResourceStrings4.GetString(-194546022) + outputId);
                }

                ApplyTransformSource(output, 0, joint);
            }
        }
    }

    /// <summary>
    /// Adds up the component sizes of the entries before entryIndex to give the float offset of
    /// that entry within one key. For sizes 16 and 3 and entryIndex 1 the offset is 16; for
    /// entryIndex 0 it is 0.
    /// </summary>
    private int GetEntryOffset(SequenceList accessor, int entryIndex)
    {
        int offset = 0;
        for (int i = 0; i < entryIndex && i < accessor.GetEntries().Count; i++)
        {
            offset += accessor.GetEntries()[i].GetComponentSize();
        }
        return offset;
    }

    /// <summary>
    /// Reads the matrix of each frame for one joint and composes its rotation into that frame's
    /// pose, creating the pose with identity rotations on first use.
    /// </summary>
    private void ApplyTransformSource(BoneInfo source, int entryIndex, SkeletonJoint joint)
    {
        if (source.GetAccessor() == null || source.GetFloatArray() == null
            || source.GetAccessor().GetStep() < 16
            || source.GetAccessor().GetEntries().Count < 1
            || source.GetAccessor().GetEntries()[entryIndex].GetLocation() != ResourceStrings4.GetString(-194549123)
            || source.GetFloatArray().Count != source.GetAccessor().Count * source.GetAccessor().GetStep())
        {
            throw new NotSupportedException(ResourceStrings4.GetString(-194545976));
        }

        int offset = GetEntryOffset(source.GetAccessor(), entryIndex);
        if (source.GetAccessor().Count != GetPoses().Length)
        {
            throw new Exception(ResourceStrings4.GetString(-194545952));
        }

        for (int frame = 0; frame < GetPoses().Length; frame++)
        {
            // The matrix of a frame starts at frame × step + offset; with step 16 and offset 0,
            // frame 3 reads floats 48 to 63.
            Matrix matrix = VectorExtensions.ReadMatrix(source.GetFloatArray(), frame * source.GetAccessor().GetStep() + offset);
            if (GetPoses()[frame] == null)
            {
                GetPoses()[frame] = new Pose3D(GetRig().Bones.Count);
                GetPoses()[frame].SetRotationsToIdentity();
            }

            Vector3 scale;
            Quaternion rotation;
            Vector3 translation;
            if (!matrix.Decompose(out scale, out rotation, out translation))
            {
                throw new Exception(ResourceStrings4.GetString(-194547451));
            }
            // Only rigid transforms are accepted: a scale that differs from (1,1,1) by more than
            // VectorAngles.Epsilon fails the whole animation.
            Vector3 scaleDeviation = scale - Vector3.One;
            if (scaleDeviation.Length() > VectorAngles.Epsilon)
            {
                throw new Exception(ResourceStrings4.GetString(-194547377));
            }
            // A rotation that is close to zero cannot be normalized, so identity is used in its
            // place.
            if (NaNChecks.IsNearZero(rotation))
            {
                rotation = Quaternion.Identity;
            }
            rotation.Normalize();

            // The joint's GetDepth() value is used as its slot in the rotation array. The new
            // rotation is multiplied on the left of what the slot already holds, so several
            // animated components on one bone combine.
            GetPoses()[frame].Rotations[joint.GetDepth()] = rotation * GetPoses()[frame].Rotations[joint.GetDepth()];
            // Only the root gets the up-axis correction and a translation, which ConvertPosition
            // scales before rotating.
            if (ReferenceEquals(joint, GetRig().RootBone))
            {
                GetPoses()[frame].Rotations[joint.GetDepth()] = upAxisRotation * GetPoses()[frame].Rotations[joint.GetDepth()];
                GetPoses()[frame].Translation = ConvertPosition(ref translation);
            }
        }
    }

    private void LoadImages()
    {
        foreach (ConfigSection image in document.GetVariables())
        {
            // Image paths are unescaped and, when relative, resolved against the model file;
            // images that do not resolve to a local file get no texture.
            Uri uri = new Uri(Uri.UnescapeDataString(image.GetSettings().GetText()), UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri)
            {
                uri = new Uri(new Uri(filePath), uri);
            }
            if (uri.IsFile)
            {
                image.Texture = ContentHelpers.LoadTexture(graphicsDevice, uri.LocalPath);
            }
        }
        defaultTexture = ContentHelpers.CreateGrayTexture(graphicsDevice);
    }

    /// <summary>
    /// Walks the node tree depth-first, loading the skinned meshes of the controller instances and
    /// the rigid meshes of the geometry instances at each node before its children.
    /// </summary>
    private void LoadNodeMeshes(IList<SceneNode2> nodes)
    {
        foreach (SceneNode2 node in nodes)
        {
            foreach (ProfileCollection instance in node.Channels)
            {
                if (instance.items.Count > 0)
                {
                    foreach (XmlStringValue item in instance.items)
                    {
                        NamedElement controllerInstance = document.FindBinding(instance.GetName());
                        LoadSkinnedMesh(controllerInstance);
                    }
                    continue;
                }
                NamedElement binding = document.FindBinding(instance.GetName());
                LoadSkinnedMesh(binding);
            }

            foreach (XmlDocumentItem geometryInstance in node.Materials)
            {
                NamedXmlElement geometry = NamedXmlElement.FindByKey(document.GetSheets(), geometryInstance.GetValue());
                LoadRigidMesh(geometry, node);
            }

            LoadNodeMeshes(node.GetChildren());
        }
    }

    private void ExpandBounds(ref Vector3 position)
    {
        GetRig().ExpandBounds(ref position);
    }

    /// <summary>
    /// Returns without adding anything when the instance has no data or its controller id is not
    /// found among the sheets.
    /// </summary>
    private void LoadSkinnedMesh(NamedElement instance)
    {
        if (instance.Data == null)
            return;

        NamedXmlElement controller = NamedXmlElement.FindByKey(document.GetSheets(), instance.Data.GetTypeName());
        if (controller == null)
            return;

        // Maps each controller joint slot to a rig bone index once; per-vertex bone indices then
        // index into this array.
        int[] jointIndices = GetJointIndices(instance.Data.geometry);
        foreach (XmlMeshBase part in controller.Child.GetHandlers())
        {
            ImportedMeshData mesh = new ImportedMeshData();
            mesh.Culling = CullMode.None;
            if (part.Vertices != null)
            {
                ImportedSkinnedVertex[] vertices = new ImportedSkinnedVertex[part.Vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i].Position = unit.Scale(part.Vertices[i].Position);
                    vertices[i].Normal = part.Vertices[i].Normal;
                    vertices[i].TextureCoordinate = part.Vertices[i].TextureCoordinate;
                    // V is flipped, so a coordinate of 0.25 becomes 0.75.
                    vertices[i].TextureCoordinate.Y = 1f - vertices[i].TextureCoordinate.Y;
                    vertices[i].BlendIndices = GetBlendIndices(part.BoneIndices[i], jointIndices);
                    vertices[i].BlendWeight = (Vector4)GetBlendWeights(part.BoneWeights[i]);
                    ExpandBounds(ref vertices[i].Position);
                }
                mesh.Vertices = vertices;
            }
            mesh.Title = instance.Data.GetTypeName();
            ApplyMaterial(mesh, part.Source);
            // Only parts with more than three vertices are kept; smaller or empty parts are
            // dropped.
            if (mesh.Vertices != null && mesh.Vertices.Length > 3)
            {
                if (GetRig().Textures == null)
                {
                    GetRig().Textures = new List<ImportedMeshData>();
                }
                GetRig().Textures.Add(mesh);
            }
        }
    }

    private int[] GetJointIndices(XmlEntryCollection joints)
    {
        int[] indices = new int[joints.Slots.Length];
        for (int i = 0; i < indices.Length; i++)
        {
            indices[i] = GetJointIndex(joints.Slots[i]);
        }
        return indices;
    }

    /// <summary>
    /// Climbs parent links until it reaches a node that became a joint and returns that joint's
    /// GetDepth(); it returns 0 when no ancestor is a joint.
    /// </summary>
    private int GetJointIndex(SceneNode2 node)
    {
        if (nodeToJoint.ContainsKey(node))
        {
            return nodeToJoint[node].GetDepth();
        }
        if (node.Parent != null)
        {
            return GetJointIndex(node.Parent);
        }
        return 0;
    }

    /// <summary>
    /// Binds every vertex of a rigid mesh fully to one bone, the one found by GetJointIndex for the
    /// owning node.
    /// </summary>
    private void LoadRigidMesh(NamedXmlElement geometry, SceneNode2 node)
    {
        int jointIndex = node == null ? 0 : GetJointIndex(node);
        // The geometry is moved by the node's world matrix first, so the vertices below are
        // already in scene space before unit scaling.
        geometry.ApplyTransform(node.ComputeWorldMatrix());
        foreach (XmlMeshBase part in geometry.Child.GetHandlers())
        {
            ImportedMeshData mesh = new ImportedMeshData();
            mesh.Culling = CullMode.None;
            if (part.Vertices != null)
            {
                ImportedSkinnedVertex[] vertices = new ImportedSkinnedVertex[part.Vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i].Position = unit.Scale(part.Vertices[i].Position);
                    vertices[i].Normal = part.Vertices[i].Normal;
                    vertices[i].TextureCoordinate = part.Vertices[i].TextureCoordinate;
                    vertices[i].TextureCoordinate.Y = 1f - vertices[i].TextureCoordinate.Y;
                    vertices[i].BlendIndices = new Vector4(jointIndex, 0f, 0f, 0f);
                    vertices[i].BlendWeight = new Vector4(1f, 0f, 0f, 0f);
                    ExpandBounds(ref vertices[i].Position);
                }
                mesh.Vertices = vertices;
            }
            mesh.Title = geometry.GetKey();
            ApplyMaterial(mesh, part.Source);
            if (mesh.Vertices != null && mesh.Vertices.Length > 3)
            {
                if (GetRig().Textures == null)
                {
                    GetRig().Textures = new List<ImportedMeshData>();
                }
                GetRig().Textures.Add(mesh);
            }
        }
    }

    private void ApplyMaterial(ImportedMeshData mesh, SceneElement material)
    {
        if (material == null)
            return;

        // A material texture takes priority; otherwise a solid texture is made from the tint, and
        // a null material leaves the texture for the default fallback.
        if (material.texture != null)
        {
            mesh.Texture = material.texture;
            return;
        }
        mesh.Texture = ContentHelpers.CreateColorTexture(graphicsDevice, material.tint);
    }

    /// <summary>
    /// Scales first and then applies the up-axis rotation, matching the order used for root
    /// rotations.
    /// </summary>
    private Vector3 ConvertPosition(ref Vector3 position)
    {
        Vector3 result = position;
        result = unit.Scale(result);
        result = Vector3.Transform(result, upAxisRotation);
        return result;
    }

    /// <summary>
    /// Depth-first and pre-order: the first tagged node that has children is returned, and a tagged
    /// leaf is passed over.
    /// </summary>
    private SceneNode2 FindJointNode(SceneNode2 node)
    {
        if (node.GetTag() == ResourceStrings4.GetString(-194549394) && node.GetChildren().Count > 0)
        {
            return node;
        }
        foreach (SceneNode2 child in node.GetChildren())
        {
            SceneNode2 found = FindJointNode(child);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds joints only from tagged nodes; an untagged node returns null and its whole subtree is
    /// left out of the skeleton.
    /// </summary>
    private SkeletonJoint CreateJoint(SceneNode2 node)
    {
        if (node.GetTag() != ResourceStrings4.GetString(-194549394))
        {
            return null;
        }

        // Uses the name, then the kind, then the identifier, whichever is first non-null.
        string name = node.Name ?? node.GetKind() ?? node.GetIdentifier();
        SkeletonJoint joint = new SkeletonJoint(GetRig(), name);

        Matrix world = node.ComputeWorldMatrix();
        Vector3 scale;
        Quaternion rotation;
        Vector3 translation;
        world.Decompose(out scale, out rotation, out translation);
        Matrix local = node.GetLocalMatrix();
        // The local translation is scaled by the unit and then multiplied per component by the
        // node's world scale.
        joint.LocalTranslation = unit.Scale(local.TranslationVector) * scale;

        boneNodes.Add(node);
        GetRig().AddBone(joint);
        nodeToJoint.Add(node, joint);

        foreach (SceneNode2 child in node.GetChildren())
        {
            SkeletonJoint childJoint = CreateJoint(child);
            if (childJoint != null)
            {
                joint.AddChild(childJoint);
            }
        }
        return joint;
    }

    private void CollectLibraries(IEnumerable<ElementNode> libraries)
    {
        foreach (ElementNode library in libraries)
        {
            foreach (KeyValueEntry channel in library.GetOptions())
            {
                channels[channel.Key()] = channel;
            }
            foreach (NamedItemList sampler in library.GetBlocks())
            {
                samplers[sampler.GetName()] = sampler;
            }
            foreach (BoneInfo source in library.GetRules())
            {
                sources[source.GetId()] = source;
            }
            CollectLibraries(library.GetChildren());
        }
    }

    /// <summary>
    /// Fills four slots from the first four influences; missing ones repeat the last index found,
    /// and their weights are zero. Bone slots {2,5} give (j[2], j[5], j[5], j[5]), where j is
    /// jointIndices.
    /// </summary>
    private Vector4 GetBlendIndices(int[] boneIndices, int[] jointIndices)
    {
        int i = 0;
        int x = i < boneIndices.Length ? jointIndices[boneIndices[i++]] : 0;
        int y = i < boneIndices.Length ? jointIndices[boneIndices[i++]] : x;
        int z = i < boneIndices.Length ? jointIndices[boneIndices[i++]] : y;
        int w = i < boneIndices.Length ? jointIndices[boneIndices[i++]] : z;
        return new Vector4(x, y, z, w);
    }

    /// <summary>
    /// Takes up to four weights and divides them by their sum; weights {0.6, 0.2} become (0.75,
    /// 0.25, 0, 0). An all-zero input stays zero, and the result is stored at half precision.
    /// </summary>
    private Half4 GetBlendWeights(float[] weights)
    {
        int i = 0;
        float x = i < weights.Length ? weights[i++] : 0f;
        float y = i < weights.Length ? weights[i++] : 0f;
        float z = i < weights.Length ? weights[i++] : 0f;
        float w = i < weights.Length ? weights[i++] : 0f;
        float sum = x + y + z + w;
        Vector4 normalized;
        if (sum > 0f)
        {
            normalized = new Vector4(x / sum, y / sum, z / sum, w / sum);
        }
        else
        {
            normalized = Vector4.Zero;
        }
        return new Half4(normalized.X, normalized.Y, normalized.Z, normalized.W);
    }

    /// <summary>
    /// Tries strategies in a fixed order and keeps the first non-null result. A rig with the same
    /// structure as the character but no meshes returns null at once; the empty mapping is the last
    /// resort.
    /// </summary>
    public override MotionRetargeter BuildClip(Character3D character)
    {
        MotionRetargeter result = null;
        if (SkeletonHelper.HasSameStructure(character, GetRig()))
        {
            if (GetRig().Textures == null)
            {
                return null;
            }
            result = MappingFactory.CreateBoneMapping(character, GetRig());
        }
        // Checks the kind of the first item of the first marker.
        if (result == null && document.GetMarkers()[0].GetItems()[0].GetKind() == ResourceStrings4.GetString(-194547331))
        {
            result = new CharacterBoneBlend(character, GetRig());
        }
        if (result == null)
        {
            result = MappingFactory.CreateRootMapping(character, GetRig());
        }
        if (result == null)
        {
            result = MappingFactory.CreateHeadMapping(character, GetRig());
        }
        if (result == null)
        {
            result = MappingFactory.CreateSpineMapping(character, GetRig());
            if (result != null && document.GetOptions()?.GetContributor()?.GetLabel()?.Contains(ResourceStrings4.GetString(-194547328)) == true)
            {
                result.Label = ResourceStrings4.GetString(-194547311);
            }
        }
        if (result == null)
        {
            result = MappingFactory.CreateLimbMapping(character, GetRig());
        }
        if (result == null)
        {
            result = MappingFactory.CreateEmptyMapping(character, GetRig());
        }
        // Set on whichever strategy produced the result.
        result.XmlNamespace = ResourceStrings4.GetString(-194546923);
        return result;
    }
}

/*
 * Imports a skinned character from a scene file through a native scene API. It builds a joint
 * hierarchy from the first active node and its active descendants, turns the last animation clip
 * into one pose per frame, and bakes the scene nodes that have a mesh into triangle lists whose
 * vertices carry up to four bone influences. Both Load overloads end in LoadScene, which runs rig,
 * poses and meshes in that order, because pose and mesh code look bones up through the nodes
 * AddBone recorded and scale positions by the shared unitScale. BuildClip picks a retargeting
 * mapping from a fallback chain, and XmlNamedElement reads and writes an XML element with an id, a
 * name and two child objects.
 */
#pragma warning disable 1591

internal sealed partial class SkinnedClipImporter : AnimationClipBase
{
    /// <summary>
    /// Gray texture created on each LoadScene call; a mesh gets it when its texture path is empty
    /// or when loading that path returns null.
    /// </summary>
    private SharpDX.Toolkit.Graphics.Texture2D defaultTexture;

    /// <summary>
    /// Factor applied to every joint rest translation, every per-frame root translation and every
    /// final vertex position.
    /// </summary>
    private float unitScale = EndorphinCharacterBuilder.node_scale;

    /// <summary>
    /// Clones of the skeleton nodes in the order AddBone visits them, so index i matches rig bone
    /// i, rest rotation i and pose rotation i.
    /// </summary>
    private readonly System.Collections.Generic.List<SceneNode> bones = new System.Collections.Generic.List<SceneNode>();

    /// <summary>
    /// Maps the same clones to their joints; mesh code looks scene nodes up here to turn an
    /// influence or a rigid node into a bone index.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<SceneNode, SkeletonJoint>
        jointsByNode = new System.Collections.Generic.Dictionary<SceneNode, SkeletonJoint>();

    public SkinnedClipImporter()
    {
    }

    /// <summary>
    /// The file LoadScene opens; for stream input this is the temporary copy, which is deleted once
    /// the import ends.
    /// </summary>
    private string scenePath;

    public override void Load(string fileName, SharpDX.Toolkit.Graphics.GraphicsDevice device)
    {
        // A full path keeps the rig label and the directory used for relative texture paths
        // independent of the current directory.
        scenePath = System.IO.Path.GetFullPath(fileName);
        LoadScene(device);
    }

    /// <summary>
    /// The native importer reads files only, so the stream is copied to a temporary file first.
    /// </summary>
    public override void Load(System.IO.Stream stream, SharpDX.Toolkit.Graphics.GraphicsDevice device)
    {
        // Relative texture paths in a streamed scene are therefore resolved against the temporary
        // file's directory.
        scenePath = System.IO.Path.GetTempFileName();
        try
        {
            using (System.IO.Stream file = System.IO.File.Create(scenePath))
            {
                stream.CopyTo(file);
            }
            LoadScene(device);
        }
        finally
        {
            // Runs even when the import throws, so the temporary copy does not outlive this call.
            System.IO.File.Delete(scenePath);
        }
    }

    /// <summary>
    /// Builds the rig from the skeleton under the root node (its rest pose is the nodes' own
    /// transforms), reads the last clip's frames, then the skinned meshes of all scene nodes. A
    /// scene without a clip gets the rest pose as its only frame.
    /// </summary>
    private void LoadScene(SharpDX.Toolkit.Graphics.GraphicsDevice device)
    {
        defaultTexture = ContentHelpers.CreateGrayTexture(device);
        using (SceneDocument scene = new SceneDocument())
        {
            scene.LoadFile(scenePath);
            // A fresh Skeleton on every load; all steps below fill this one rig.
            SetRig(new Skeleton());
            GetRig().Label = System.IO.Path.GetFileNameWithoutExtension(scenePath);
            System.Collections.Generic.List<SharpDX.Quaternion> rotations = new System.Collections.Generic.List<SharpDX.Quaternion>();
            // The root clone is disposed once AddBone has made its own clones of every node it
            // keeps.
            using (SceneNode root = FindRootNode(scene))
            {
                // Fills the rig, bones and jointsByNode, and appends each bone's rest rotation to
                // rotations in the same order.
                AddBone(null, root, rotations);
            }
            // AddBone adds a parent before its children, so Bones[0] is the node FindRootNode
            // returned.
            GetRig().RootBone = GetRig().Bones[0];
            evveTix.CharacterAnimation.Pose3D restPose = new evveTix.CharacterAnimation.Pose3D(GetRig().Bones.Count);
            for (int i = 0; i < rotations.Count; i++)
            {
                restPose.Rotations[i] = rotations[i];
            }
            restPose.Translation = GetRig().RootBone.LocalTranslation;
            // Sets poses only when the scene has at least one clip.
            LoadPoses(scene);
            // With no poses set, the clip gets a single frame equal to the rest pose.
            if (GetPoses() == null)
            {
                SetPoses(new[] { restPose.Clone() });
            }
            GetRig().RefPose = restPose.Clone();
            GetRig().CurrentPose = restPose.Clone();
            for (int i = 0; i < GetRig().Bones.Count; i++)
            {
                // Each joint's axis rotation is the reference rotation at its own index, which
                // holds because bones, rotations and rig bones all follow AddBone's order.
                GetRig().Bones[i].Joint.SetAxisRotation(GetRig().RefPose.Rotations[i]);
            }
            // Meshes are built last because skinning resolves influences to bones through
            // jointsByNode, which AddBone has filled by now.
            BuildMeshes(scene.GetNodes(), device, scenePath);
        }
    }

    /// <summary>
    /// Adds the node as a joint and its active children under it, parents before children, so
    /// bones[i] is rig bone i.
    /// </summary>
    private void AddBone(SkeletonJoint parent, SceneNode node, System.Collections.Generic.List<SharpDX.Quaternion> rotations)
    {
        // Snaps near-identity rotations and near-one scales on the node itself before its
        // transform is read, so rest values within the tolerances become exact.
        NormalizeNodeTransform(node);
        node.GetTransform(out PartRecord transform);
        SkeletonJoint joint = new SkeletonJoint(GetRig(), node.Name);
        // JointInfoC supplies the rest translation, scaled by unitScale like every other position.
        joint.LocalTranslation = TransformExtensions.ToVector3(transform.JointInfoC) * unitScale;
        // The rest rotation comes from ChannelB through SelectTranslation and is normalized before
        // it is recorded.
        SharpDX.Quaternion rotation = TransformExtensions.ToQuaternion(node.ProjectTransform(SkinnedClipImporter.BoneSelectors.Instance.SelectTranslation));
        rotation.Normalize();
        rotations.Add(rotation);
        GetRig().AddBone(joint);
        // The root has no parent joint; every other joint is attached after it has entered the
        // rig.
        parent?.AddChild(joint);
        // A clone is kept because the node passed in is disposed by the caller once this method
        // returns.
        SceneNode bone = node.CloneSelf();
        bones.Add(bone);
        jointsByNode[bone] = joint;
        // A child whose transform is not active is skipped together with its whole subtree, so
        // none of those nodes become bones.
        foreach (SceneNode child in node.GetChildren())
        {
            using (child)
            {
                if (child.ProjectTransform(SkinnedClipImporter.BoneSelectors.Instance.IsActive))
                {
                    AddBone(joint, child, rotations);
                }
            }
        }
    }

    /// <summary>
    /// The first active node in depth-first order, as a node the caller owns; null when there is
    /// none.
    /// </summary>
    private static SceneNode FindRootNode(SceneNode node)
    {
        // Depth-first: a node is tested before its children, and the first active node found ends
        // the search.
        if (node.ProjectTransform(SkinnedClipImporter.BoneSelectors.Instance.IsActive))
        {
            // A clone is returned because every child visited here is disposed when its using
            // block ends.
            return node.CloneSelf();
        }
        foreach (SceneNode child in node.GetChildren())
        {
            using (child)
            {
                SceneNode found = FindRootNode(child);
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 0.01 degrees, about 0.000175 radians; rotations closer than this to identity snap to
    /// identity.
    /// </summary>
    private static readonly float RotationTolerance = SharpDX.MathUtil.DegreesToRadians(0.01f);
    /// <summary>
    /// Largest length of scale minus (1,1,1) that still snaps to exactly one: (1.00005, 1, 1)
    /// differs by 0.00005 and snaps, (1.0002, 1, 1) stays as it is.
    /// </summary>
    private static readonly float ScaleTolerance = 0.0001f;

    private void LoadPoses(SceneDocument scene)
    {
        SharpDX.Matrix parentMatrix = new SharpDX.Matrix();
        evveTix.CharacterAnimation.Pose3D pose;
        int frame, bone;
        SharpDX.Vector3 position;
        SharpDX.Quaternion rootRotation;
        SkinnedClipImporter.BoneTrackCache tracks;
        SkinnedClipImporter.BoneTrack track;
        NativeList cursor = scene.GetCursor();
        // Without any clip nothing is set here, and LoadScene falls back to the rest pose.
        if (cursor.Count > 0)
        {
            SharpDX.Vector3 rootOffset = SharpDX.Vector3.Zero;
            rootRotation = SharpDX.Quaternion.Identity;
            SharpDX.Vector3 rootScale = SharpDX.Vector3.One;
            // The root bone's scene parent, when it has one, supplies a world offset, rotation and
            // scale that every frame's root motion passes through.
            using (SceneNode parent = bones[0].Parent)
            {
                if (parent != null)
                {
                    SharpDX.Matrix worldMatrix = TransformExtensions.ComposeWorldMatrix(parent);
                    parentMatrix = worldMatrix;
                    rootOffset = parentMatrix.TranslationVector;
                    rootRotation = TransformExtensions.ComposeWorldRotation(parent);
                    rootRotation.Normalize();
                    rootScale = ExtractScale(TransformExtensions.ComposeWorldMatrix(parent));
                }
            }

            // Only the last clip in the cursor is read; the track cache built from it takes over
            // this handle and disposes it.
            NativeHandle clip = cursor[scene.GetCursor().Count - 1];
            // A frame lasts the reciprocal of the scene's value in seconds: 30 gives 1/30 s, about
            // 33.3 ms.
            SetFrameDuration(System.TimeSpan.FromSeconds(1d / scene.GetScale()));
            SetPoses(new evveTix.CharacterAnimation.Pose3D[clip.GetLength()]);
            tracks = new SkinnedClipImporter.BoneTrackCache(clip, GetPoses().Length);
            try
            {
                for (frame = 0; frame < GetPoses().Length; frame++)
                {
                    pose = new evveTix.CharacterAnimation.Pose3D(GetRig().Bones.Count);
                    SkinnedClipImporter.BoneTrack rootTrack = tracks[bones[0]];
                    // Root translation: track position times track scale times the parent's world
                    // scale, rotated by the parent's world rotation, plus the parent's world
                    // position; e.g. position (1,0,0), track scale 2 and a parent at the origin
                    // with no rotation give (2,0,0) before unitScale.
                    position = TransformExtensions.ToVector3(rootTrack.GetPositions()[frame]);
                    position *= TransformExtensions.ToVector3(rootTrack.GetScales()[frame]);
                    position *= rootScale;
                    pose.Translation = rootOffset + SharpDX.Vector3.Transform(position, rootRotation);
                    // Applied after the offset is added, so the parent's world position is scaled
                    // by unitScale as well.
                    pose.Translation *= unitScale;
                    for (bone = 0; bone < GetRig().Bones.Count; bone++)
                    {
                        track = tracks[bones[bone]];
                        // The snapped rotation is written into the cached track array, and
                        // BoneTrack.Dispose later writes that array back to the native channel.
                        track.GetRotations()[frame] = NormalizeRotationVector(track.GetRotations()[frame]);
                        pose.Rotations[bone] = TransformExtensions.ToQuaternion(track.GetRotations()[frame]);
                        pose.Rotations[bone].Normalize();
                        // Snapped again after conversion and normalization, so near-identity
                        // results land exactly on identity.
                        pose.Rotations[bone] = NormalizeQuaternion(pose.Rotations[bone]);
                    }

                    // Only the root rotation gets the parent's world rotation; every other bone
                    // stays relative to its parent joint.
                    pose.Rotations[0] = rootRotation * pose.Rotations[0];
                    pose.Rotations[0].Normalize();
                    GetPoses()[frame] = pose;
                }
            }
            finally
            {
                // Writes back any rotation arrays that were read and releases the clip handle,
                // even when a frame throws.
                tracks.Dispose();
            }
        }
    }

    private void BuildMeshes(
        System.Collections.Generic.IReadOnlyList<SceneNode> nodes,
        SharpDX.Toolkit.Graphics.GraphicsDevice device,
        string path)
    {
        // Each node gets its own builder, which owns that node and its mesh handle and releases
        // both after Build, even when Build throws; nodes without a mesh build nothing.
        for (int index = 0; index < nodes.Count; index++)
        {
            SkinnedClipImporter.MeshSkinBuilder builder = new SkinnedClipImporter.MeshSkinBuilder(this, nodes, index, device, path);
            try
            {
                builder.Build();
            }
            finally
            {
                builder.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns a clone the caller owns: the first active node in the document, or, when no node is
    /// active, the document root after its transform has been marked active.
    /// </summary>
    private static SceneNode FindRootNode(SceneDocument scene)
    {
        SceneNode found, result;
        using (SceneNode root = scene.RootNode)
        {
            SceneNode candidate = FindRootNode(root);
            found = candidate;
            try
            {
                if (found != null)
                {
                    // The search already returned a clone; it is cloned again for the result and
                    // the first clone is disposed in finally.
                    SceneNode copy = found.CloneSelf();
                    result = copy;
                }
                else
                {
                    PartRecord transform;
                    root.GetTransform(out transform);
                    // No node in the whole tree is active here, so the rig built from this root
                    // has it as its single bone.
                    transform.SetActive(true);
                    root.SetTransform(transform);
                    result = root.CloneSelf();
                }
            }
            finally
            {
                if (found != null)
                {
                    found.Dispose();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Rewrites the node's transform with ChannelA and ChannelB snapped by the rotation tolerance
    /// and JointInfoB and JointInfoD snapped by the scale tolerance; other fields pass through
    /// unchanged.
    /// </summary>
    private static void NormalizeNodeTransform(SceneNode node)
    {
        node.GetTransform(out PartRecord transform);
        transform.ChannelA = NormalizeRotationVector(transform.ChannelA);
        transform.JointInfoB = NormalizeScale(transform.JointInfoB);
        transform.ChannelB = NormalizeRotationVector(transform.ChannelB);
        transform.JointInfoD = NormalizeScale(transform.JointInfoD);
        node.SetTransform(transform);
    }

    public static Bounds NormalizeRotationVector(Bounds value)
    {
        // Goes through a quaternion so the snap uses the same tolerance test as the pose
        // rotations.
        Bounds normalized = TransformExtensions.FromQuaternion(NormalizeQuaternion(TransformExtensions.ToQuaternion(value)));
        return normalized;
    }

    public static SharpDX.Quaternion NormalizeQuaternion(SharpDX.Quaternion value)
    {
        // Values within RotationTolerance of identity become exactly identity; all others come
        // back unchanged.
        if (QuaternionMath.ShortestAngleTo(value, SharpDX.Quaternion.Identity) < RotationTolerance)
            value = SharpDX.Quaternion.Identity;
        return value;
    }

    public static Vector3d2 NormalizeScale(Vector3d2 value)
    {
        // Components are narrowed to float, so the result carries float precision whether or not
        // it snaps.
        SharpDX.Vector3 scale = new SharpDX.Vector3((float)value.X, (float)value.Y, (float)value.Z);
        SharpDX.Vector3 difference = scale - SharpDX.Vector3.One;
        if (difference.Length() < ScaleTolerance)
            scale = SharpDX.Vector3.One;
        return new Vector3d2
        {
            X = scale.X,
            Y = scale.Y,
            Z = scale.Z
        };
    }

    private SharpDX.Vector3 ExtractScale(SharpDX.Matrix matrix)
    {
        // Only the scale of the decomposition is used; rotation and translation are discarded.
        matrix.Decompose(
            out SharpDX.Vector3 scale,
            out SharpDX.Quaternion rotation,
            out SharpDX.Vector3 translation);
        SharpDX.Vector3 result = scale;
        return result;
    }

    public override MotionRetargeter
        BuildClip(
            evveTix.CharacterAnimation.Character3D character)
    {
        MotionRetargeter mapping = null;
        // A bone mapping is tried only when character and rig share a structure, and such a rig
        // with no kept meshes yields no mapping at all.
        if (SkeletonHelper.HasSameStructure(character, GetRig()))
        {
            if (GetRig().Textures == null)
                return null;
            mapping = MappingFactory.CreateBoneMapping(character, GetRig());
        }

        // Each later factory runs only if all earlier ones returned null, in the order root, head,
        // spine, limb, empty.
        if (mapping == null)
            mapping = MappingFactory.CreateRootMapping(character, GetRig());
        if (mapping == null)
            mapping = MappingFactory.CreateHeadMapping(character, GetRig());
        if (mapping == null)
            mapping = MappingFactory.CreateSpineMapping(character, GetRig());
        if (mapping == null)
            mapping = MappingFactory.CreateLimbMapping(character, GetRig());
        if (mapping == null)
            mapping = MappingFactory.CreateEmptyMapping(character, GetRig());
        // The namespace is set on whichever mapping the chain produced.
        mapping.XmlNamespace = ResourceStrings4.GetString(-194547177);
        return mapping;
    }

    #region Nested type: BoneTrackCache

    /// <summary>
    /// Wraps the per-node tracks of one clip and creates a BoneTrack only the first time its index
    /// is requested, then reuses it. It owns the clip handle and every track it created.
    /// </summary>
    private sealed class BoneTrackCache : System.IDisposable
    {
        private readonly NativeHandle handle;
        private readonly NativeItemList items;
        private readonly int frameCount;
        private readonly SkinnedClipImporter.BoneTrack[] tracks;

        public BoneTrackCache(
            NativeHandle clip,
            int frames)
        {
            handle = clip;
            frameCount = frames;
            items = clip.OpenView();
            // One slot per item of the clip's view; each slot stays null until GetTrack fills it.
            tracks = new SkinnedClipImporter.BoneTrack[items.Count];
        }

        public SkinnedClipImporter.BoneTrack this[int index]
        {
            get
            {
                SkinnedClipImporter.BoneTrack track = GetTrack(index);
                return track;
            }
        }

        public SkinnedClipImporter.BoneTrack this[SceneNode node]
        {
            get
            {
                // Resolves the node by a linear scan of the clip's items, so every lookup may open
                // one wrapper per item until it finds a match.
                SkinnedClipImporter.BoneTrack track = GetTrack(IndexOf(node));
                return track;
            }
        }

        public void Dispose()
        {
            // Slots that were never requested are still null and are skipped.
            foreach (SkinnedClipImporter.BoneTrack track in tracks)
            {
                track?.Dispose();
            }

            handle.Dispose();
        }

        private SkinnedClipImporter.BoneTrack GetTrack(int index)
        {
            SkinnedClipImporter.BoneTrack track = tracks[index];
            if (track == null)
            {
                // The track takes the item's marker handle and disposes it in its own Dispose.
                track = new SkinnedClipImporter.BoneTrack(items[index], frameCount);
                tracks[index] = track;
            }

            return track;
        }

        private int IndexOf(SceneNode node)
        {
            int index;
            SceneNode current;
            for (index = 0; index < items.Count; index++)
            {
                // The marker and wrapper opened for each comparison are disposed before the next
                // item is tried.
                using (MarkerHandle marker = items[index])
                {
                    SceneNode wrapper = marker.ToWrapper();
                    current = wrapper;
                    try
                    {
                        if (current == node)
                            return index;
                    }
                    finally
                    {
                        if (current != null)
                        {
                            current.Dispose();
                        }
                    }
                }
            }

            // -1 when no item of the clip wraps the node.
            return -1;
        }
    }

    #endregion

    #region Nested type: BoneTrack

    /// <summary>
    /// Reads a track's rotation, position and scale channels only on first access and keeps the
    /// arrays for later calls.
    /// </summary>
    private sealed class BoneTrack : System.IDisposable
    {
        private readonly MarkerHandle marker;

        private readonly int frameCount;

        private Bounds[] rotations;

        private Vector3d2[] positions;

        private Vector3d2[] scales;

        public BoneTrack(
            MarkerHandle handle,
            int frames)
        {
            marker = handle;
            frameCount = frames;
        }

        /// <summary>
        /// Callers may edit the returned array in place; LoadPoses does, and Dispose writes the
        /// edits back.
        /// </summary>
        public Bounds[] GetRotations()
        {
            if (rotations == null)
            {
                rotations = marker.MarkerChannel().ReadArray();
            }

            return rotations;
        }

        public Vector3d2[] GetPositions()
        {
            if (positions == null)
            {
                positions = marker.PointChannel().ReadArray();
            }

            return positions;
        }

        public Vector3d2[] GetScales()
        {
            if (scales == null)
            {
                scales = marker.RegionChannel().ReadArray();
            }

            return scales;
        }

        public void Dispose()
        {
            // Only rotations are written back, and only when they were read; positions and scales
            // never return to the channel.
            if (rotations != null)
            {
                NativeArrayReader<Bounds> channel = marker.MarkerChannel();
                channel.WriteArray(rotations, -1);
            }

            marker.Dispose();
        }
    }

    #endregion

    #region Nested type: MeshSkinBuilder

    /// <summary>
    /// Turns one scene node's mesh into a flat triangle list of skinned vertices for the rig. The
    /// constructor precomputes the cluster matrices and each mesh input's influences; Build then
    /// triangulates and adds the result to the rig.
    /// </summary>
    private sealed class MeshSkinBuilder : System.IDisposable
    {
        private readonly SkinnedClipImporter owner;
        private readonly System.Collections.Generic.IReadOnlyList<SceneNode> nodes;
        private readonly SharpDX.Toolkit.Graphics.GraphicsDevice device;
        private readonly string path;
        /// <summary>
        /// Taken from the shared node list at construction; Dispose releases it.
        /// </summary>
        private readonly SceneNode node;
        private readonly ObjectHandle mesh;
        /// <summary>
        /// From SamplerB; applied to vertex positions before any bind or node transform.
        /// </summary>
        private readonly SharpDX.Matrix geometryMatrix;
        private readonly SharpDX.Matrix nodeMatrix;
        /// <summary>
        /// One matrix per transform pair, from its Local transform; ApplySkinning indexes this
        /// array with the same node indices it uses for the node list.
        /// </summary>
        private readonly SharpDX.Matrix[] clusterMatrices;
        /// <summary>
        /// One matrix per transform pair, from its Global transform; its inverse forms the bind
        /// matrix together with the matching cluster matrix.
        /// </summary>
        private readonly SharpDX.Matrix[] linkMatrices;
        /// <summary>
        /// Influences for each mesh input: blendWeights[i] and blendIndices[i] run in parallel and
        /// are sorted heaviest first.
        /// </summary>
        private readonly float[][] blendWeights;
        private readonly int[][] blendIndices;

        public MeshSkinBuilder(
            SkinnedClipImporter importer,
            System.Collections.Generic.IReadOnlyList<SceneNode> nodeList,
            int nodeIndex,
            SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice,
            string filePath)
        {
            owner = importer;
            nodes = nodeList;
            device = graphicsDevice;
            path = filePath;
            node = nodeList[nodeIndex];
            node.GetTransform(out PartRecord transform);
            geometryMatrix = TransformExtensions.ToMatrix(transform.SamplerB);
            nodeMatrix = TransformExtensions.ToMatrix(transform.SamplerA);
            mesh = node.Mesh;
            // A node without a mesh leaves all of these arrays null, and Build then returns at
            // once.
            if (mesh != null)
            {
                TransformPair[] pairs = mesh.GetItemArray();
                // The selector delegate is created on first use and kept in a static field, so
                // later builders reuse it.
                clusterMatrices = System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Select(pairs, SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache.matrixSelector ??
                                                     (SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache.matrixSelector =
                                                         new System.Func<TransformPair, SharpDX.Matrix>(
                                                             SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache.Instance.SelectMatrix))));
                linkMatrices = System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Select(
                        pairs,
                        new System.Func<TransformPair, SharpDX.Matrix>(
                            pair =>
                            {
                                TransformPair item = pair;
                                SharpDX.Matrix link = TransformExtensions.ToMatrix(item.Global);
                                return link;
                            })));
                System.Collections.Generic.IReadOnlyList<PoseHandle> inputs = mesh.GetInputs();
                blendWeights = new float[inputs.Count][];
                blendIndices = new int[inputs.Count][];
                for (int i = 0; i < inputs.Count; i++)
                {
                    PoseHandle input = inputs[i];
                    try
                    {
                        blendWeights[i] = System.Linq.Enumerable.ToArray(
                            System.Linq.Enumerable.Select(input.GetDoubles(), SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache.floatSelector ??
                                                                   (SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache.floatSelector =
                                                                       new System.Func<double, float>(
                                                                           SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache.Instance.ToFloat))));
                        blendIndices[i] = System.Linq.Enumerable.ToArray(
                            System.Linq.Enumerable.Select(input.GetUInts(), SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache.intSelector ??
                                                                   (SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache.intSelector =
                                                                       new System.Func<uint, int>(
                                                                           SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache.Instance.ToInt))));
                    }
                    finally
                    {
                        if (input != null)
                        {
                            input.Dispose();
                        }
                    }

                    // Sorting here lets the packing methods keep the four heaviest influences by
                    // simply taking the first four.
                    SortByWeightDescending(blendIndices[i], blendWeights[i]);
                }
            }
        }

        /// <summary>
        /// Sorts both arrays with weights as keys and reverses both: weights [0.1, 0.6, 0.3] with
        /// indices [5, 2, 7] become [0.6, 0.3, 0.1] and [2, 7, 5]; equal weights may come out in
        /// either order.
        /// </summary>
        private static void SortByWeightDescending(int[] indices, float[] weights)
        {
            System.Array.Sort(weights, indices);
            System.Array.Reverse(weights);
            System.Array.Reverse(indices);
        }

        /// <summary>
        /// Releases the mesh handle and the node this builder took from the shared list.
        /// </summary>
        public void Dispose()
        {
            ObjectHandle handle = mesh;
            if (handle != null)
            {
                handle.Dispose();
            }

            node.Dispose();
        }

        public void Build()
        {
            if (mesh == null)
                return;

            ImportedMeshData meshData = new ImportedMeshData();
            // With culling off, both faces of every triangle are drawn.
            meshData.Culling = SharpDX.Direct3D11.CullMode.None;
            meshData.Title = node.Name;
            int vertex = 0;

            int triangleCount = 0;
            System.Collections.Generic.IReadOnlyList<NativeHandle4> outputs = mesh.GetOutputs();
            foreach (NativeHandle4 output in outputs)
            {
                using (output)
                {
                    // A polygon with n corners yields n − 2 fan triangles, so a quad with 4
                    // corners adds 2.
                    triangleCount += output.Count() - 2;
                }
            }

            // Three vertices per triangle, so a single quad needs 6 entries.
            meshData.Vertices = new evveTix.CharacterAnimation.ImportedSkinnedVertex[triangleCount * 3];
            for (int polygonIndex = 0; polygonIndex < outputs.Count; polygonIndex++)
            {
                // Fan triangulation: every triangle is corner 0 plus two consecutive corners, so a
                // quad gives (0,1,2) and (0,2,3).
                int second = 1, third = 2;
                NativeHandle4 polygon = outputs[polygonIndex];
                try
                {
                    Pose[] corners = polygon.ToArray();
                    int cornerCount = corners.Length;
                    for (int corner = 0; corner < cornerCount - 2; corner++)
                    {
                        meshData.Vertices[vertex++] = CreateVertex(corners[0]);
                        meshData.Vertices[vertex++] = CreateVertex(corners[second++]);
                        meshData.Vertices[vertex++] = CreateVertex(corners[third++]);
                    }
                }
                finally
                {
                    if (polygon != null)
                    {
                        polygon.Dispose();
                    }
                }
            }

            // A relative texture path is resolved against the directory of the scene file.
            string texturePath = mesh.Describe();
            if (!string.IsNullOrEmpty(texturePath))
            {
                if (!System.IO.Path.IsPathRooted(texturePath))
                {
                    texturePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), texturePath);
                }

                meshData.Texture = ContentHelpers.LoadTexture(device, texturePath);
            }

            if (meshData.Texture == null)
            {
                meshData.Texture = owner.defaultTexture;
            }

            // Meshes with three or fewer vertices, at most one triangle, are not added to the rig.
            if (meshData.Vertices != null && meshData.Vertices.Length > 3)
            {
                // The rig's list is created with its first kept mesh; BuildClip treats a null list
                // as a rig with no meshes.
                if (owner.GetRig().Textures == null)
                {
                    owner.GetRig().Textures = new System.Collections.Generic.List<ImportedMeshData>();
                }

                owner.GetRig().Textures.Add(meshData);
            }
        }

        /// <summary>
        /// corner.Id selects the mesh input that gives position and influences, Offset is the
        /// normal, and Anchor is the texture coordinate with V flipped, so 0.25 becomes 0.75.
        /// </summary>
        private evveTix.CharacterAnimation.ImportedSkinnedVertex CreateVertex(Pose corner)
        {
            int index = corner.Id;
            SharpDX.Vector3 normal = TransformExtensions.ToVector3(corner.Offset);
            evveTix.CharacterAnimation.ImportedSkinnedVertex vertex = CreateVertex(index, normal);
            vertex.TextureCoordinate.X = (float)corner.Anchor.X;
            vertex.TextureCoordinate.Y = 1f - (float)corner.Anchor.Y;
            // Bounds grow with the final position, after skinning and unitScale.
            owner.GetRig().ExpandBounds(ref vertex.Position);
            return vertex;
        }

        private evveTix.CharacterAnimation.ImportedSkinnedVertex CreateVertex(int index, SharpDX.Vector3 normal)
        {
            evveTix.CharacterAnimation.ImportedSkinnedVertex vertex =
                new evveTix.CharacterAnimation.ImportedSkinnedVertex();
            using (PoseHandle input = mesh.GetInputs()[index])
            {
                SharpDX.Vector3 position = TransformExtensions.ToVector3(input.Position);
                vertex.Position = position;
                SharpDX.Vector3 vertexNormal = normal;
                vertex.Normal = vertexNormal;
                // The vertex is skinned when its input has at least one influence; otherwise it is
                // bound rigidly to one bone.
                if (blendWeights != null && blendWeights.Length > index && blendWeights[index] != null && blendWeights[index].Length != 0)
                {
                    // Position and normal are baked through the weighted skin matrices before
                    // indices and weights are packed.
                    vertex = ApplySkinning(vertex, blendIndices[index], blendWeights[index]);
                    vertex.BlendIndices = GetBlendIndices(blendIndices[index]);
                    vertex.BlendWeight = (SharpDX.Vector4)GetBlendWeights(blendWeights[index]);
                }
                else
                {
                    // A rigid vertex follows this node's bone, or that of its nearest ancestor
                    // that is a joint, with full weight.
                    vertex.BlendIndices = new SharpDX.Vector4(GetBoneIndex(node), 0, 0, 0);
                    vertex.BlendWeight = new SharpDX.Vector4(1, 0, 0, 0);
                    // Position takes the full geometry-then-node transform; the normal uses the
                    // same matrix with its translation cleared.
                    SharpDX.Matrix matrix = geometryMatrix * nodeMatrix;
                    vertex.Position = SharpDX.Vector3.TransformCoordinate(vertex.Position, matrix);
                    matrix.TranslationVector = SharpDX.Vector3.Zero;
                    vertex.Normal = SharpDX.Vector3.TransformNormal(vertex.Normal, matrix);
                }

                // Applied in both branches, after skinning or the rigid transform.
                vertex.Position *= owner.unitScale;
                return vertex;
            }
        }

        /// <summary>
        /// Packs up to four node indices as bone indices, and missing slots repeat the previous
        /// bone: node indices [3, 9] give the bones of 3, 9, 9, 9, and GetBlendWeights gives the
        /// repeated slots weight 0. An empty array gives four zeros.
        /// </summary>
        private SharpDX.Vector4 GetBlendIndices(int[] indices)
        {
            int next = 0;
            int first = next >= indices.Length ? 0 : GetBoneIndex(indices[next++]);
            int second = next < indices.Length ? GetBoneIndex(indices[next++]) : first;
            int third = next < indices.Length ? GetBoneIndex(indices[next++]) : second;
            int fourth = next < indices.Length ? GetBoneIndex(indices[next++]) : third;
            return new SharpDX.Vector4(first, second, third, fourth);
        }

        /// <summary>
        /// Maps a position in the node list to a bone index; the node taken from the list is
        /// disposed after the lookup.
        /// </summary>
        private int GetBoneIndex(int nodeIndex)
        {
            int result;
            using (SceneNode boneNode = nodes[nodeIndex])
            {
                int boneIndex = GetBoneIndex(boneNode);
                result = boneIndex;
            }

            return result;
        }

        /// <summary>
        /// A node found in jointsByNode yields its joint's GetDepth(); any other node defers to its
        /// nearest ancestor that is there, and a node with no such ancestor yields 0.
        /// </summary>
        private int GetBoneIndex(SceneNode boneNode)
        {
            int result;
            if (owner.jointsByNode.TryGetValue(boneNode, out SkeletonJoint joint))
            {
                return joint.GetDepth();
            }

            using (SceneNode parent = boneNode.Parent)
            {
                if (parent == null)
                {
                    int none = 0;
                    result = none;
                }
                else
                {
                    int parentIndex = GetBoneIndex(parent);
                    result = parentIndex;
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the first four weights, the heaviest after sorting, and rescales them to sum to 1:
        /// [0.5, 0.3, 0.1, 0.05, 0.05] keeps a total of 0.95 and becomes about (0.526, 0.316,
        /// 0.105, 0.053). A zero total gives four zeros, and the result is stored as half floats.
        /// </summary>
        private static SharpDX.Half4 GetBlendWeights(float[] weights)
        {
            int next = 0;
            float first = next >= weights.Length ? 0 : weights[next++];
            float second = next < weights.Length ? weights[next++] : 0;
            float third = next < weights.Length ? weights[next++] : 0;
            float fourth = next < weights.Length ? weights[next++] : 0;
            float total = first + second + third + fourth;
            SharpDX.Vector4 normalized;
            if (total > 0f)
            {
                normalized = new SharpDX.Vector4(first / total, second / total, third / total, fourth / total);
            }
            else
            {
                normalized = SharpDX.Vector4.Zero;
            }

            return new SharpDX.Half4(normalized.X, normalized.Y, normalized.Z, normalized.W);
        }

        /// <summary>
        /// Blends the vertex through every influence, not only the first four; each skin matrix
        /// applies geometryMatrix, then the cluster's bind matrix, then the bone node's world
        /// matrix, and the weighted sums are divided by the weight total.
        /// </summary>
        private evveTix.CharacterAnimation.ImportedSkinnedVertex ApplySkinning(
            evveTix.CharacterAnimation.ImportedSkinnedVertex vertex,
            int[] indices,
            float[] weights)
        {
            SharpDX.Vector3 position = SharpDX.Vector3.Zero;
            SharpDX.Vector3 normal = SharpDX.Vector3.Zero;
            float totalWeight = 0;
            for (int i = 0; i < indices.Length; i++)
            {
                using (SceneNode boneNode = nodes[indices[i]])
                {
                    // The bind matrix is the cluster's Local matrix times the inverse of its
                    // Global matrix, both taken from the pair at the same index as the node.
                    SharpDX.Matrix bindMatrix = clusterMatrices[indices[i]] * SharpDX.Matrix.Invert(linkMatrices[indices[i]]);
                    SharpDX.Matrix boneMatrix = TransformExtensions.ComposeWorldMatrix(boneNode);
                    SharpDX.Matrix skinMatrix = geometryMatrix * bindMatrix * boneMatrix;
                    position += weights[i] * SharpDX.Vector3.TransformCoordinate(vertex.Position, skinMatrix);
                    // Translation is cleared so the normal is only rotated and scaled.
                    skinMatrix.TranslationVector = SharpDX.Vector3.Zero;
                    normal += weights[i] * SharpDX.Vector3.TransformNormal(vertex.Normal, skinMatrix);
                    totalWeight += weights[i];
                }
            }

            // With a zero weight total no division happens and the accumulated sums are kept as
            // they are.
            if (totalWeight > 0f)
            {
                position /= totalWeight;
                normal /= totalWeight;
            }

            vertex.Position = position;
            vertex.Normal = normal;
            return vertex;
        }

        #region Nested type: SkinSelectorCache

        /// <summary>
        /// A singleton whose methods back the delegates that MeshSkinBuilder creates on first use
        /// and keeps in these static fields.
        /// </summary>
        [System.Serializable]
        internal sealed class SkinSelectorCache
        {
            public static readonly SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache Instance = new SkinnedClipImporter.MeshSkinBuilder.SkinSelectorCache();

            public static System.Func<TransformPair, SharpDX.Matrix> matrixSelector;

            public static System.Func<TransformPair, SharpDX.Matrix> matrixSelectorAlt;

            public static System.Func<double, float> floatSelector;

            public static System.Func<uint, int> intSelector;

            SkinSelectorCache()
            {
            }

            internal SharpDX.Matrix SelectMatrix(TransformPair pair)
            {
                // The cluster matrix of a pair comes from its Local transform.
                SharpDX.Matrix matrix = TransformExtensions.ToMatrix(pair.Local);
                return matrix;
            }

            internal float ToFloat(double value)
            {
                float result = (float)value;
                return result;
            }

            internal int ToInt(uint value)
            {
                return (int)value;
            }
        }

        #endregion
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// A singleton whose methods serve as transform projections for SceneNode.ProjectTransform in
    /// AddBone and FindRootNode.
    /// </summary>
    [System.Serializable]
    private sealed class BoneSelectors
    {
        public static readonly SkinnedClipImporter.BoneSelectors Instance = new SkinnedClipImporter.BoneSelectors();

        public static System.Func<PartRecord, Bounds> translationSelector;

        public static System.Func<PartRecord, bool> isVisibleFilter;

        public static System.Func<PartRecord, bool> isValidFilter;

        BoneSelectors()
        {
        }

        internal Bounds SelectTranslation(PartRecord record)
        {
            // AddBone converts this channel into a bone's rest rotation.
            Bounds translation = record.ChannelB;
            return translation;
        }

        internal bool IsActive(PartRecord record)
        {
            return record.IsActive();
        }

        internal bool IsEnabled(PartRecord record)
        {
            // Gives the same answer as IsActive.
            return record.IsActive();
        }
    }

    #endregion
}

/// <summary>
/// XML element with optional id and name attributes, one required primary child and one optional
/// secondary child; equality and hashing cover all four members.
/// </summary>
internal sealed class XmlNamedElement : XmlSerializable
{
    #region Constructor

    public XmlNamedElement(
        System.Xml.XmlReader reader)
    {
        if (reader == null)
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194550312));
        XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194550317));
        SetId(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549043), false));
        Name = XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false);
        XmlSerializable.ReadElements(reader, new System.Collections.Generic.Dictionary<string, System.Action>
        {
            {
                ResourceStrings4.GetString(-194550304), () =>
                {
                    // A second primary child is rejected.
                    if (GetPrimaryElement() != null)
                        XmlSerializable.ThrowUnexpectedElement(reader);
                    SetPrimaryElement(new PairedElementReader(reader));
                }
            },
            {
                ResourceStrings4.GetString(-194550520), () =>
                {
                    // A second secondary child is rejected.
                    if (GetSecondaryElement() != null)
                        XmlSerializable.ThrowUnexpectedElement(reader);
                    SetSecondaryElement(new ColladaAsset(reader));
                }
            }
        });
        // Reading fails when no primary child was present.
        if (GetPrimaryElement() == null)
            XmlSerializable.ThrowInvalidAttribute(reader, ResourceStrings4.GetString(-194550304), ResourceStrings4.GetString(-194550317));
    }

    #endregion

    #region Fields

    private string id;

    private string name;

    private PairedElementReader primaryElement;

    private ColladaAsset secondaryElement;

    #endregion

    #region Properties

    public string GetId()
    {
        string value = id;
        return value;
    }

    public void SetId(string value)
    {
        id = value;
    }

    public string Name
    {
        get
        {
            string value = name;
            return value;
        }
        set { name = value; }
    }

    public PairedElementReader GetPrimaryElement()
    {
        PairedElementReader value = primaryElement;
        return value;
    }

    public void SetPrimaryElement(PairedElementReader value)
    {
        primaryElement = value;
    }

    public ColladaAsset GetSecondaryElement()
    {
        ColladaAsset value = secondaryElement;
        return value;
    }

    public void SetSecondaryElement(ColladaAsset value)
    {
        secondaryElement = value;
    }

    #endregion

    #region Methods

    public override void
        WriteXml(
            System.Xml.XmlWriter writer)
    {
        if (writer == null)
        {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194550275));
        }

        writer.WriteStartElement(ResourceStrings4.GetString(-194550317));
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549043), GetId());
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549184), Name);
        // The secondary child is written before the primary one, whatever order they were read in.
        XmlSerializable.WriteXmlObject(writer, GetSecondaryElement());
        XmlSerializable.WriteXmlObject(writer, GetPrimaryElement());
        writer.WriteEndElement();
    }

    public override int GetHashCode()
    {
        string idValue = GetId();
        if (idValue == null)
        {
            idValue = string.Empty;
        }

        // A null id or name hashes like an empty string, although Equals tells null and empty
        // apart.
        int hash = idValue.GetHashCode();
        string nameValue = Name;
        if (nameValue == null)
        {
            nameValue = string.Empty;
        }

        return hash ^ nameValue.GetHashCode() ^ (GetPrimaryElement() == null ? 0 : GetPrimaryElement().GetHashCode()) ^ (GetSecondaryElement() == null ? 0 : GetSecondaryElement().GetHashCode());
    }

    public override bool Equals(object obj)
    {
        XmlNamedElement other = obj as XmlNamedElement;
        if ((object)other == null)
        {
            return false;
        }

        // Child elements are compared with their own types' == operators.
        return other.GetId() == GetId() && other.Name == Name && other.GetPrimaryElement() == GetPrimaryElement() && other.GetSecondaryElement() == GetSecondaryElement();
    }

    public static bool operator ==(XmlNamedElement left, XmlNamedElement right)
    {
        // Two nulls are equal; a null and a non-null never are.
        return (object)left == null ? (object)right == null : left.Equals(right);
    }

    public static bool operator !=(XmlNamedElement left, XmlNamedElement right)
    {
        bool result = !(left == right);
        return result;
    }

    #endregion

    /// <summary>
    /// Leaves every member null, including the primary child that the reading constructor requires.
    /// </summary>
    public XmlNamedElement()
    {
    }
}

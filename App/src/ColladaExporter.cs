/*
 * Writes a skeletal animation, and optionally cameras, to an XML file in COLLADA form. Initialize
 * builds a project object with an asset header, an animation tree, a visual scene that mirrors the
 * joint hierarchy, and any cameras, then writes it as indented UTF-8 XML. In the animation tree,
 * each joint gets a timing source, a matrix source, an interpolation source, a sampler and a
 * channel. Per-frame joint matrices come from EvaluatePose through the ExportContext delegate.
 * Camera nodes are appended to the first marker, which is the visual scene, so the scene must be
 * added before SerializeCameras runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SharpDX;

using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport.ColladaObjectModel;
using evveTix.Optics;

internal sealed class ColladaExporter : ResourceDescriptorBase
{
    #region COLLADA

    /// <summary>
    /// Always reports true, whatever the exported content.
    /// </summary>
    public override bool IsDynamic()
    {
        return true;
    }

    /// <summary>
    /// The path is both the output file and the contributor notes in the asset header. A stride of
    /// 16 groups the matrix array into one 16-value entry per key, the size of a 4x4 matrix.
    /// </summary>
    public override void Initialize(string path, PlaybackState state)
    {
        var context = new ExportContext(
            ResourceStrings4.GetString(-194574794),
            16,
            ResourceStrings4.GetString(-194549123),
            EvaluatePose);

        var project = new Project2();
        project.SetOptions(CreateAsset(path));
        // The animation tree starts at Bones[0]. GetPoints may be null, in which case the root
        // joint falls back to its local translation in EvaluatePose.
        project.GetItems().Add(CreateAnimation(context, state.GetSession().Bones[0], state.GetPoses(), state.GetPoints(), state.GetFrameInterval()));
        project.GetMarkers().Add(CreateVisualScene(state.GetSession()));

        var extras = new StringElement();
        extras.SetText(ResourceStrings4.GetString(-194544970));
        project.SetExtras(extras);

        // A null or empty camera list writes no camera library or camera nodes.
        if (state.GetCameras() != null
            && state.GetCameras().Count > 0)
        {
            SerializeCameras(project, state.GetCameras());
        }

        // The XmlTextWriter creates or overwrites the file at path.
        using (var writer = new XmlTextWriter(path, System.Text.Encoding.UTF8))
        {
            writer.Formatting = Formatting.Indented;
            project.WriteXml(writer);
            writer.Close();
        }
    }

    /// <summary>
    /// Bundles the settings that stay fixed for the whole export, so the recursion in
    /// CreateAnimation passes one value instead of four.
    /// </summary>
    private struct ExportContext
    {
        public readonly string Sid;
        public readonly int Stride;
        public readonly string ParameterName;
        public readonly Func<Pose3D, Vector3?, SkeletonJoint, IEnumerable<float>> PoseEvaluator;
        public ExportContext(string sid, int stride, string parameterName, Func<Pose3D, Vector3?, SkeletonJoint, IEnumerable<float>> poseEvaluator)
        {
            Sid = sid;
            Stride = stride;
            ParameterName = parameterName;
            PoseEvaluator = poseEvaluator;
        }
    }

    /// <summary>
    /// Recurses depth-first, nesting each child joint's element inside its parent's. Every joint
    /// evaluates every pose, so the work is joints times poses.
    /// </summary>
    static ElementNode CreateAnimation(
        ExportContext context,
        SkeletonJoint bone,
        IReadOnlyList<Pose3D> poses,
        IList<Vector3> rootTranslationRelativeTo1stFrame,
        TimeSpan framesStateDeltaT)
    {
        var output = new ElementNode();
        // The sampler and channel below find these three sources only through ids built from the
        // same format strings, bone name and sid, so those formats must stay in step.
        output.GetRules().Add(CreateTiming(context.Sid, bone, poses.Count, framesStateDeltaT));
        output.GetRules().Add(CreateMatrix(context, bone, poses, rootTranslationRelativeTo1stFrame));
        output.GetRules().Add(CreateInterpolation(context.Sid, bone, poses));
        output.GetBlocks().Add(CreateSampler(context.Sid, bone));
        output.GetOptions().Add(CreateChannel(context.Sid, bone));

        foreach (SkeletonJoint child in bone.Children)
        {
            output.GetChildren().Add(CreateAnimation(
                context,
                child,
                poses,
                rootTranslationRelativeTo1stFrame,
                framesStateDeltaT));
        }

        return output;
    }

    static KeyValueEntry CreateChannel(string sid, SkeletonJoint bone)
    {
        // The source is the shared prefix plus the sampler name built in CreateSampler, which
        // links the channel to that joint's sampler.
        var source = ResourceStrings4.GetString(-194566019) + string.Format(ResourceStrings4.GetString(-194544954), bone.Name, sid);
        var target = string.Format(ResourceStrings4.GetString(-194544914), bone.Name, sid);
        return new KeyValueEntry(source, target);
    }

    static NamedItemList CreateSampler(string sid, SkeletonJoint bone)
    {
        var sampler = new NamedItemList();
        sampler.SetName(string.Format(ResourceStrings4.GetString(-194544954), bone.Name, sid));

        // The three inputs point at the timing, matrix and interpolation sources, using the same
        // id formats as CreateTiming, CreateMatrix and CreateInterpolation.
        sampler.GetItems().Add(new ColladaParameter(
            ResourceStrings4.GetString(-194544900),
            ResourceStrings4.GetString(-194566019) + string.Format(ResourceStrings4.GetString(-194546424), bone.Name, sid)));

        sampler.GetItems().Add(new ColladaParameter(
            ResourceStrings4.GetString(-194546410),
            ResourceStrings4.GetString(-194566019) + string.Format(ResourceStrings4.GetString(-194546397), bone.Name, sid)));

        sampler.GetItems().Add(new ColladaParameter(
            ResourceStrings4.GetString(-194546366),
            ResourceStrings4.GetString(-194566019) + string.Format(ResourceStrings4.GetString(-194546346), bone.Name, sid)));

        return sampler;
    }

    static BoneInfo CreateInterpolation(string sid, SkeletonJoint bone, IReadOnlyList<Pose3D> poses)
    {
        var interpolation_id = string.Format(ResourceStrings4.GetString(-194546346), bone.Name, sid);
        // Holds one identical entry per pose, so its length matches the timing and matrix arrays.
        var interpolation_array = new NamedStringList(interpolation_id + ResourceStrings4.GetString(-194546292), CreateInterpolationValues(poses.Count));

        var source = new BoneInfo();
        source.SetId(interpolation_id);
        source.SetNameArray(interpolation_array);

        var accessor = new SequenceList(interpolation_array);
        accessor.GetEntries().Add(new NamedReference(ResourceStrings4.GetString(-194571811), null));
        source.SetAccessor(accessor);
        return source;
    }

    /// <summary>
    /// Lazily yields the same string stateCount times. A count of zero yields nothing.
    /// </summary>
    static IEnumerable<string> CreateInterpolationValues(int stateCount)
    {
        for (int i = 0; i < stateCount; i++)
        {
            yield return ResourceStrings4.GetString(-194544967);
        }
    }

    static BoneInfo CreateMatrix(
        ExportContext context,
        SkeletonJoint bone,
        IReadOnlyList<Pose3D> poses,
        IList<Vector3> rootTranslationRelativeTo1stFrame)
    {
        var matrix_id = string.Format(ResourceStrings4.GetString(-194546397), bone.Name, context.Sid);
        IEnumerable<float> matrixValues = null;
        // Each call to the evaluator runs right away, while Concat only chains the results lazily.
        // With no poses, matrixValues stays null.
        for (var i = 0; i < poses.Count; i++)
        {
            // When the root translations are given, they are indexed by pose, so the list needs at
            // least poses.Count entries.
            var rootTranslation = rootTranslationRelativeTo1stFrame != null ? new Vector3?(rootTranslationRelativeTo1stFrame[i]) : null;
            var values = context.PoseEvaluator.Invoke(poses[i], rootTranslation, bone);
            matrixValues = matrixValues == null ? values : matrixValues.Concat(values);
        }

        var matrix_array = new NamedFloatList(matrix_id + ResourceStrings4.GetString(-194546292), matrixValues);

        var source = new BoneInfo();
        source.SetId(matrix_id);
        source.SetFloatArray(matrix_array);

        var matrix_parameters = new SequenceList(matrix_array, context.Stride);
        matrix_parameters.GetEntries().Add(new NamedReference(context.ParameterName, ResourceStrings4.GetString(-194546279)));
        source.SetAccessor(matrix_parameters);
        return source;
    }

    static BoneInfo CreateTiming(
       string sid, SkeletonJoint bone, int posesCount, TimeSpan framesStateDeltaT)
    {
        var timing_parameter_array_id = string.Format(ResourceStrings4.GetString(-194546424), bone.Name, sid);

        var timing_array = new NamedFloatList(timing_parameter_array_id + ResourceStrings4.GetString(-194546292), CreatePoseTimingValues(posesCount, framesStateDeltaT));

        var source = new BoneInfo();
        source.SetId(timing_parameter_array_id);
        source.SetFloatArray(timing_array);

        // A stride of 1 gives one time value per key.
        var timing_parameter = new SequenceList(timing_array, 1);
        timing_parameter.GetEntries().Add(new NamedReference(ResourceStrings4.GetString(-194549151), ResourceStrings4.GetString(-194546283)));
        source.SetAccessor(timing_parameter);
        return source;
    }

    /// <summary>
    /// Key times step by the frame interval itself, e.g. a 0.0334 s interval gives times
    /// 0, 0.0334, 0.0668…
    /// </summary>
    static IEnumerable<float> CreatePoseTimingValues(int stateCount, TimeSpan framesStateDeltaT)
    {
        // The time is summed in double and cast to float only when yielded, so float rounding does
        // not build up over long clips.
        double t = 0;
        var frameRate = framesStateDeltaT.TotalSeconds;
        for (int i = 0; i < stateCount; i++)
        {
            yield return (float)t;
            t += frameRate;
        }
    }

    static NamedGroup CreateVisualScene(Skeleton skeleton)
    {
        var scene = new NamedGroup();
        scene.SetKind(ResourceStrings4.GetString(-194546272));
        scene.Name = ResourceStrings4.GetString(-194546272);
        // The scene starts from skeleton.RootBone, and each joint becomes a node with its children
        // under it.
        scene.GetItems().Add(CreateJointNode(skeleton.RootBone));
        return scene;
    }

    static SceneNode2 CreateJointNode(SkeletonJoint bone)
    {
        // The node's transform is built from the joint's rest rotation and its local translation,
        // converted through ScaleUnit.Centimeter to match the unit set in CreateAsset.
        var matrix = Matrix.RotationQuaternion(bone.PoseRotation);
        matrix.TranslationVector = ScaleUnit.Centimeter.Divide(bone.LocalTranslation);

        var node = new SceneNode2();
        node.SetKind(bone.Name);
        node.Name = bone.Name;
        node.SetTag(ResourceStrings4.GetString(-194549394));

        // Every joint gets an extra end node with an identity transform as its first child.
        var endNode = new SceneNode2();
        endNode.SetKind(bone.Name + ResourceStrings4.GetString(-194546241));
        endNode.Name = bone.Name + ResourceStrings4.GetString(-194546241);
        endNode.SetTag(ResourceStrings4.GetString(-194546228));
        node.GetChildren().Add(endNode);

        var transform = new XmlDataWriter();
        transform.SetText(ResourceStrings4.GetString(-194574794));
        transform.SetMatrix(matrix);
        node.AddComponent(transform);

        var endTransform = new XmlDataWriter();
        endTransform.SetMatrix(Matrix.Identity);
        // Index 0 is the end node added above. Children are appended only after this line, so they
        // sit at index 1 and onward.
        node.GetChildren()[0].AddComponent(endTransform);

        foreach (SkeletonJoint child in bone.Children)
        {
            node.GetChildren().Add(CreateJointNode(child));
        }

        return node;
    }

    static IEnumerable<float> EvaluatePose(Pose3D pose, Vector3? rootTranslation, SkeletonJoint bone)
    {
        // Picks the rotation by joint depth, so pose.Rotations must be ordered to match GetDepth.
        var matrix = Matrix.RotationQuaternion(pose.Rotations[bone.GetDepth()]);

        // The end effector takes the pose's translation. The root takes the frame's root
        // translation when one is given. Every other joint, and the root without root
        // translations, keeps its local translation.
        var translation = (bone == bone.Character.EndEffector) ? pose.Translation : (bone == bone.Character.RootBone && rootTranslation.HasValue) ? rootTranslation.Value : bone.LocalTranslation;
        matrix.TranslationVector = ScaleUnit.Centimeter.Divide(translation);
        return VectorExtensions.MatrixToFloats(matrix);
    }

    static ColladaAsset CreateAsset(string path)
    {
        var asset = new ColladaAsset();

        var contributor = new ProfileEntry();
        contributor.SetIdentifier(string.Empty);
        contributor.SetLabel(ResourceStrings4.GetString(-194546233));
        contributor.SetCategory(string.Empty);
        contributor.SetTag(string.Empty);
        contributor.SetNotes(path);
        asset.SetContributor(contributor);

        // Created and modified both get the local time of the export.
        asset.SetCreated(DateTime.Now);
        asset.SetModified(DateTime.Now);
        asset.SetUnit(ScaleUnit.Centimeter);
        asset.SetUpAxis(ColladaUpAxis.Y_UP);
        return asset;
    }

    private static void SerializeCameras(
        Project2 project,
        IEnumerable<Camera> cameras)
    {
        // Numbering starts at 1. The counter goes into each name, so cameras whose model names are
        // the same or empty still get distinct names and ids.
        int i = 1;
        foreach (var camera in cameras)
        {
            var cameraNameFormat = ResourceStrings4.GetString(-194546194);

            string cameraNameBase;
            if (!string.IsNullOrEmpty(camera.ModelName))
            {
                // Removes one substring from the model name. A null or empty model name uses the
                // fallback base instead.
                cameraNameBase = camera.ModelName.Replace(ResourceStrings4.GetString(-194553258), string.Empty);
            }
            else
            {
                cameraNameBase = ResourceStrings4.GetString(-194546181);
            }

            var cameraName = string.Format(cameraNameFormat, cameraNameBase, i);
            // The id is the name plus a suffix. The camera entry and the scene node share it,
            // which is how the node's instance reference finds the camera.
            var cameraId = cameraName + ResourceStrings4.GetString(-194546680);
            project.GetGroups().Add(
                CreateColladaCamera(camera, cameraId));

            // Markers[0] is the visual scene added in Initialize.
            project.GetMarkers()[0].GetItems().Add(
                CreateColladaCameraNode(camera, cameraName, cameraId));
            i++;
        }
    }

    private static XmlNamedElement CreateColladaCamera(Camera camera, string cameraId)
    {
        var colladaCamera = new XmlNamedElement();
        colladaCamera.SetId(cameraId);

        var optics = new PairedElementReader();
        var perspective = new FloatRange();
        // The maximum takes the vertical field of view in degrees, the step the aspect ratio, the
        // scale 1, and the offset ten times the target distance, converted through
        // ScaleUnit.Centimeter.
        perspective.SetMaximum(camera.VerticalFieldOfViewInDegrees);
        perspective.SetStep(camera.AspectRatio);
        perspective.SetScale(1f);
        perspective.SetOffset(ScaleUnit.Centimeter.Divide(10f * camera.TargetDistance));
        optics.SetFirstElement(perspective);

        colladaCamera.SetPrimaryElement(optics);
        return colladaCamera;
    }

    private static SceneNode2 CreateColladaCameraNode(Camera camera, string cameraName, string cameraId)
    {
        var cameraNode = new SceneNode2();
        cameraNode.SetKind(cameraName);

        var instanceCamera = new XmlItem();
        instanceCamera.SetDescription(ResourceStrings4.GetString(-194566019) + cameraId);
        cameraNode.GetCameras().Add(instanceCamera);

        var translation = new PositionKey();
        translation.SetText(ResourceStrings4.GetString(-194543666));
        translation.SetPosition(ScaleUnit.Centimeter.Divide(camera.Position));
        cameraNode.AddComponent(translation);

        // The Euler angles are written as three separate rotations in Y, X, Z order. Because the
        // rotations compose in that order, reordering the components changes the resulting
        // orientation.
        var cameraRotationToolbox = EulerRotation3.FromQuaternion(camera.Rotation);

        var rotationY = new AxisRotation();
        rotationY.SetText(ResourceStrings4.GetString(-194546685));
        rotationY.SetAxis(Vector3.UnitY);
        rotationY.SetAngle(cameraRotationToolbox.RYDegrees);
        cameraNode.AddComponent(rotationY);

        var rotationX = new AxisRotation();
        rotationX.SetText(ResourceStrings4.GetString(-194546671));
        rotationX.SetAxis(Vector3.UnitX);
        rotationX.SetAngle(cameraRotationToolbox.RXDegrees);
        cameraNode.AddComponent(rotationX);

        var rotationZ = new AxisRotation();
        rotationZ.SetText(ResourceStrings4.GetString(-194546641));
        rotationZ.SetAxis(Vector3.UnitZ);
        rotationZ.SetAngle(cameraRotationToolbox.RZDegrees);
        cameraNode.AddComponent(rotationZ);
        return cameraNode;
    }

    #endregion
}

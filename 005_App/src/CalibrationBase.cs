using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using velveMex;
using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Content;


public sealed class ShardPredictor : ParameterizedModel
{
    private ObjectiveFunction model;
    private double[] outputs;
    private int outputCount;
    public ShardPredictor(ObjectiveFunction function, int count)
    {
        model = function;
        outputCount = count;
        SetParameters(function.irf());
        // GetOutputCount is virtual, but the class is sealed, so outputCount is already set by
        // this point.
        outputs = new double[GetOutputCount()];
    }
    public override int GetFeatureCount()
    {
        return model.__n926ec768bc572403cdfd7a03();
    }
    public override int GetOutputCount()
    {
        return outputCount;
    }
    public override bool IsTrained()
    {
        return model.__nd113edb49372e2829420a026();
    }
    public override double[] Evaluate(EvaluationContext context, double[][] inputs)
    {
        // Reads one input row per output, so inputs must hold at least GetOutputCount() rows. The
        // same array is reused on every call, and each call overwrites the previous result.
        for (int i = 0; i < outputs.Length; i++)
        {
            outputs[i] = model.__n97a15d36eaa8a24037494097(inputs[i]);
        }
        return outputs;
    }
}
public static class BoneMassMapping
{
    private static Dictionary<string, BoneMapping> boneMappings;
    private static Dictionary<BoneCategory, MassParams> massParams;
    static BoneMassMapping()
    {
        Dictionary<string, BoneMapping> dictionary = new Dictionary<string, BoneMapping>();
        dictionary.Add(BoneNames.wik, new BoneMapping(BoneCategory.Hand, 1));
        dictionary.Add(BoneNames.wig, new BoneMapping(BoneCategory.Hand));
        dictionary.Add(BoneNames.wij, new BoneMapping(BoneCategory.Forearm));
        dictionary.Add(BoneNames.wif, new BoneMapping(BoneCategory.Forearm));
        dictionary.Add(BoneNames.wii, new BoneMapping(BoneCategory.UpperArm));
        dictionary.Add(BoneNames.wie, new BoneMapping(BoneCategory.UpperArm));
        dictionary.Add(BoneNames.wir, new BoneMapping(BoneCategory.Foot));
        dictionary.Add(BoneNames.win, new BoneMapping(BoneCategory.Foot));
        dictionary.Add(BoneNames.wiq, new BoneMapping(BoneCategory.Shank));
        dictionary.Add(BoneNames.wim, new BoneMapping(BoneCategory.Shank));
        dictionary.Add(BoneNames.wip, new BoneMapping(BoneCategory.Thigh));
        dictionary.Add(BoneNames.wil, new BoneMapping(BoneCategory.Thigh));
        dictionary.Add(BoneNames.wic, new BoneMapping(BoneCategory.HeadNeck));
        // The torso segments ignore the bone direction and always use the same fixed rotation,
        // with scale 1 instead of the default 0.8 and a small offset along Z.
        dictionary.Add(BoneNames.wia, new BoneMapping(BoneCategory.Thorax, 1.0f, new SharpDX.Vector3(0f, 0f, 0.040656637f), (SharpDX.Vector3 axis) => VectorAngles.RotationMatrixBetween(SharpDX.Vector3.UnitY, SharpDX.Vector3.UnitX), 0));
        dictionary.Add(BoneNames.whz, new BoneMapping(BoneCategory.Abdomen, 1.0f, new SharpDX.Vector3(0f, 0f, 0.04578522f), (SharpDX.Vector3 axis) => VectorAngles.RotationMatrixBetween(SharpDX.Vector3.UnitY, SharpDX.Vector3.UnitX), 0));
        dictionary.Add(BoneNames.whx, new BoneMapping(BoneCategory.Pelvis, 1.0f, new SharpDX.Vector3(0f, 0f, 0.016672753f), (SharpDX.Vector3 axis) => VectorAngles.RotationMatrixBetween(SharpDX.Vector3.UnitY, SharpDX.Vector3.UnitX), 0));
        boneMappings = dictionary;
        Dictionary<BoneCategory, MassParams> dictionary2 = new Dictionary<BoneCategory, MassParams>();
        // Mass values are fractions of total body mass, not kilograms, so the mass object gets a
        // relative mass.
        dictionary2.Add(BoneCategory.Hand, new MassParams(BoneCategory.Hand, 0.006f, 0.506f));
        dictionary2.Add(BoneCategory.Forearm, new MassParams(BoneCategory.Forearm, 0.016f, 0.43f));
        dictionary2.Add(BoneCategory.UpperArm, new MassParams(BoneCategory.UpperArm, 0.028f, 0.436f));
        dictionary2.Add(BoneCategory.Foot, new MassParams(BoneCategory.Foot, 0.0145f, 0.5f));
        dictionary2.Add(BoneCategory.Shank, new MassParams(BoneCategory.Shank, 0.0465f, 0.433f));
        dictionary2.Add(BoneCategory.Thigh, new MassParams(BoneCategory.Thigh, 0.1f, 0.433f));
        dictionary2.Add(BoneCategory.HeadNeck, new MassParams(BoneCategory.HeadNeck, 0.081f, 0.35f));
        dictionary2.Add(BoneCategory.Thorax, new MassParams(BoneCategory.Thorax, 0.216f, 0.689646626f));
        dictionary2.Add(BoneCategory.Abdomen, new MassParams(BoneCategory.Abdomen, 0.139f, 0.585650742f));
        dictionary2.Add(BoneCategory.Pelvis, new MassParams(BoneCategory.Pelvis, 0.142f, 0.614224017f));
        massParams = dictionary2;
    }
    public static MassObject CreateMassObject(Bone3D bone)
    {
        // Leaf bones get no mass object, because size and placement are both derived from a
        // child's offset.
        if (bone.Children.Count <= 0)
        {
            return null;
        }
        // Bones without a mapping return null rather than throwing, so callers must handle null
        // for both leaves and unmapped bones.
        if (!boneMappings.ContainsKey(bone.Name))
        {
            return null;
        }
        BoneMapping mapping = boneMappings[bone.Name];
        BoneCategory key = mapping.Category;
        // ChildIndex must be a valid index into Children; the Count check above only guarantees
        // index 0, so a mapping with ChildIndex 1 throws if the bone has a single child.
        Bone3D child = bone.Children[mapping.ChildIndex];
        // Every category used in boneMappings must have an entry in massParams, or this indexer
        // throws KeyNotFoundException.
        MassParams parameters = massParams[key];
        MassObject massObject = new MassObject();
        massObject.Transform = mapping.TransformFunc(child.Offset);
        // The translation set here replaces the one produced by TransformFunc, so the rotation
        // comes from the mapping and the position from the category's TranslationScale along the
        // child offset plus the mapping's fixed Offset.
        massObject.Transform.TranslationVector = child.Offset * parameters.TranslationScale + mapping.Offset;
        massObject.Mass = parameters.Mass;
        float length = child.Offset.Length() * mapping.Scale;
        // Thickness grows with mass per unit length. Example: Thigh mass 0.1 with a 0.4 child
        // offset gives length 0.32 and thickness 0.1 * sqrt(0.3125), about 0.056. A zero-length
        // child offset divides by zero and yields infinity.
        float thickness = 0.1f * (float)Math.Sqrt(massObject.Mass / length);
        massObject.Size = new SharpDX.Vector3(length, thickness, thickness);
        return massObject;
    }
    private enum BoneCategory
    {
        Hand = 0,
        Forearm = 2,
        UpperArm = 3,
        Foot = 4,
        Shank = 5,
        Thigh = 6,
        HeadNeck = 7,
        Thorax = 8,
        Abdomen = 9,
        Pelvis = 10
    }
    private struct MassParams
    {
        public BoneCategory Category;
        public float Mass;
        public float TranslationScale;
        public MassParams(BoneCategory category, float mass, float translationScale)
        {
            Category = category;
            Mass = mass;
            TranslationScale = translationScale;
        }
    }
    private sealed class BoneMapping
    {
        public BoneCategory Category;
        public float Scale;
        public SharpDX.Vector3 Offset;
        public int ChildIndex;
        public MatrixTransform TransformFunc;
        public BoneMapping(BoneCategory category, int childIndex = 0)
        {
            Category = category;
            // Non-torso limb segments are shortened to 80% of the child offset length.
            Scale = 0.8f;
            Offset = SharpDX.Vector3.Zero;
            ChildIndex = childIndex;
            // Rotates the box's X axis onto the bone direction, matching Size, where length is the
            // X extent.
            TransformFunc = (SharpDX.Vector3 direction) => VectorAngles.RotationMatrixBetween(new SharpDX.Vector3(1f, 0f, 0f), direction);
        }
        public BoneMapping(BoneCategory category, float scale, SharpDX.Vector3 offset, MatrixTransform transformFunc, int childIndex = 0)
        {
            Category = category;
            Scale = scale;
            Offset = offset;
            TransformFunc = transformFunc;
            ChildIndex = childIndex;
        }
    }
    private delegate SharpDX.Matrix MatrixTransform(SharpDX.Vector3 value);
}
internal abstract partial class CalibrationBase
{
    protected readonly SensorCameraInfo FirstCamera;
    protected readonly SensorCameraInfo SecondCamera;
    protected readonly K4AdotNet.Sensor.Calibration Calibration;
    protected CalibrationBase(SensorCameraInfo first, SensorCameraInfo second, byte[] calibrationData)
    {
        FirstCamera = first;
        SecondCamera = second;
        wjs(calibrationData, out Calibration);
    }
    internal static bool IsValidCalibrationData(byte[] calibrationData)
    {
        if (calibrationData == null)
        {
            return false;
        }
        // Raw data is accepted only when its length matches the exact unmanaged size of the K4A
        // calibration struct, so it can be reinterpreted as that struct.
        return calibrationData.Length == Marshal.SizeOf<K4AdotNet.Sensor.Calibration>();
    }
}
internal sealed class SpineRotationEffect : ShaderEffectBase
{
    public SpineRotationEffect(SessionSnapshot session, ContentManager content, IBufferProvider bufferProvider, int capacity, bool enabled)
        : base(session, content, bufferProvider, capacity, enabled, ResourceStrings4.GetString(-194626290), 3, 1f)
    {
        // The three arrays below must stay in the same chest, head, neck order, because the shader
        // pairs index, rest rotation and weight by position.
        int chest = session.GetSelectedCharacter().Chest.GetDepth();
        int head = session.GetSelectedCharacter().Head.GetDepth();
        int neck = session.GetSelectedCharacter().Neck.GetDepth();
        int[] boneIndices = new int[3] { chest, head, neck };
        SharpDX.Quaternion[] rotations = session.GetSelectedCharacter().TPose.Rotations;
        SharpDX.Quaternion[] restRotations = new SharpDX.Quaternion[3]
        {
            rotations[chest],
            rotations[head],
            rotations[neck]
        };
        // The chest takes the full spine rotation, and the head and neck take smaller shares.
        float[] weights = new float[3] { 1f, 0.15f, 0.3f };
        effect.Parameters[ResourceStrings4.GetString(-194632848)].SetValue(boneIndices);
        effect.Parameters[ResourceStrings4.GetString(-194626264)].SetValue(restRotations);
        effect.Parameters[ResourceStrings4.GetString(-194626243)].SetValue(weights);
        effect.Parameters[ResourceStrings4.GetString(-194632398)].SetValue(session.GetSelectedCharacter().Bones.Count);
        effect.Parameters[ResourceStrings4.GetString(-194633690)].SetResource(bufferProvider.GetRotationBuffer());
    }
    public override void ProcessSamples(PoseStore[] poses, double[] values)
    {
    }
    public override void UpdateBuffers()
    {
        // This dispatches three thread groups when the tracking option is set and one otherwise.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, ork().GetTrackingOptions().wxd ? 3 : 1);
    }
}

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
        SetParameters(function.GetParameters());
        // GetOutputCount is virtual, but the class is sealed, so outputCount is already set by
        // this point.
        outputs = new double[GetOutputCount()];
    }
    public override int GetFeatureCount()
    {
        return model.GetParameterCount();
    }
    public override int GetOutputCount()
    {
        return outputCount;
    }
    public override bool IsTrained()
    {
        return model.IsValid();
    }
    public override double[] Evaluate(EvaluationContext context, double[][] inputs)
    {
        // Reads one input row per output, so inputs must hold at least GetOutputCount() rows. The
        // same array is reused on every call, and each call overwrites the previous result.
        for (int i = 0; i < outputs.Length; i++)
        {
            outputs[i] = model.ComputeError(inputs[i]);
        }
        return outputs;
    }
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
        Convert(calibrationData, out Calibration);
    }
    /// <summary>
    /// Reads the bytes as the K4A calibration struct they hold.
    /// </summary>
    internal static void Convert(byte[] calibrationData, out K4AdotNet.Sensor.Calibration calibration)
    {
        GCHandle handle = GCHandle.Alloc(calibrationData, GCHandleType.Pinned);
        try
        {
            calibration = Marshal.PtrToStructure<K4AdotNet.Sensor.Calibration>(handle.AddrOfPinnedObject());
        }
        finally
        {
            handle.Free();
        }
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
    public override void __n97a15d36eaa8a24037494097(PoseStore[] poses, double[] values)
    {
    }
    public override void UpdateBuffers()
    {
        // This dispatches three thread groups when the tracking option is set and one otherwise.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, ork().GetTrackingOptions().wxd ? 3 : 1);
    }
}

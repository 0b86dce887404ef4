/*
 * Scores input rows with an objective function's error, and builds calibration objects by copying
 * raw bytes into the K4A calibration struct. ShardPredictor reuses one output buffer across calls,
 * while CalibrationBase converts its bytes once, in its constructor.
 */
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
        // Must follow setting outputCount, which GetOutputCount reads; a zero count gives an empty
        // buffer.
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
        // Overwrites the same array on each call, so a returned result changes on the next
        // Evaluate; inputs needs at least GetOutputCount rows.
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
        // Calibration is readonly, so it can only be filled here, through the out parameter.
        Convert(calibrationData, out Calibration);
    }
    /// <summary>
    /// Reads the bytes as the K4A calibration struct they hold.
    /// </summary>
    internal static void Convert(byte[] calibrationData, out K4AdotNet.Sensor.Calibration calibration)
    {
        // Pinning stops the array moving while PtrToStructure reads from its address; Free runs
        // even if the read throws.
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
        // True only when the byte count exactly equals the struct's marshaled size.
        return calibrationData.Length == Marshal.SizeOf<K4AdotNet.Sensor.Calibration>();
    }
}

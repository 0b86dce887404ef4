using System;
using velveMex;

internal sealed partial class DepthSensorSource : IHasBackground
{
    private readonly BytePairKey background;
    private readonly SpecDepthSensorModel deepSensorModel;
    private readonly bool enabledHolesFilling;

    public DepthSensorSource(BytePairKey background, string deepSensorType)
    {
        this.background = background;
        // The sensor model is looked up once from the type name and kept for the life of the
        // source.
        this.deepSensorModel = DepthSensorsSpecifity.GetSpecModel(deepSensorType);
    }

    public BytePairKey Background => background;

    public SpecDepthSensorModel GetSpecModel()
    {
        return this.deepSensorModel;
    }

    public bool IsHolesFillingEnabled()
    {
        return this.enabledHolesFilling;
    }

    /// <summary>
    /// This overload discards the extra out value of the full Process.
    /// </summary>
    public void Process(byte[] codecData, int backgroundDepthHeight, byte[] dtl) => this.Process(codecData, backgroundDepthHeight, dtl, out _);

    /// <summary>
    /// Marks the depth samples that lie at the background (within the sensor model's tolerance of
    /// the background mean, depth >> shift) with the marker depth that DefaultBackgroundUpdater
    /// restores; foregroundShare is the share of samples kept as they were.
    /// </summary>
    public unsafe void Process(byte[] source, int length, byte[] destination, out double foregroundShare)
    {
        int shift = DepthSensorsSpecifity.GetThresholdShiftForBackgroundSubtraction(deepSensorModel);
        int count = Math.Min(length, background.primaryKey.Length) / 2;
        int kept = 0;
        fixed (byte* pSource = source, pDestination = destination, pMean = background.primaryKey)
        {
            ushort* sourceDepth = (ushort*)pSource, destinationDepth = (ushort*)pDestination, mean = (ushort*)pMean;
            for (int i = 0; i < count; i++)
            {
                ushort depth = sourceDepth[i];
                if (Math.Abs(depth - mean[i]) <= (depth >> shift))
                    depth = ellaZa.Background.DepthBackgroundSubtractor.BACKGROUND_DEPTH;
                else
                    kept++;
                destinationDepth[i] = depth;
            }
        }
        foregroundShare = count == 0 ? 0 : (double)kept / count;
    }
}

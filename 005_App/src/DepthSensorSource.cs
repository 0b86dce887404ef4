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

    public bool IsCalibrated()
    {
        return this.enabledHolesFilling;
    }

    /// <summary>
    /// This overload discards the extra out value of the full ProcessFrame.
    /// </summary>
    public void ProcessFrame(byte[] codecData, int backgroundDepthHeight, byte[] dtl) => this.ProcessFrame(codecData, backgroundDepthHeight, dtl, out _);
}

/// <summary>
/// View policy for depth-sensor projects: keeps the sensor flags for the derived panels, which
/// decide the depth-related visibilities from them.
/// </summary>
internal abstract class ManipulatorPanelBase : SessionViewPolicy
{
    protected readonly bool sensorIsKinect;

    protected readonly bool sensorIsKinectWrapper;

    protected readonly bool sensorIsOrbbec;

    protected readonly bool allSensorsSupported;

    protected ManipulatorPanelBase(bool sensorIsKinect, bool sensorIsKinectWrapper, bool sensorIsOrbbec, bool allSensorsSupported)
        : base(sensorIsOrbbec, allSensorsSupported)
    {
        this.sensorIsKinect = sensorIsKinect;
        this.sensorIsKinectWrapper = sensorIsKinectWrapper;
        this.sensorIsOrbbec = sensorIsOrbbec;
        this.allSensorsSupported = allSensorsSupported;
    }

    public virtual bool HasDepthSensor
    {
        get { return sensorIsKinect; }
    }

    public override bool HasSecondaryVideo()
    {
        return sensorIsKinect;
    }

    public override bool HasBackgroundAndSkeleton()
    {
        return true;
    }
}

/// <summary>
/// Reports a constant value of 1. When executed, it stores CameraLayout.GetAngularOrder over the
/// project's cameras in the grouping's excluded field, then notifies handlers.
/// </summary>
internal sealed class CameraSetupStep : ObservableBase
{
    private MotionProject _project;
    private PointCloudGrouping _grouping;

    public CameraSetupStep(MotionProject project, PointCloudGrouping grouping)
    {
        _project = project;
        _grouping = grouping;
    }

    public override double ComputeValue()
    {
        return 1d;
    }

    public override void Execute()
    {
        _grouping.excluded = CameraLayout.GetAngularOrder(_project.GetCameras());
        base.NotifyHandlers();
    }
}

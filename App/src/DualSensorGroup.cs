/// <summary>
/// Weighted progress task that runs two equally weighted steps in order, Kinect skeleton import
/// then body correlation; IsSupported checks the project contains skeleton data.
/// </summary>
internal sealed class DualSensorGroup : WeightedProgressTask
{
	public DualSensorGroup(MotionCaptureSession session, IDataMapper mapper, string name)
		: base(session, string.Concat(name, ResourceStrings4.GetString(-194633878)))
	{
		AddStep(new KinectSkeletonImporter(session, mapper), 1d, true);
		AddStep(new KinectBodyCorrelationTask(session), 1d, true);
	}

	public static bool IsSupported(MotionProject project)
	{
		return KinectSkeletonImporter.HasSkeletonData(project);
	}
}

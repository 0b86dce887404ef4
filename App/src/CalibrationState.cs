/*
 * Holds a capture's calibration values (frame size, rotation, optional offsets, a label, a ground
 * plane, a skeleton model and a depth-to-camera-space table) behind plain get/set pairs with no
 * validation. RotatedCopy builds a new instance. In it, the size, offsets and depth table are run
 * through this instance's rotation, and the copy's own rotation is reset to the enum default.
 */
using velveMex;

public sealed class CalibrationState
{
	private int width;

	private int height;

	private VideoRotation rotation;

	private double? horizontalOffset;

	private double? verticalOffset;

	private string label;

	private zalleLixMath.Plane groundPlane;

	private zalleLixSkeletonModels.SkeletonModel? skeletonModel;

	private IDepthToCameraSpaceTable depthTable;

	public int GetWidth()
	{
		return width;
	}

	public void SetWidth(int a)
	{
		width = a;
	}

	public int GetHeight()
	{
		return height;
	}

	public void SetHeight(int a)
	{
		height = a;
	}

	public VideoRotation GetRotation()
	{
		return rotation;
	}

	public void SetRotation(VideoRotation a)
	{
		rotation = a;
	}

	public double? GetHorizontalOffset()
	{
		return horizontalOffset;
	}

	public void SetHorizontalOffset(double? a)
	{
		horizontalOffset = a;
	}

	public double? GetVerticalOffset()
	{
		return verticalOffset;
	}

	public void SetVerticalOffset(double? a)
	{
		verticalOffset = a;
	}

	public string GetLabel()
	{
		return label;
	}

	public void SetLabel(string a)
	{
		label = a;
	}

	public zalleLixMath.Plane GetGroundPlane()
	{
		return groundPlane;
	}

	public void SetGroundPlane(zalleLixMath.Plane a)
	{
		groundPlane = a;
	}

	public zalleLixSkeletonModels.SkeletonModel? GetSkeletonModel()
	{
		return skeletonModel;
	}

	public void SetSkeletonModel(zalleLixSkeletonModels.SkeletonModel? a)
	{
		skeletonModel = a;
	}

	public IDepthToCameraSpaceTable GetDepthTable()
	{
		return depthTable;
	}

	public void SetDepthTable(IDepthToCameraSpaceTable a)
	{
		depthTable = a;
	}

	public CalibrationState RotatedCopy()
	{
		CalibrationState obj = new CalibrationState();
		// The copy's rotation is the enum default because its size, offsets and depth table below
		// are already run through this instance's rotation.
		obj.SetRotation(default(VideoRotation));
		obj.SetLabel(GetLabel());
		obj.SetGroundPlane(GetGroundPlane());
		obj.SetSkeletonModel(GetSkeletonModel());
		(int, int) tuple = GetRotation().SwapHorizontalAndVerticalIfNeeded(GetWidth(), GetHeight());
		obj.SetWidth(tuple.Item1);
		obj.SetHeight(tuple.Item2);
		(double?, double?) tuple2 = GetRotation().SwapHorizontalAndVerticalIfNeeded(GetHorizontalOffset(), GetVerticalOffset());
		obj.SetHorizontalOffset(tuple2.Item1);
		obj.SetVerticalOffset(tuple2.Item2);
		// The Rotator is given the unswapped width and height read from this instance, so it sees
		// the table's dimensions as they were before rotation.
		obj.SetDepthTable(new Rotator(GetRotation(), GetWidth(), GetHeight()).Rotate(GetDepthTable()));
		return obj;
	}
}

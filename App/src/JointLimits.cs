/*
 * Copies axis, direction and orientation from another limits object but zeroes every limit and
 * keeps only its twist weight; any rotation is constrained back to that copied orientation at zero
 * cost.
 */
using SharpDX;

public sealed class JointLimits : App.Views.JointLimits
{
	public JointLimits(App.Views.JointLimits source)
	{
		this.SetAxisRotation(source.GetAxisRotation());
		this.SetDir(source.GetDir());
		this.SetOrientation(source.GetOrientation());
		this.SetLimits(0f, 0f, 0f);
		this.TwistLimits(0f, 0f, 0f, 0f, 0f, 0f, source.GetTwistLimits().Weight);
	}
	public override double ComputeAxisCost(Quaternion rotation, App.Views.JointLimits.JointLimitsType limitsType)
	{
		return 0.0;
	}
	public override Quaternion ConstrainRotation(Quaternion rotation, App.Views.JointLimits.JointLimitsType limitsType)
	{
		return this.GetOrientation();
	}
	public override Vector3 GetEllipsePoint(float angle)
	{
		return new Vector3(1f, 0f, 0f);
	}
}

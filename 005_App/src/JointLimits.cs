using SharpDX;

/// <summary>
/// Limits that allow no rotation: every rotation is constrained to the rest rotation and costs
/// nothing.
/// </summary>
public sealed class JointLimits : App.Views.JointLimits
{
	public JointLimits(App.Views.JointLimits source)
	{
		this.SetAxis(source.GetAxis());
		this.SetOrigin(source.GetOrigin());
		this.SetRestRotation(source.GetRestRotation());
		// Zero radius and a zero angle range match the fixed rest pose.
		this.EllipseParameters.Radius = 0f;
		this.LimitParameters.MinAngle = 0f;
		this.LimitParameters.MaxAngle = 0f;
	}
	public override double ComputeAxisCost(Quaternion rotation, App.Views.JointLimits.JointLimitsType limitsType)
	{
		return 0.0;
	}
	public override Quaternion ConstrainRotation(Quaternion rotation, App.Views.JointLimits.JointLimitsType limitsType)
	{
		return this.GetRestRotation();
	}
	public override Vector3 GetEllipsePoint(float angle)
	{
		return new Vector3(1f, 0f, 0f);
	}
}

/// <summary>
/// The kind a cost-function option or a two-slot toggle is set to; default is Default.
/// </summary>
public enum CostFunctionKind
{
    Default,
    Standard,
    Extended,
    None,
    No,
    Disabled,
    NoForce,
    Fast,
    Weighted,
    GaussNewton,
    FarrinMethod,
    OnJointAngleOnly,
    WMA_Damp_Pose_Damp
}

using System.Numerics;

/// <summary>
/// The state of the rotation guide (IkChainSolver.cs), which the source did not hold: the mode
/// and limb that LimbChain sets, the weights, the guide table and the rotations captured at reset.
/// </summary>
internal sealed partial class IkChainSolver
{
    /// <summary>How the bend-plane normal is guided each update.</summary>
    public IkSolveMode Mode;

    /// <summary>The limb the chain drives; the left arm mirrors the guide table on X.</summary>
    public MirrorAxis Axis;

    /// <summary>Weight of the guided heading against the captured one.</summary>
    public float OrientPower;

    /// <summary>Weight with which the end joint keeps its rotation from before the solve.</summary>
    public float ParallelPower;

    /// <summary>The point that, with the core joint and the target, spans the bend plane.</summary>
    public Vector3? AuxiliaryPoint;

    public BlendNode[] Guides;

    private Quaternion origTargetRotation;
    private bool hasOriginalRotation;
    private Vector3 nodeDir;
    private bool hasNodeDir;
    private Quaternion origRelativeRotation;
    private Quaternion origParentRelativeRotation;
    private Quaternion origConRotation;
    private Vector3 guideHeading;
    private Quaternion targetRotationPreview;

    /// <summary>
    /// The guide modes. LimbChain's names stand for the same modes: Default keeps following the
    /// captured direction, Hinge uses the arm guide table, Fit follows the target rotation.
    /// </summary>
    public enum IkSolveMode
    {
        CapturedDirection,
        CoreRelative,
        ParentRelative,
        FarNodeDirection,
        PeripheryBearingFromFarNode,
        Default = CapturedDirection,
        Fit = CoreRelative,
        Hinge = FarNodeDirection
    }

    public enum MirrorAxis
    {
        RightLeg,
        LeftLeg,
        RightArm,
        LeftArm
    }

    public partial struct BlendNode
    {
        public Vector3 Pos;
        public Vector3 Direction;
        public float Proximity;
    }
}

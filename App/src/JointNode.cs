/*
 * Sets the common contract for skeleton joints: name, influence, world and pose rotations,
 * swing/twist decomposition, and limit cost for each limits type. Every node carries a replaceable
 * Joint limits object that starts as swing-twist limits. GetAncestorCount walks GetParent
 * recursively, so a root gives 0 and its grandchild gives 2.
 */
using SharpDX;
using evveTix.CharacterAnimation;
using App.Views;

public abstract class JointNode
{
    public abstract string Name { get; }
    public abstract float Influence { get; }
    public abstract Vector3 WorldPosition { get; }

    public abstract Quaternion WorldRotation { get; }

    public abstract Quaternion PoseRotation { get; set; }

    public abstract Quaternion ReferenceRotation { get; }

    public abstract SwingTwist GetSwingTwist(JointLimits.JointLimitsType type);

    public abstract double GetJointLimitsCost(JointLimits.JointLimitsType type);

    public App.Views.JointLimits Joint = new SwingTwistJointLimits();

    protected abstract JointNode GetParent();

    /// <summary>
    /// The depth is stored on its own and changes only through SetDepth; GetAncestorCount does not
    /// read it.
    /// </summary>
    private int depth;
    public int GetDepth()
    {
        return this.depth;
    }

    public bool IsVisible;

    protected void SetDepth(int value)
    {

        this.depth = value;

    }

    public int GetAncestorCount()
    {

        JointNode parent = GetParent();
        if (parent != null)
            return parent.GetAncestorCount() + 1;
        return 0;

    }
}

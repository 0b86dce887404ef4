/// <summary>
/// The CPU full-body constraint solver that CharacterPoseBuilder's LimbSolver derives from; the
/// source did not hold it (src/ConstraintSolver.cs is a GPU joint-limit pass of another version).
/// BuildRig sets the rig up on the character's bone transforms; SolveRig turns the chest and
/// shoulders, reaches the limbs, then turns the neck and head and the hands toward the tracked
/// points of a SolverState.
/// </summary>
internal abstract class ConstraintSolver
{
    private Bone chest;
    private IParentedNode leftArm;
    private IParentedNode rightArm;
    private IParentedNode leftLeg;
    private IParentedNode rightLeg;
    private TwoBoneIkSolver2 head;
    private TwistSettings leftHand;
    private TwistSettings rightHand;

    /// <summary>
    /// The ten body parts of the reference points (neck, head top, shoulders with their arms,
    /// hips, big toes with their legs, small toes): the joints each part moves, the last being the
    /// one whose position is the point.
    /// </summary>
    protected Bone[][] BodyDefinition;

    /// <summary>anchor: the bone the rig hangs from; the rig built from the connector slots hangs
    /// from the root, which LimbSolver passes as Unknown.</summary>
    protected ConstraintSolver(BoneId anchor)
    {
    }

    /// <summary>
    /// Builds the rig from the connector slots: the four limb chains, the neck and head solver
    /// with the head offset and head-top height, and the hand twist solvers.
    /// </summary>
    protected void BuildRig(ref ConnectorSet connectors, IPoseTarget target, ChainMode mode, float height,
        System.Numerics.Vector3 headOffset, float headTop)
    {
        this.chest = connectors.Slot04;
        this.leftArm = new LimbChain(target, connectors.Slot17, connectors.Slot18, connectors.Slot19, false, mode);
        this.rightArm = new LimbChain(target, connectors.Slot21, connectors.Slot22, connectors.Slot23, false, mode);
        this.leftLeg = new LimbChain(target, connectors.Slot25, connectors.Slot26, connectors.Slot27, false, mode);
        this.rightLeg = new LimbChain(target, connectors.Slot30, connectors.Slot31, connectors.Slot32, false, mode);
        this.head = new TwoBoneIkSolver2(connectors.Slot05, connectors.Slot06);
        this.head.SetTarget(target, headOffset, headTop);
        this.leftHand = new TwistSettings(connectors.Slot19, true);
        this.rightHand = new TwistSettings(connectors.Slot23, false);
        this.BodyDefinition = new Bone[][]
        {
            new[] { connectors.Slot01, connectors.Slot02, connectors.Slot03, connectors.Slot04, connectors.Slot05 },
            new[] { connectors.Slot06, connectors.Slot07 },
            new[] { connectors.Slot16, connectors.Slot17, connectors.Slot18, connectors.Slot19, connectors.Slot08, connectors.Slot09 },
            new[] { connectors.Slot20, connectors.Slot21, connectors.Slot22, connectors.Slot23, connectors.Slot10, connectors.Slot11 },
            new[] { connectors.Slot12, connectors.Slot13 },
            new[] { connectors.Slot14, connectors.Slot15 },
            new[] { connectors.Slot24, connectors.Slot25, connectors.Slot26, connectors.Slot27, connectors.Slot28 },
            new[] { connectors.Slot29, connectors.Slot30, connectors.Slot31, connectors.Slot32, connectors.Slot33 },
            new[] { connectors.Slot28 },
            new[] { connectors.Slot33 }
        };
    }

    /// <summary>
    /// The chest comes first, so the arms reach from the turned shoulders; the hands follow their
    /// solved forearms. Each limb is switched by its own flag: left arm IsEnabled, right arm
    /// IsSelected, left leg IsVisible, right leg IsTracked. The spine is aligned by the caller.
    /// </summary>
    protected void SolveRig(ref SolverState state, IPoseTarget target, FrameFlags2 flags)
    {
        this.AlignChest(target, this.chest.GetTransform(), state.LeftShoulder, state.RightShoulder);
        if (flags.IsEnabled)
        {
            this.leftArm.Reparent(state.LeftArm, target);
        }
        if (flags.IsSelected)
        {
            this.rightArm.Reparent(state.RightArm, target);
        }
        if (flags.IsVisible)
        {
            this.leftLeg.Reparent(state.LeftLeg, target);
        }
        if (flags.IsTracked)
        {
            this.rightLeg.Reparent(state.RightLeg, target);
        }
        if (state.HeadTargets.HasValue)
        {
            this.head.Solve(state.HeadTargets.Value, target);
        }
        if (state.LeftHand.HasValue)
        {
            this.leftHand.SolveRotation(state.LeftHand.Value, target);
        }
        if (state.RightHand.HasValue)
        {
            this.rightHand.SolveRotation(state.RightHand.Value, target);
        }
    }

    /// <summary>Turns and places the root so the hips meet left and right around center.</summary>
    protected abstract void AlignSpine(IPoseTarget target, System.Numerics.Vector3 center,
        System.Numerics.Vector3 left, System.Numerics.Vector3 right);

    /// <summary>Turns the chest (through its limit filter) and the clavicles toward the shoulders.</summary>
    protected abstract void AlignChest(IPoseTarget target, RotationTransform filter,
        System.Numerics.Vector3 left, System.Numerics.Vector3 right);

    /// <summary>
    /// The tracked points of one solve. The limb poses carry the limb end in Position and its
    /// middle (hinge) point in Velocity; the lengths are the tracked upper and lower limb lengths.
    /// </summary>
    public struct SolverState
    {
        public System.Numerics.Vector3 Neck;
        public System.Numerics.Vector3 Head;
        public System.Numerics.Vector3 LeftHip;
        public System.Numerics.Vector3 RightHip;
        public System.Numerics.Vector3 LeftShoulder;
        public System.Numerics.Vector3 RightShoulder;
        public JointPose LeftArm;
        public JointPose RightArm;
        public JointPose LeftLeg;
        public System.Numerics.Vector3 LeftBigToe;
        public System.Numerics.Vector3 LeftSmallToe;
        public JointPose RightLeg;
        public System.Numerics.Vector3 RightBigToe;
        public System.Numerics.Vector3 RightSmallToe;
        public double? UpperLength;
        public double? LowerLength;
        public TwoBoneIkSolver2.IkTargetGroup? HeadTargets;
        public TwistSettings.ArmJoints? LeftHand;
        public TwistSettings.ArmJoints? RightHand;
    }
}

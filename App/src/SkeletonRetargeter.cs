/*
 * Retargets a pose onto a skeleton. The flags choose which solvers exist. Retarget binds a
 * connector set and initialises the spine/arm chain with per-bone weights. Apply then pushes each
 * frame's inputs through the chain and the optional shoulder and arm solvers into an IPoseTarget.
 * Retarget must run before Apply, since the chain steps read the connectors field and the chain
 * initialised there. The code groups slots 17–19 and 21–23 as shoulder limbs and 25–28 and 30–33
 * as arm limbs.
 */
using System.Linq;
using System.Numerics;

public class SkeletonRetargeter : RetargeterBase
{
    private RetargetFlags flags;
    /// <summary>
    /// Set by Retarget and read by SetBodyTargets and WriteResult; it stays unset until Retarget
    /// has run.
    /// </summary>
    private ConnectorSet connectors;
    /// <summary>
    /// Created only when HasSpine or HasArms is set; Retarget and Apply test the same flags before
    /// using it.
    /// </summary>
    private ChainSolver chainSolver;
    private PoseSolver leftShoulderSolver;
    private PoseSolver rightShoulderSolver;
    private PoseSolver leftArmSolver;
    private PoseSolver rightArmSolver;

    /// <summary>
    /// The limb solvers' factory. The source holds one PoseSolver, the IK chain, whose tip is
    /// optional as the shoulder solves pass none; the smoothing arm solver is that chain too.
    /// </summary>
    private static class LimbSolver
    {
        public static PoseSolver CreateShoulderSolver()
        {
            return new IkChainSolver2();
        }

        public static PoseSolver CreateArmSolver( bool smoothing )
        {
            return new IkChainSolver2();
        }
    }

    public SkeletonRetargeter( RetargetFlags flags )
    {
        this.flags = flags;
        // Each solver is created only when its flag is set; the null-conditional calls in Retarget
        // and Apply skip the ones left null.
        if (flags.HasSpine || flags.HasArms)
            chainSolver = new ChainSolver();
        if (flags.HasPrimary)
            leftShoulderSolver = LimbSolver.CreateShoulderSolver();
        if (flags.HasSecondary)
            rightShoulderSolver = LimbSolver.CreateShoulderSolver();
        if (flags.HasPrimaryLimit)
        {
            if (flags.UseSmoothing)
                leftArmSolver = LimbSolver.CreateArmSolver( flags.UseSmoothing );
            else
                leftArmSolver = new IkChainSolver2();
        }
        if (flags.HasSecondaryLimit)
        {
            if (flags.UseSmoothing)
                rightArmSolver = LimbSolver.CreateArmSolver( flags.UseSmoothing );
            else
                rightArmSolver = new IkChainSolver2();
        }
    }

    public void Retarget( ref ConnectorSet connectorSet, IPoseTarget target )
    {
        // The set is validated before it is stored or any slot is read.
        connectorSet.Validate();
        connectors = connectorSet;
        if (flags.HasSpine || flags.HasArms)
        {
            Bone[] spine = new Bone[]
            {
                connectorSet.Slot01, connectorSet.Slot02, connectorSet.Slot03, connectorSet.Slot04, connectorSet.Slot05,
                connectorSet.Slot16, connectorSet.Slot20, connectorSet.Slot17, connectorSet.Slot21, connectorSet.Slot25,
                connectorSet.Slot30
            };
            // Slots 06 and 07 join the chain only with HasArms; with the spine alone the chain is
            // the eleven entries above.
            Bone[] arms = flags.HasArms ? new Bone[] { connectorSet.Slot06, connectorSet.Slot07 } : new Bone[0];
            Bone[] chain = spine.Concat( arms ).ToArray();
            chainSolver.Initialize( chain, GetWeights( chain, ref connectorSet ) );
        }
        // Shoulder solves pass no tip bone, while arm solves pass a fourth bone as the tip.
        leftShoulderSolver?.Solve( connectorSet.Slot17, connectorSet.Slot18, connectorSet.Slot19, null );
        rightShoulderSolver?.Solve( connectorSet.Slot21, connectorSet.Slot22, connectorSet.Slot23, null );
        leftArmSolver?.Solve( connectorSet.Slot25, connectorSet.Slot26, connectorSet.Slot27, connectorSet.Slot28 );
        rightArmSolver?.Solve( connectorSet.Slot30, connectorSet.Slot31, connectorSet.Slot32, connectorSet.Slot33 );
    }

    private float[] GetWeights( Bone[] bones, ref ConnectorSet connectorSet )
    {
        float[] weights = new float[bones.Length];
        for (int i = 0; i < weights.Length; i++)
        {
            int index = bones[i].GetBoneIndex();
            // Compares by bone index, so any Bone sharing the index of slot 25 or 30 weighs 3, and
            // every other bone weighs 1.
            if (index == connectorSet.Slot25.GetBoneIndex() || index == connectorSet.Slot30.GetBoneIndex())
                weights[i] = 3f;
            else
                weights[i] = 1f;
        }
        return weights;
    }

    /// <summary>
    /// Each frame, the chain is solved and written to target first, then each shoulder and arm
    /// solver applies its key on top.
    /// </summary>
    public void Apply( RetargetInput input, IPoseTarget target )
    {
        if (flags.HasSpine || flags.HasArms)
            SolveChain( input, target );
        leftShoulderSolver?.ApplyKey( CreateOptions( input.LeftShoulder ), target );
        rightShoulderSolver?.ApplyKey( CreateOptions( input.RightShoulder ), target );
        leftArmSolver?.ApplyKey( CreateOptions( input.LeftArm ), target );
        rightArmSolver?.ApplyKey( CreateOptions( input.RightArm ), target );
    }

    private PoseSolver.Options CreateOptions( RetargetInput.ShoulderTarget shoulder )
    {
        PoseSolver.Options options = default( PoseSolver.Options );
        // Maps the pitch limit to Threshold, the yaw limit to Weight, upper to Offset and lower to
        // Axis. The .Value reads throw InvalidOperationException when a position is null, so each
        // solver that exists needs complete input.
        options.Threshold = shoulder.PitchLimit;
        options.Weight = shoulder.YawLimit;
        options.Offset = shoulder.UpperPosition.Value;
        options.Axis = shoulder.LowerPosition.Value;
        return options;
    }

    private PoseSolver.Options CreateOptions( RetargetInput.ArmTarget arm )
    {
        PoseSolver.Options options = default( PoseSolver.Options );
        options.Threshold = arm.Pitch;
        options.Weight = arm.Yaw;
        options.Offset = arm.Upper.Value;
        options.Axis = arm.Lower.Value;
        // Only arm options carry a target; the wrist is passed on as nullable.
        options.Target = arm.Wrist;
        return options;
    }

    /// <summary>
    /// The order matters. Bones go to target, targets are set, the chain is solved, the solved
    /// transforms are copied onto the bones, and only then are the rotations written out.
    /// </summary>
    private void SolveChain( RetargetInput input, IPoseTarget target )
    {
        AddBonesTo( target );
        SetTargets( input );
        chainSolver.Solve();
        CopySolvedBones();
        WriteResult( target );
    }

    private void SetTargets( RetargetInput input )
    {
        if (flags.HasSpine || flags.HasArms)
            SetBodyTargets( input );
        // Head targets are set only with HasArms, so a spine-only setup leaves Head and HeadTop
        // without targets.
        if (flags.HasArms)
            SetHeadTargets( input.Head );
    }

    private void SetBodyTargets( RetargetInput input )
    {
        chainSolver.SetTarget( BoneId.Root, input.Body.Hips );
        chainSolver.SetTarget( BoneId.LowerSpine, input.Body.Spine );
        chainSolver.SetTarget( BoneId.MiddleSpine, input.Body.Abdomen );
        chainSolver.SetTarget( BoneId.Chest, input.Body.Chest );
        chainSolver.SetTarget( BoneId.Neck, input.Body.Neck );
        // Limb roots pass through AdjustLength. The ?. on the limb inputs turns a missing limb
        // into null, which returns the root target unadjusted.
        chainSolver.SetTarget( BoneId.ThighLeft, AdjustLength( connectors.Slot25, connectors.Slot26, connectors.Slot27,
            input.Body.Head, input.LeftArm?.Upper, input.LeftArm?.Lower ) );
        chainSolver.SetTarget( BoneId.ThighRight, AdjustLength( connectors.Slot30, connectors.Slot31, connectors.Slot32,
            input.Body.ThighRight, input.RightArm?.Upper, input.RightArm?.Lower ) );
        chainSolver.SetTarget( BoneId.ClavicleLeft, input.Body.ClavicleLeft );
        chainSolver.SetTarget( BoneId.ClavicleRight, input.Body.ClavicleRight );
        chainSolver.SetTarget( BoneId.ShoulderLeft, AdjustLength( connectors.Slot17, connectors.Slot18, connectors.Slot19,
            input.Body.ShoulderLeft, input.LeftShoulder?.UpperPosition, input.LeftShoulder?.LowerPosition ) );
        chainSolver.SetTarget( BoneId.ShoulderRight, AdjustLength( connectors.Slot21, connectors.Slot22, connectors.Slot23,
            input.Body.ShoulderRight, input.RightShoulder?.UpperPosition, input.RightShoulder?.LowerPosition ) );
    }

    // Moves the root target along the limb so that the model's limb length matches the target's
    private Vector3? AdjustLength( Bone root, Bone middle, Bone end, Vector3? rootTarget, Vector3? middleTarget, Vector3? endTarget )
    {
        // If any of the three points is missing, the root target is returned unchanged, possibly
        // as null.
        if (!rootTarget.HasValue || !middleTarget.HasValue || !endTarget.HasValue)
            return rootTarget;

        Vector3 segment = middle.Position - root.Position;
        float modelLength = segment.Length();
        segment = end.Position - middle.Position;
        modelLength += segment.Length();

        Vector3 direction = middleTarget.Value - rootTarget.Value;
        float targetLength = direction.Length() + (endTarget.Value - middleTarget.Value).Length();
        // Model segments 3 and 4 give 7, and target segments 5 (root to middle, along +X) and 4
        // give 9. So the root moves 9 − 7 = 2 along +X; a shorter target moves it the other way.
        return rootTarget.Value + VectorExtensions2.Normalized( direction ) * (targetLength - modelLength);
    }

    private void SetHeadTargets( RetargetInput.HeadTarget head )
    {
        chainSolver.SetTarget( BoneId.Head, head.FacePosition );
        chainSolver.SetTarget( BoneId.HeadTop, head.TopPosition );
    }

    public void AddBonesTo( IPoseTarget target )
    {
        foreach (ChainSolver.ChainNode node in chainSolver.GetNodes())
            target.ApplyPose( node.GetBone() );
    }

    private void CopySolvedBones()
    {
        foreach (ChainSolver.ChainNode node in chainSolver.GetNodes())
        {
            // .Value throws when a node has no solved position or rotation, so Solve has to fill
            // every node.
            node.GetBone().Position = node.GetSolvedPosition().Value;
            node.GetBone().SetRotation( node.GetSolvedRotation().Value );
        }
    }

    private void WriteResult( IPoseTarget target )
    {
        foreach (ChainSolver.ChainNode node in chainSolver.GetNodes())
        {
            Bone bone = node.GetBone();
            // Only rotations are written per bone; a position is set just once, from slot 01, and
            // only with HasSpine.
            target.SetRotation( bone.GetBoneIndex(), bone.GetRotation() );
        }
        if (flags.HasSpine)
            target.SetPosition( connectors.Slot01.Position );
    }

    /// <summary>
    /// Chooses which solvers the constructor builds; they are fixed for the retargeter's lifetime.
    /// </summary>
    public struct RetargetFlags
    {
        public bool HasSpine;
        public bool HasArms;
        public bool HasPrimary;
        public bool HasSecondary;
        public bool HasPrimaryLimit;
        public bool HasSecondaryLimit;
        public bool UseSmoothing;
    }

    public sealed class RetargetInput
    {
        public BoneVectors Body;
        public HeadTarget Head;
        public ShoulderTarget LeftShoulder;
        public ShoulderTarget RightShoulder;
        public ArmTarget LeftArm;
        public ArmTarget RightArm;

        public sealed class BoneVectors
        {
            public Vector3? Hips;
            public Vector3? Spine;
            public Vector3? Abdomen;
            public Vector3? Chest;
            public Vector3? Neck;
            public Vector3? Head;
            public Vector3? ThighRight;
            public Vector3? ClavicleLeft;
            public Vector3? ClavicleRight;
            public Vector3? ShoulderLeft;
            public Vector3? ShoulderRight;
        }

        public sealed class ShoulderTarget
        {
            public float? PitchLimit;
            public float? YawLimit;
            public Vector3? UpperPosition;
            public Vector3? LowerPosition;
        }

        public sealed class ArmTarget
        {
            public float? Pitch;
            public float? Yaw;
            public Vector3? Upper;
            public Vector3? Lower;
            public Vector3? Wrist;
        }

        public sealed class HeadTarget
        {
            public Vector3? FacePosition;
            public Vector3? TopPosition;
        }
    }
}

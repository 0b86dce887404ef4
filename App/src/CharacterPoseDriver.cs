/*
 * Drives a skeleton pose solve on the GPU. It loads six compute effects, fills per-joint records
 * and a matching array of parent rotations on the CPU, uploads them to structured buffers, and
 * dispatches the effects in a fixed order. ApplyOptions is the setup path: it derives
 * TrackingState from the viewport and calibration flags, adds joint constraints to Solver,
 * rebuilds the arm and leg helpers, and lays out body, spine and limb records while advancing the
 * shared BufferOffset so each constraint gets its own slots. RenderPasses reads the counts that
 * setup leaves behind (ChainCount, JointCursor, JointCount), so it must run after ApplyOptions.
 */
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using SharpDX;
using SharpDX.Toolkit.Graphics;

public abstract class CharacterPoseDriver : SkeletonRenderer, IBuffered<Quaternion>, IFloatBufferProvider, AnimationLayer
{
    /// <summary>
    /// Each effect is loaded in the constructor, given a technique in ApplyTechniques and released
    /// in Dispose.
    /// </summary>
    protected readonly Effect BodyEffect2;
    protected readonly Effect SpineEffect;
    protected readonly Effect FootEffect;
    protected readonly Effect ArmEffect;
    protected readonly Effect ShoulderEffect;
    protected readonly Effect LimbEffect;
    /// <summary>
    /// Sized to boneRotations.Length, so UploadJointData can copy the whole array in one call.
    /// </summary>
    protected readonly SharpDX.Toolkit.Graphics.Buffer<Quaternion> BoneRotationBuffer;
    protected readonly SharpDX.Toolkit.Graphics.Buffer<Vector3> BonePositionBuffer;
    /// <summary>
    /// Indexed by the same cursor as JointRecords. Every Add*Constraints step writes a record and
    /// its rotation at one index before incrementing the cursor.
    /// </summary>
    protected readonly Quaternion[] boneRotations;
    /// <summary>
    /// The arm and leg helpers are rebuilt from the selected character on every ApplyOptions call.
    /// </summary>
    protected ArmSolver LeftArm;
    protected ArmSolver RightArm;
    protected ShinTracker LeftLeg;
    protected ShinTracker RightLeg;
    /// <summary>
    /// Assigned only when LockFootOrientation holds; otherwise these keep whatever they held before
    /// and are still sent to FootEffect.
    /// </summary>
    protected Quaternion LeftFootRotation;
    protected Quaternion RightFootRotation;
    protected CharacterPoseDriver.TrackingState Tracking;
    /// <summary>
    /// Set to true in SetupJoints before the arms are added and cleared after each arm, so
    /// AddArmConstraints can tell the first arm from the second.
    /// </summary>
    private bool isFirstArm;

    /// <summary>
    /// The new modifier hides the base member of the same name rather than overriding it.
    /// </summary>
    public new abstract void Initialize(CharacterViewport viewport);

    protected CharacterPoseDriver(SharpDX.Toolkit.Content.ContentManager content)
        : base(content)
    {
        // Each asset name is the field's own name, so renaming a field changes which effect asset
        // gets loaded.
        BodyEffect2 = content.LoadEffect(nameof(BodyEffect2));
        SpineEffect = content.LoadEffect(nameof(SpineEffect));
        FootEffect = content.LoadEffect(nameof(FootEffect));
        ArmEffect = content.LoadEffect(nameof(ArmEffect));
        ShoulderEffect = content.LoadEffect(nameof(ShoulderEffect));
        LimbEffect = content.LoadEffect(nameof(LimbEffect));
        // One rotation for each joint record, at the record's cursor index.
        boneRotations = new Quaternion[JointRecords.Length];
        BoneRotationBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Quaternion>(GraphicsDevice, boneRotations.Length, true);
        BonePositionBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Vector3>(GraphicsDevice, SampleCount(), true);
    }

    /// <summary>
    /// Stored in degrees. SetupBodyConstraints converts them to radians for the GPU, while
    /// ApplyOptions passes them unconverted to Solver.AddJointConstraint.
    /// </summary>
    protected float RootLimitYZ;
    protected float RootLimitX;
    protected float ChestLimit;
    protected float FootLimit;

    /// <summary>
    /// Every effect except SpineEffect uses the technique named for the current Generation. The
    /// spine technique name is built from one of two prefixes, chosen by the spine option, plus an
    /// optional suffix when UseAlternate is set, plus the Generation number.
    /// </summary>
    protected override void ApplyTechniques()
    {
        base.ApplyTechniques();
        string tchq = GetTechniqueName(Generation);
        BodyEffect2.CurrentTechnique = BodyEffect2.Techniques[tchq];
        LimbEffect.CurrentTechnique = LimbEffect.Techniques[tchq];
        FootEffect.CurrentTechnique = FootEffect.Techniques[tchq];
        ArmEffect.CurrentTechnique = ArmEffect.Techniques[tchq];
        ShoulderEffect.CurrentTechnique = ShoulderEffect.Techniques[tchq];
        // With no scene the spine technique stays as it was, because the spine option cannot be
        // read.
        if (scene == null) return;

        if (scene.TrackingOptions.SpineOptions == SpineTrackingOptions.FLEXIBLE_SPINE)
            SpineEffect.CurrentTechnique = SpineEffect.Techniques[ResourceStrings4.GetString(-194626612) + (UseAlternate ? ResourceStrings4.GetString(-194627231) : string.Empty) + Generation.ToString()];
        else
            SpineEffect.CurrentTechnique = SpineEffect.Techniques[ResourceStrings4.GetString(-194626596) + (UseAlternate ? ResourceStrings4.GetString(-194627231) : string.Empty) + Generation.ToString()];
    }

    /// <summary>
    /// Buffers are released first, then effects, and the base class last.
    /// </summary>
    public override void Dispose()
    {
        DisposableHelper.SafeDispose(new object[]
        {
            BoneRotationBuffer,
            BonePositionBuffer
        });
        DisposableHelper.SafeDispose(new object[]
        {
            BodyEffect2,
            SpineEffect,
            FootEffect,
            ArmEffect,
            ShoulderEffect,
            LimbEffect
        });
        base.Dispose();
    }

    /// <summary>
    /// Starts at 100 iterations. It adds 50 when shoulder tracking is on and an arm is rotated, and
    /// 50 more for head tracking, then scales by 1.2 and truncates. With both additions, 200 × 1.2
    /// = 240 is passed to ScaleToSpeed; with only the head, 150 × 1.2 = 180.
    /// </summary>
    public override int GetMaxIterations()
    {
        TrackingFlags flags = options.Calibration;
        int iTCnt = 100;
        if (scene.ShoulderTrackingEnabled)
        {
            if (flags.IsAnyArmRotated())
                iTCnt += 50;
        }

        if (Tracking.TrackHead) iTCnt += 50;

        return ScaleToSpeed((int)(iTCnt * 1.2));
    }

    /// <summary>
    /// Adds per-limb counts to the base count. Under SmoothTrajectory each calibrated arm
    /// contributes its ShoulderIndex, plus one extra when the spine is super flexible and an arm is
    /// rotated; otherwise each arm contributes its ElbowIndex. Each calibrated leg adds its
    /// ValueCount. ApplyDepthParameter writes this total to BodyEffect2.
    /// </summary>
    public override int GetFeatureCount()
    {
        TrackingFlags flags = options.Calibration;
        int hlt = base.GetFeatureCount();
        if (options.SmoothTrajectory)
        {
            if (flags.LeftArm) hlt += LeftArm.ShoulderIndex;
            if (flags.RightArm) hlt += RightArm.ShoulderIndex;

            if (options.SpineOptions == SpineTrackingOptions.SUPER_FLEXIBLE_SPINE
                && flags.IsAnyArmRotated()) hlt += 1;
        }
        else
        {
            if (flags.LeftArm) hlt += LeftArm.ElbowIndex;
            if (flags.RightArm) hlt += RightArm.ElbowIndex;
        }
        if (flags.LeftLeg) hlt += LeftLeg.ValueCount;
        if (flags.RightLeg) hlt += RightLeg.ValueCount;

        return hlt;
    }

    /// <summary>
    /// LockFootOrientation and AdjustShoulders are the negations of the viewport's foot and
    /// shoulder toggles, so exactly one of TrackShoulders and AdjustShoulders holds. TrackFeet also
    /// needs a rotated leg, so a false LockFootOrientation does not imply TrackFeet. ConstrainChest
    /// and ConstrainSpine both mirror the Torso flag.
    /// </summary>
    protected virtual void UpdateTrackingState(CharacterViewport viewport)
    {
        Tracking.Reserved = false;
        bool trackHead = viewport.HeadTrackingEnabled && options.Calibration.Head;
        Tracking.TrackHead = trackHead;
        Tracking.ConstrainChest = options.Calibration.Torso;
        Tracking.TrackFeet = viewport.FootTrackingEnabled && options.Calibration.IsAnyLegRotated();
        Tracking.LockFootOrientation = !viewport.FootTrackingEnabled;
        Tracking.ConstrainSpine = options.Calibration.Torso;
        Tracking.TrackShoulders = viewport.ShoulderTrackingEnabled;
        Tracking.AdjustShoulders = !viewport.ShoulderTrackingEnabled;
    }

    protected override void ApplyOptions(CharacterViewport viewport)
    {
        ConfigureCost(viewport);
        // Must run before the constraint setup below, because every later step reads Tracking.
        UpdateTrackingState(viewport);
        Character3D c = setup.GetSelectedCharacter();
        LimitRadians = MathUtil.DegreesToRadians(LimitDegrees);

        TrackingFlags flags = options.Calibration;
        // With torso calibration, root and chest limits are added to the existing Solver. Without
        // it, Solver is replaced by a fresh CharacterPoseApplier with zero values, and any later
        // constraints, such as the foot limits, go to that new instance.
        if (flags.Torso)
        {
            Solver.AddJointConstraint(c.Root, RootLimitYZ, RootLimitX, RootLimitYZ, viewport.JointLimitsType);
            if (Tracking.ConstrainChest)
                Solver.AddJointConstraint(c.Chest, ChestLimit, ChestLimit, ChestLimit, viewport.JointLimitsType);
        }
        else
        {
            Solver = new CharacterPoseApplier(c, setup.GetSelectedPose(), 0d, 0d, 0d);
        }
        LeftArm = new ArmSolver(c.LForearm, LimitDegrees);
        RightArm = new ArmSolver(c.RForearm, LimitDegrees);
        LeftLeg = new ShinTracker(c.LShin, LimitDegrees);
        RightLeg = new ShinTracker(c.RShin, LimitDegrees);

        // The foot constraint gives no range on its third axis, matching the zero middle limit
        // used for feet in SetupBodyConstraints.
        if (Tracking.TrackFeet)
        {
            if (flags.LeftLeg)
                Solver.AddJointConstraint(c.LFoot, FootLimit, FootLimit, 0f, viewport.JointLimitsType);
            if (flags.RightLeg)
                Solver.AddJointConstraint(c.RFoot, FootLimit, FootLimit, 0f, viewport.JointLimitsType);
        }
        else if (Tracking.LockFootOrientation)
        {
            // When foot tracking is off, the current absolute foot rotations are captured from the
            // selected pose and later sent to FootEffect as the orientations to hold.
            LeftFootRotation = c.LFoot.GetAbsoluteRotation(setup.GetSelectedPose());
            RightFootRotation = c.RFoot.GetAbsoluteRotation(setup.GetSelectedPose());
        }

        // The helpers are solved against the selected pose before their axes are read below.
        LeftArm.SolveClavicle(setup.GetSelectedPose());
        RightArm.SolveClavicle(setup.GetSelectedPose());
        LeftLeg.UpdateAngle(setup.GetSelectedPose());
        RightLeg.UpdateAngle(setup.GetSelectedPose());

        // BufferOffset restarts at zero and each constraint claims slots from it. With torso and
        // chest on, this line moves it to 3, the root entry then starts at 3 and the chest at 6,
        // and it reaches 9 before the limbs are laid out.
        BufferOffset = 0u;
        BodyEffect2.Parameters[ResourceStrings4.GetString(-194626577)].SetValue(new float[] { LimbLength, LimbLength, LimbLength, 0f });
        if (flags.Torso)
            BufferOffset += 3u;
        // The order is fixed: body chains, then spine, then limb joints, each consuming offsets
        // after the previous step.
        SetupBodyConstraints(c);
        if (Tracking.ConstrainSpine)
        {
            SetupSpineConstraints(c);
        }
        SetupJoints(c);

        FootEffect.Parameters[ResourceStrings4.GetString(-194626569)].SetValue((uint)c.Root.GetDepth());
        FootEffect.Parameters[ResourceStrings4.GetString(-194627066)].SetValue(Tracking.LockFootOrientation);
        // Paired arrays put the calibrated side first. When the left leg flag is off, the right
        // leg's axis, depth and rotation sit at index 0, so a single-group FootEffect dispatch
        // reaches that leg's entries.
        if (flags.LeftLeg)
        {
            FootEffect.Parameters[ResourceStrings4.GetString(-194627037)].SetValue(new[] { LeftLeg.GetBendAxis(), RightLeg.GetBendAxis() });
            FootEffect.Parameters[ResourceStrings4.GetString(-194626996)].SetValue(new[] { (uint)c.LFoot.GetDepth(), (uint)c.RFoot.GetDepth() });
            FootEffect.Parameters[ResourceStrings4.GetString(-194626978)].SetValue(new[] { LeftFootRotation, RightFootRotation });
        }
        else
        {
            FootEffect.Parameters[ResourceStrings4.GetString(-194627037)].SetValue(new[] { RightLeg.GetBendAxis(), LeftLeg.GetBendAxis() });
            FootEffect.Parameters[ResourceStrings4.GetString(-194626996)].SetValue(new[] { (uint)c.RFoot.GetDepth(), (uint)c.LFoot.GetDepth() });
            FootEffect.Parameters[ResourceStrings4.GetString(-194626978)].SetValue(new[] { RightFootRotation, LeftFootRotation });
        }
        // Arms follow the same side-first layout, with four rest directions and rotations ordered
        // upper then lower for the first side, then the second.
        if (flags.LeftArm)
        {
            ArmEffect.Parameters[ResourceStrings4.GetString(-194626949)].SetValue(new[] { LeftArm.GetArmAxis(), RightArm.GetArmAxis() });
            ArmEffect.Parameters[ResourceStrings4.GetString(-194626939)].SetValue(new[] { (uint)c.LClavicle.GetDepth(), (uint)c.RClavicle.GetDepth() });
            ArmEffect.Parameters[ResourceStrings4.GetString(-194626901)].SetValue(new[]
                                                            {
                                                                LeftArm.GetUpperBone().GetRestDirection(), LeftArm.GetLowerBone().GetRestDirection(),
                                                                RightArm.GetUpperBone().GetRestDirection(), RightArm.GetLowerBone().GetRestDirection()
                                                            });
            ArmEffect.Parameters[ResourceStrings4.GetString(-194626895)].SetValue(new[]
                                                            {
                                                                LeftArm.GetUpperBone().GetRestRotation(), LeftArm.GetLowerBone().GetRestRotation(),
                                                                RightArm.GetUpperBone().GetRestRotation(), RightArm.GetLowerBone().GetRestRotation()
                                                            });
            ShoulderEffect.Parameters[ResourceStrings4.GetString(-194626874)].SetValue(new[] { LeftArm.GetShoulderAxis(), RightArm.GetShoulderAxis() });
            ShoulderEffect.Parameters[ResourceStrings4.GetString(-194626939)].SetValue(new[] { (uint)c.LClavicle.GetDepth(), (uint)c.RClavicle.GetDepth() });
            // The sign pair swaps along with the side order, so the left arm always gets -1 and
            // the right arm +1 whichever comes first.
            ShoulderEffect.Parameters[ResourceStrings4.GetString(-194626842)].SetValue(new[] { -1f, 1f });
        }
        else
        {
            ArmEffect.Parameters[ResourceStrings4.GetString(-194626949)].SetValue(new[] { RightArm.GetArmAxis(), LeftArm.GetArmAxis() });
            ArmEffect.Parameters[ResourceStrings4.GetString(-194626939)].SetValue(new[] { (uint)c.RClavicle.GetDepth(), (uint)c.LClavicle.GetDepth() });
            ArmEffect.Parameters[ResourceStrings4.GetString(-194626901)].SetValue(new[]
                                                            {
                                                                RightArm.GetUpperBone().GetRestDirection(), RightArm.GetLowerBone().GetRestDirection(),
                                                                LeftArm.GetUpperBone().GetRestDirection(), LeftArm.GetLowerBone().GetRestDirection()
                                                            });
            ArmEffect.Parameters[ResourceStrings4.GetString(-194626895)].SetValue(new[]
                                                            {
                                                                RightArm.GetUpperBone().GetRestRotation(), RightArm.GetLowerBone().GetRestRotation(),
                                                                LeftArm.GetUpperBone().GetRestRotation(), LeftArm.GetLowerBone().GetRestRotation()
                                                            });
            ShoulderEffect.Parameters[ResourceStrings4.GetString(-194626874)].SetValue(new[] { RightArm.GetShoulderAxis(), LeftArm.GetShoulderAxis() });
            ShoulderEffect.Parameters[ResourceStrings4.GetString(-194626939)].SetValue(new[] { (uint)c.RClavicle.GetDepth(), (uint)c.LClavicle.GetDepth() });
            ShoulderEffect.Parameters[ResourceStrings4.GetString(-194626842)].SetValue(new[] { 1f, -1f });
        }
        // Runs last, so the feature count uses the helpers rebuilt above.
        ApplyDepthParameter();
    }

    protected override void ApplyDepthParameter()
    {
        BodyEffect2.Parameters[ResourceStrings4.GetString(-194627215)].SetValue(GetFeatureCount());
        base.ApplyDepthParameter();
    }

    /// <summary>
    /// Legs are laid out first. The cursor value after the legs is sent to both arm-related effects
    /// as the index where arm records begin, along with the number of records per arm: 3 with
    /// shoulder tracking, else 2. With both legs and both arms under shoulder tracking, that start
    /// index is 4, JointCursor ends at 10 and JointCount at 2.
    /// </summary>
    protected override void SetupJoints(Character3D ss)
    {
        JointCursor = 0;
        JointCount = 0;
        TrackingFlags flags = options.Calibration;
        if (flags.LeftLeg)
            AddLegConstraints(LeftLeg, ref JointCursor, ref BufferOffset);
        if (flags.RightLeg)
            AddLegConstraints(RightLeg, ref JointCursor, ref BufferOffset);
        ArmEffect.Parameters[ResourceStrings4.GetString(-194626756)].SetValue((uint)JointCursor);
        ArmEffect.Parameters[ResourceStrings4.GetString(-194628337)].SetValue((uint)(Tracking.TrackShoulders ? 3 : 2));
        ShoulderEffect.Parameters[ResourceStrings4.GetString(-194626756)].SetValue((uint)JointCursor);
        ShoulderEffect.Parameters[ResourceStrings4.GetString(-194628337)].SetValue((uint)(Tracking.TrackShoulders ? 3 : 2));
        isFirstArm = true;
        if (flags.LeftArm)
            AddArmConstraints(LeftArm, ref JointCursor, ref BufferOffset);
        if (flags.RightArm)
            AddArmConstraints(RightArm, ref JointCursor, ref BufferOffset);
        // Head joints are added after the arms, so they do not shift the arm start index sent
        // above.
        if (Tracking.TrackHead)
            AddTrackedJoints(ss);
        // Upload happens only after every record and rotation has been written.
        UploadJointData();
    }

    protected override void UploadJointData()
    {
        base.UploadJointData();
        // The whole rotation array is rewritten from index 0, discarding the previous buffer
        // contents.
        BoneRotationBuffer.SetData(boneRotations, 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
    }

    /// <summary>
    /// Adds two records, parent frame then child frame, so the cursor advances by 2 and the offset
    /// by 4.
    /// </summary>
    private void AddLegConstraints(ShinTracker leg, ref int cursor, ref uint offset)
    {
        FillBoneRecord(leg.GetParentFrame(), ref JointRecords[cursor], ref offset);
        boneRotations[cursor++] = leg.GetParentFrame().GetParentRotation();
        FillBoneRecord(leg.GetChildFrame(), ref JointRecords[cursor], ref offset);
        boneRotations[cursor++] = leg.GetChildFrame().GetParentRotation();
    }

    private void AddArmConstraints(ArmSolver arm, ref int cursor, ref uint offset)
    {
        // Reserves one extra slot before the first arm only; this matches the single extra feature
        // counted in GetFeatureCount.
        if (Tracking.TrackShoulders && options.SpineOptions == SpineTrackingOptions.SUPER_FLEXIBLE_SPINE && isFirstArm)
            offset++;

        FillBoneRecord(arm.GetUpperBone(), ref JointRecords[cursor], ref offset);
        boneRotations[cursor++] = arm.GetUpperBone().GetParentRotation();
        FillBoneRecord(arm.GetLowerBone(), ref JointRecords[cursor], ref offset);
        boneRotations[cursor++] = arm.GetLowerBone().GetParentRotation();
        if (Tracking.TrackShoulders)
        {
            if (options.SpineOptions == SpineTrackingOptions.SUPER_FLEXIBLE_SPINE)
            {
                // In super-flexible mode the twist record's EndOffset is pulled back by 6 for the
                // first arm and by 11 for the second, and the shared offset is stepped back by
                // one.
                FillJointRecord(arm.GetTwistFrame(), ref JointRecords[cursor], ref offset, false);
                JointRecords[cursor].EndOffset -= (uint)(isFirstArm ? 6 : 11);
                offset--;
            }
            else
            {
                FillJointRecord(arm.GetTwistFrame(), ref JointRecords[cursor], ref offset, true);
            }

            // Registers the twist joint in the compact JointIds/JointIndices lists with its record
            // index; SkinEffect is dispatched once per entry. The stored rotation is the lower
            // bone's parent rotation.
            JointIds[JointCount] = (uint)arm.GetTwistFrame().Bone().GetDepth();
            JointIndices[JointCount] = (uint)cursor;
            JointCount++;
            boneRotations[cursor++] = arm.GetLowerBone().GetParentRotation();
        }
        isFirstArm = false;
    }

    /// <summary>
    /// Each bone claims two consecutive offset slots. Starting at offset 3, the record gets start 3
    /// and end 4, and the next record starts at 5.
    /// </summary>
    private void FillBoneRecord(BoneTransform bone, ref JointRecord record, ref uint offset)
    {
        record.BoneId = (uint)bone.Bone().GetDepth();
        record.Length = bone.LimitRadians();
        record.StartOffset = offset;
        record.EndOffset = offset + 1u;
        record.EndPoint = bone.Direction();
        record.StartPoint = bone.GetBindVectorA();
        record.MidPoint = bone.GetBindVectorB();
        record.Basis = bone.GetBindVectorC();
        record.Rotation = bone.GetBindRotation();
        record.IsSingle = false;
        offset += 2u;
    }

    private void SetupSpineConstraints(Character3D ss)
    {
        // Passes the middle spine's T-pose rotation and the depths of the lower spine, middle
        // spine and chest.
        SpineEffect.Parameters[ResourceStrings4.GetString(-194628334)].SetValue(ss.TPose.Rotations[ss.MiddleSpine.GetDepth()]);
        SpineEffect.Parameters[ResourceStrings4.GetString(-194628303)].SetValue(ss.LowerSpine.GetDepth());
        SpineEffect.Parameters[ResourceStrings4.GetString(-194626440)].SetValue(ss.MiddleSpine.GetDepth());
        SpineEffect.Parameters[ResourceStrings4.GetString(-194628281)].SetValue(ss.Chest.GetDepth());
    }

    /// <summary>
    /// Builds up to five constraint chains (root, chest, left foot, right foot, head) in arrays of
    /// five, with three axes per chain, hence 15 axes. Root limits are ordered X, YZ, YZ. Without
    /// torso calibration the root entry is zeroed and ChainCount starts at 0, so the next chain
    /// overwrites slot 0.
    /// </summary>
    private void SetupBodyConstraints(Character3D ss)
    {
        float rootX = MathUtil.DegreesToRadians(RootLimitX);
        float rootYZ = MathUtil.DegreesToRadians(RootLimitYZ);
        uint[] boneIds = new uint[] { (uint)ss.Root.GetDepth(), 0u, 0u, 0u, 0u };
        Vector3[] limits = new Vector3[] { new Vector3(rootX, rootYZ, rootYZ), Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero };
        uint[] offsets = new uint[] { BufferOffset, 0u, 0u, 0u, 0u };
        TrackingFlags flags = options.Calibration;
        if (flags.Torso)
        {
            BufferOffset += 3u;
            ChainCount = 1;
        }
        else
        {
            ChainCount = 0;
            boneIds[0] = 0u;
            limits[0] = Vector3.Zero;
        }

        Vector3[] axes = new Vector3[15];
        int axisIdx = 0;
        if (flags.Torso)
        {
            // C# evaluates arguments left to right, so the three axIdx++ references fill three
            // consecutive axis slots.
            SkeletonJointLimit.ComputeAxes(ss.Root.RotationInBindPose, ref axes[axisIdx++], ref axes[axisIdx++], ref axes[axisIdx++]);
        }
        if (Tracking.ConstrainChest)
        {
            float chest = MathUtil.DegreesToRadians(ChestLimit);
            boneIds[ChainCount] = (uint)ss.Chest.GetDepth();
            limits[ChainCount] = new Vector3(chest, chest, chest);
            offsets[ChainCount] = BufferOffset;
            BufferOffset += 3u;
            ChainCount++;
            SkeletonJointLimit.ComputeAxes(ss.Chest.RotationInBindPose, ref axes[axisIdx++], ref axes[axisIdx++], ref axes[axisIdx++]);
        }
        // Each foot claims two offset slots and gets no limit on its middle axis, while the other
        // chains claim three slots.
        if (Tracking.TrackFeet)
        {
            float foot = MathUtil.DegreesToRadians(FootLimit);
            if (flags.LeftLeg)
            {
                boneIds[ChainCount] = (uint)ss.LFoot.GetDepth();
                offsets[ChainCount] = BufferOffset;
                limits[ChainCount] = new Vector3(foot, 0f, foot);
                SkeletonJointLimit.ComputeAxes(ss.LFoot.RotationInBindPose, ref axes[axisIdx++], ref axes[axisIdx++], ref axes[axisIdx++]);
                ChainCount++;
                BufferOffset += 2u;
            }
            if (flags.RightLeg)
            {
                boneIds[ChainCount] = (uint)ss.RFoot.GetDepth();
                offsets[ChainCount] = BufferOffset;
                limits[ChainCount] = new Vector3(foot, 0f, foot);
                SkeletonJointLimit.ComputeAxes(ss.RFoot.RotationInBindPose, ref axes[axisIdx++], ref axes[axisIdx++], ref axes[axisIdx++]);
                ChainCount++;
                BufferOffset += 2u;
            }
        }
        // Head limits are skipped for depth video. The solver receives the limit in degrees and
        // the GPU receives it in radians, using the LimitRadians value set in ApplyOptions.
        if (Tracking.TrackHead && !scene.IsDepthVideo)
        {
            Solver.AddJointConstraint(setup.GetSelectedCharacter().Head, LimitDegrees, LimitDegrees, LimitDegrees, scene.JointLimitsType);
            boneIds[ChainCount] = (uint)ss.Head.GetDepth();
            offsets[ChainCount] = BufferOffset;
            limits[ChainCount] = new Vector3(LimitRadians, LimitRadians, LimitRadians);
            SkeletonJointLimit.ComputeAxes(ss.Head.RotationInBindPose, ref axes[axisIdx++], ref axes[axisIdx++], ref axes[axisIdx++]);
            ChainCount++;
            BufferOffset += 3u;
        }
        // All five entries are uploaded whatever ChainCount is; unused entries keep their zero
        // values.
        BodyEffect.Parameters[ResourceStrings4.GetString(-194627162)].SetValue(boneIds);
        BodyEffect.Parameters[ResourceStrings4.GetString(-194627147)].SetValue(offsets);
        BodyEffect.Parameters[ResourceStrings4.GetString(-194627108)].SetValue(limits);
        BodyEffect.Parameters[ResourceStrings4.GetString(-194627078)].SetValue(axes);
    }

    /// <summary>
    /// Dispatch order follows the setup data. The core pass always runs with 65 groups. A body or
    /// frame pass comes next, then one group per chain, then the spine pass, then passes sized by
    /// JointCursor and JointCount, and finally the feet and arms. Limb passes get one group per
    /// record, and foot and arm passes get one group per rotated side.
    /// </summary>
    public override void RenderPasses()
    {
        TrackingFlags flags = options.Calibration;
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(CoreEffect, 1, 65);
        if (flags.Torso)
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(BodyEffect2, 1, 4);
        else
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(FrameEffect, 1, 1);
        if (ChainCount > 0)
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(BodyEffect, 1, ChainCount);
        if (Tracking.ConstrainChest)
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(SpineEffect, 1);
        if (JointCursor > 0)
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(SecondaryEffect, 1, JointCursor);
        if (JointCount > 0)
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(SkinEffect, 1, JointCount);
        if (JointCursor > 0)
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(LimbEffect, 1, JointCursor);
        if (flags.AreBothLegsRotated())
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(FootEffect, 1, 2);
        else if (flags.IsAnyLegRotated())
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(FootEffect, 1, 1);
        // The shoulder pass runs before the arm pass. The return skips the single-arm block, so
        // arms are never dispatched twice.
        if (flags.AreBothArmsRotated())
        {
            if (Tracking.AdjustShoulders)
                GraphicsDeviceExtensions.ApplyComputeAndDispatch(ShoulderEffect, 1, 2);
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(ArmEffect, 1, 2);
            return;
        }
        if (flags.IsAnyArmRotated())
        {
            if (Tracking.AdjustShoulders)
                GraphicsDeviceExtensions.ApplyComputeAndDispatch(ShoulderEffect, 1, 1);
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(ArmEffect, 1, 1);
        }
    }

    /// <summary>
    /// CPU corrections to the solved pose, applied in order: foot locks, foot limits, toe limits,
    /// hand limits.
    /// </summary>
    public override void OnPoseApplied(Pose3D result)
    {
        ApplyFootLocks(result);
        ApplyFootLimits(result);
        ApplyToeLimits(result);
        ApplyHandLimits(result);
    }

    protected void ApplyFootLocks(Pose3D result)
    {
        // Only without depth data: each calibrated foot is reset to its T-pose rotation and the
        // matching shin is re-optimized with a zero value under the current joint limits mode.
        if (!options.UseDepth)
        {
            Character3D ss = setup.GetSelectedCharacter();
            if (options.Calibration.LeftLeg)
            {
                result.Rotations[ss.LFoot.GetDepth()] = ss.TPose.Rotations[ss.LFoot.GetDepth()];
                PoseOptimizer.Optimize(setup.GetSelectedCharacter().LShin, result, 0f, setup.GetTrackingOptions().JointLimitsMode);
            }
            if (options.Calibration.RightLeg)
            {
                result.Rotations[ss.RFoot.GetDepth()] = ss.TPose.Rotations[ss.RFoot.GetDepth()];
                PoseOptimizer.Optimize(setup.GetSelectedCharacter().RShin, result, 0f, setup.GetTrackingOptions().JointLimitsMode);
            }
        }
    }

    /// <summary>
    /// Flags derived in UpdateTrackingState and read throughout setup and dispatch.
    /// </summary>
    protected struct TrackingState
    {
        public bool TrackHead;
        public bool ConstrainChest;
        public bool TrackFeet;
        public bool LockFootOrientation;
        public bool TrackShoulders;
        public bool AdjustShoulders;
        public bool ConstrainSpine;
        public bool Reserved;
    }
}

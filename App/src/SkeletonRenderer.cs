/*
 * Solves a character pose on the GPU through a chain of compute effects. ApplyOptions must run
 * before rendering: it picks each effect's technique for the current generation, resets the joint
 * cursors, registers neck (and, for depth video, head) joint records and writes head limits for
 * non-depth viewports. RenderPasses then dispatches the core, frame, body, secondary and skin
 * passes in that order. GetPose runs the active effect for frame 0 and rebuilds a Pose3D from the
 * 66 quaternions it reads back.
 */
using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using cytaRia;
using evveTix.CharacterAnimation;

public class SkeletonRenderer : PoseSolverBase, IDisposable, IBuffered<Quaternion>, IFloatBufferProvider, AnimationLayer
{
    /// <summary>
    /// Readback target for GetData2; the same array is returned on every call, so a caller that
    /// keeps it sees it overwritten by the next readback.
    /// </summary>
    protected Quaternion[] cachedRotations;
    protected readonly GraphicsDevice GraphicsDevice;
    protected readonly Buffer<float> WeightBuffer;
    protected readonly Buffer<Quaternion> PoseBuffer;
    protected readonly Buffer<Quaternion> ResultBuffer;
    protected readonly Effect CoreEffect;
    protected readonly Effect FrameEffect;
    protected Effect ActiveEffect;
    protected readonly Buffer<Quaternion> OutputBuffer;
    protected readonly Effect BodyEffect;
    /// <summary>
    /// Number of head-limit chains AddHeadLimits wrote; zero makes RenderPasses skip the body pass.
    /// </summary>
    protected int ChainCount;
    protected readonly Effect SecondaryEffect;
    protected readonly Buffer<JointRecord> JointBuffer;
    protected readonly Buffer<Quaternion> TransformBuffer;
    protected readonly Buffer<Vector3> OffsetBuffer;
    protected JointRecord[] JointRecords;
    protected readonly Effect SkinEffect;
    /// <summary>
    /// JointIndices and JointIds are parallel tables of capacity 4 indexed by JointCount, holding
    /// the record index and the bone depth of each tracked joint.
    /// </summary>
    protected uint[] JointIndices;
    protected uint[] JointIds;
    protected int JointCount;
    protected int ReservedCount;
    protected int Generation;
    protected bool UseAlternate;
    protected bool HasPendingUpdate;
    protected float LimbLength;
    protected float LimitRadians;
    /// <summary>
    /// Running slot offset shared by joint records and head-limit chains: a record takes 2 slots (1
    /// if single) and a chain takes 3; ConfigureCost resets it to 0.
    /// </summary>
    protected uint BufferOffset;
    /// <summary>
    /// Next free entry in JointRecords, also used as the group count for the secondary pass.
    /// </summary>
    protected int JointCursor;
    protected bool UseSimpleCost;
    protected float LimitDegrees;

    public int ValueCount() => GetFeatureCount();

    /// <summary>
    /// 66 slots: 65 joint rotations followed by the translation at index 65.
    /// </summary>
    public int SampleCount() => 66;

    public Buffer<Quaternion> GetBuffer() => GetResultBuffer();

    public Buffer<float> GetFloatBuffer() => GetWeightBuffer();

    public void Render()
    {
        RenderPasses();
    }

    public Quaternion[] GetData2(int frameIndex)
    {
        // The frame index is set on the active effect before a one-group dispatch, then
        // OutputBuffer is read back into cachedRotations.
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194625850)].SetValue((uint)frameIndex);
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(ActiveEffect, 1);
        OutputBuffer.GetData(cachedRotations);
        return cachedRotations;
    }

    public Buffer<Quaternion> GetResultBuffer() => ResultBuffer;

    public Buffer<float> GetWeightBuffer() => WeightBuffer;

    public int GenerationSize => Generation;

    /// <summary>
    /// Only 32, 64 and 128 name a technique; any other generation throws, so SetGeneration(false,
    /// 100) fails later, when ApplyTechniques runs.
    /// </summary>
    protected string GetTechniqueName(int generation)
    {
        switch (generation)
        {
            case 128:
                return UseAlternate ? ResourceStrings4.GetString(-194625808) : ResourceStrings4.GetString(-194625810);
            case 64:
                return UseAlternate ? ResourceStrings4.GetString(-194627284) : ResourceStrings4.GetString(-194627301);
            case 32:
                return UseAlternate ? ResourceStrings4.GetString(-194627257) : ResourceStrings4.GetString(-194627274);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Only records the values; the effects change when ApplyTechniques next runs through
    /// ApplyOptions.
    /// </summary>
    public void SetGeneration(bool useAlternate, int generation)
    {
        Generation = generation;
        UseAlternate = useAlternate;
        HasPendingUpdate = true;
    }

    protected virtual void ApplyTechniques()
    {
        string technique = GetTechniqueName(Generation);
        BodyEffect.CurrentTechnique = BodyEffect.Techniques[technique];
        SecondaryEffect.CurrentTechnique = SecondaryEffect.Techniques[technique];
        SkinEffect.CurrentTechnique = SkinEffect.Techniques[technique];
        CoreEffect.CurrentTechnique = CoreEffect.Techniques[technique];
        FrameEffect.CurrentTechnique = FrameEffect.Techniques[technique];
        // The active effect's technique depends only on UseAlternate, which appends a suffix to a
        // base name; the generation reaches it as a parameter instead.
        ActiveEffect.CurrentTechnique = ActiveEffect.Techniques[ResourceStrings4.GetString(-194524456) + (UseAlternate ? ResourceStrings4.GetString(-194627231) : string.Empty)];
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194632928)].SetValue((uint)Generation);
    }

    public virtual void Dispose()
    {
        DisposableHelper.SafeDispose(new object[] { WeightBuffer, PoseBuffer, ResultBuffer, TransformBuffer, JointBuffer, OffsetBuffer, OutputBuffer });
        DisposableHelper.SafeDispose(new object[] { BodyEffect, SecondaryEffect, SkinEffect, CoreEffect, FrameEffect, ActiveEffect });
    }

    public override int GetOutputCount() => 128;

    public override int GetMaxIterations() => 33;

    public override int GetFeatureCount()
    {
        // Each constraint adds two features and a null list adds none, so a base count of 10 with
        // two constraints gives 14.
        int constraintCount = Constraints != null ? Constraints.Count * 2 : 0;
        return base.GetFeatureCount() + constraintCount;
    }

    protected void ConfigureCost(CharacterViewport viewport)
    {
        // Base options come first and techniques next, so the effects match Generation before the
        // cost options and solver are set; BufferOffset is reset last so the joint records written
        // afterwards start at slot 0.
        base.ApplyOptions(viewport);
        ApplyTechniques();
        if (UseSimpleCost)
        {
            viewport.CostFunctionOptions.SetSelected(true);
        }
        else
        {
            viewport.CostFunctionOptions.SetToggleValue(CostFunctionKind.Default);
            viewport.CostFunctionOptions.SetActive(true);
            viewport.CostFunctionOptions.SetVisible(false);
            viewport.CostFunctionOptions.SetSelected(false);
        }
        LimitRadians = MathUtil.DegreesToRadians(LimitDegrees);
        // With UseLimbLength, all three lengths passed are LimbLength; otherwise all are zero.
        if (options.Solver.UseLimbLength)
        {
            Solver = new CharacterPoseApplier(setup.GetSelectedCharacter(), setup.GetSelectedPose(), LimbLength, LimbLength, LimbLength);
        }
        else
        {
            Solver = new CharacterPoseApplier(setup.GetSelectedCharacter(), setup.GetSelectedPose(), 0.0, 0.0, 0.0);
        }
        BufferOffset = 0u;
    }

    protected override void ApplyOptions(CharacterViewport viewport)
    {
        // ConfigureCost runs first to reset BufferOffset, and the cursors are cleared before
        // SetupJoints writes new records; the depth parameter is set last because GetFeatureCount
        // by then includes the constraints just added.
        ConfigureCost(viewport);
        Character3D character = setup.GetSelectedCharacter();
        JointCursor = 0;
        JointCount = 0;
        SetupJoints(character);
        // The head gets a tracked joint in AddTrackedJoints when scene.IsDepthVideo, and a
        // body-pass limit here when viewport.IsDepthVideo is false.
        if (!viewport.IsDepthVideo)
        {
            AddHeadLimits(character);
        }
        ApplyDepthParameter();
    }

    protected virtual void ApplyDepthParameter()
    {
        BodyEffect.Parameters[ResourceStrings4.GetString(-194627215)].SetValue(GetFeatureCount());
    }

    protected virtual void SetupJoints(Character3D character)
    {
        AddTrackedJoints(character);
        UploadJointData();
    }

    protected virtual void AddTrackedJoints(Character3D character)
    {
        // The new constraints are read back at indices 0 and 1, so this relies on Constraints
        // being empty beforehand. From offset 0 the neck record takes slots 0 and 1, leaving
        // BufferOffset at 2 and JointCount at 1; a depth-video head record then takes slots 2 and
        // 3.
        AddConstraint(setup.GetSelectedCharacter().Neck, LimitDegrees);
        FillJointRecord(Constraints[0], ref JointRecords[JointCursor], ref BufferOffset, false);
        JointIds[JointCount] = (uint)Constraints[0].Bone().GetDepth();
        JointIndices[JointCount] = (uint)JointCursor;
        JointCursor++;
        JointCount++;
        if (scene.IsDepthVideo)
        {
            AddConstraint(setup.GetSelectedCharacter().Head, LimitDegrees);
            FillJointRecord(Constraints[1], ref JointRecords[JointCursor], ref BufferOffset, false);
            JointIds[JointCount] = (uint)Constraints[1].Bone().GetDepth();
            JointIndices[JointCount] = (uint)JointCursor;
            JointCursor++;
            JointCount++;
        }
    }

    protected virtual void UploadJointData()
    {
        // The id and index tables go to the skin effect only when a joint exists, but all 12
        // records are always uploaded, discarding the previous contents.
        if (JointCount > 0)
        {
            SkinEffect.Parameters[ResourceStrings4.GetString(-194627199)].SetValue(JointIds);
            SkinEffect.Parameters[ResourceStrings4.GetString(-194627181)].SetValue(JointIndices);
        }
        JointBuffer.SetData(JointRecords, 0, 0, 0, SetDataOptions.Discard);
    }

    /// <summary>
    /// EndOffset is always StartOffset + 1, while the offset advances by 1 for a single record and
    /// by 2 otherwise; from offset 2 with single false, the record spans 2 and 3 and the next one
    /// starts at 4.
    /// </summary>
    protected void FillJointRecord(BoneAxisFrame frame, ref JointRecord record, ref uint offset, bool single)
    {
        record.BoneId = (uint)frame.Bone().GetDepth();
        record.Length = frame.LimitRadians();
        record.StartOffset = offset;
        record.EndOffset = offset + 1u;
        record.EndPoint = frame.Direction();
        record.StartPoint = frame.SideAxis();
        record.MidPoint = frame.NormalAxis();
        record.Basis = frame.worldDirection;
        record.Rotation = frame.restRotation;
        record.IsSingle = single;
        offset += single ? 1u : 2u;
    }

    private void AddHeadLimits(Character3D character)
    {
        // Writes one chain, the head, into slot 0 of five-entry tables whose other entries stay
        // zero; axes holds three vectors per chain, and only the first three are computed.
        ChainCount = 0;
        Solver.AddJointConstraint(setup.GetSelectedCharacter().Head, LimitDegrees, 3f * LimitDegrees, LimitDegrees, scene.JointLimitsType);
        uint[] boneIds = new uint[] { (uint)character.Head.GetDepth(), 0u, 0u, 0u, 0u };
        // The middle limit is three times the others, matching the 3f * LimitDegrees passed to the
        // solver above.
        Vector3[] limits = new Vector3[] { new Vector3(LimitRadians, 3f * LimitRadians, LimitRadians), Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero };
        // The chain starts at the current BufferOffset and takes 3 slots; after a non-depth neck
        // record it starts at 2 and leaves BufferOffset at 5.
        uint[] offsets = new uint[] { BufferOffset, 0u, 0u, 0u, 0u };
        var axes = new Vector3[15];
        Quaternion rotation = character.Head.RotationInBindPose;
        SkeletonJointLimit.ComputeAxes(rotation, ref axes[0], ref axes[1], ref axes[2]);
        ChainCount++;
        BufferOffset += 3u;
        BodyEffect.Parameters[ResourceStrings4.GetString(-194627162)].SetValue(boneIds);
        BodyEffect.Parameters[ResourceStrings4.GetString(-194627147)].SetValue(offsets);
        BodyEffect.Parameters[ResourceStrings4.GetString(-194627108)].SetValue(limits);
        BodyEffect.Parameters[ResourceStrings4.GetString(-194627078)].SetValue(axes);
    }

    public virtual void RenderPasses()
    {
        // Passes run in this fixed order; the core pass uses 65 groups, the pose's rotation count,
        // and the last three are skipped when their counts are zero.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(CoreEffect, 1, 65);
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(FrameEffect, 1, 1);
        if (ChainCount > 0)
        {
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(BodyEffect, 1, ChainCount);
        }
        if (JointCursor > 0)
        {
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(SecondaryEffect, 1, JointCursor);
        }
        if (JointCount > 0)
        {
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(SkinEffect, 1, JointCount);
        }
    }

    public void ReadResultRotations(Quaternion[] rotations)
    {
        ResultBuffer.GetData(rotations);
    }

    public void UploadWeights(float[] weights, Pose3D pose)
    {
        // Weights are uploaded before the pose, and each upload discards the previous buffer
        // contents.
        WeightBuffer.SetData(weights, 0, 0, 0, SetDataOptions.Discard);
        UploadPose(pose);
    }

    public void UploadPose(Pose3D pose)
    {
        var translation = new Quaternion(pose.Translation.X, pose.Translation.Y, pose.Translation.Z, 1f);
        // Rotations fill slots 0 to 64; the translation, with w set to 1, goes at byte offset
        // 1040, which is 65 quaternions of 16 bytes, so slot 65.
        PoseBuffer.SetData(GraphicsDevice, pose.Rotations, 0, 65, 0, SetDataOptions.Discard);
        PoseBuffer.SetData(GraphicsDevice, ref translation, 1040, SetDataOptions.Discard);
    }

    public Pose3D GetPose()
    {
        Pose3D pose;
        // With no features the GPU is not read, and the selected pose is cloned instead.
        if (GetFeatureCount() > 0)
        {
            Quaternion[] data = GetData2(0);
            pose = new Pose3D(65);
            // Slot 65 holds the translation; its w is ignored.
            Quaternion translation = data[65];
            pose.Translation.X = translation.X;
            pose.Translation.Y = translation.Y;
            pose.Translation.Z = translation.Z;
            Array.Copy(data, pose.Rotations, 65);
        }
        else
        {
            pose = setup.GetSelectedPose().Clone();
        }
        // Called in both branches; the base implementation does nothing.
        OnPoseApplied(pose);
        return pose;
    }

    public override void OnPoseApplied(Pose3D pose)
    {
    }

    /// <summary>
    /// Uploaded as-is into JointBuffer, so field order and types set the element layout the effects
    /// read.
    /// </summary>
    public struct JointRecord
    {
        public uint BoneId;
        public uint StartOffset;
        public uint EndOffset;
        public Vector3 StartPoint;
        public Vector3 MidPoint;
        public Vector3 EndPoint;
        public Vector3 Basis;
        public Quaternion Rotation;
        public float Length;
        public bool IsSingle;
    }

    /// <summary>
    /// Loads the effects and makes the buffers: one pose is 65 rotations plus the translation
    /// (SampleCount slots), the result holds a pose for each of up to 128 samples (the largest
    /// generation), and the joint tables hold the records the subclasses add (two per leg, three
    /// per arm, neck and head).
    /// </summary>
    public SkeletonRenderer(SharpDX.Toolkit.Content.ContentManager content)
    {
        GraphicsDevice = content.GetGraphicsDevice();
        CoreEffect = content.LoadEffect(nameof(CoreEffect));
        FrameEffect = content.LoadEffect(nameof(FrameEffect));
        ActiveEffect = content.LoadEffect(nameof(ActiveEffect));
        BodyEffect = content.LoadEffect(nameof(BodyEffect));
        SecondaryEffect = content.LoadEffect(nameof(SecondaryEffect));
        SkinEffect = content.LoadEffect(nameof(SkinEffect));
        // Generation starts at GetOutputCount(), 128, the largest valid size, and the
        // per-generation buffers below are sized from it (128 * 66 = 8448 elements), so 32 and 64
        // also fit.
        Generation = GetOutputCount();
        cachedRotations = new Quaternion[SampleCount()];
        // Room for 12 records and 4 joint ids; this class's AddTrackedJoints writes at most 2 of
        // each.
        JointRecords = new JointRecord[12];
        JointIds = new uint[4];
        JointIndices = new uint[4];
        PoseBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Quaternion>(GraphicsDevice, SampleCount(), true);
        OutputBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Quaternion>(GraphicsDevice, SampleCount(), true);
        ResultBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Quaternion>(GraphicsDevice, Generation * SampleCount(), true);
        WeightBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(GraphicsDevice, Generation * SampleCount(), true);
        TransformBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Quaternion>(GraphicsDevice, Generation * SampleCount(), true);
        OffsetBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Vector3>(GraphicsDevice, SampleCount(), true);
        // One element per record, so UploadJointData can write the whole JointRecords array.
        JointBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<JointRecord>(GraphicsDevice, JointRecords.Length, true);
    }
}

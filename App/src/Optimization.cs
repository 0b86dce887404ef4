using System;
using System.IO;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using cytaRia;
using velveMex;
using evveTix.CharacterAnimation;
using App.Views;

internal sealed class PoseOptimizer2 : ObjectiveFunction
{
    private BoneLimitSolver m_solver;
    private Character3D Character;
    private Pose3D m_pose;
    private Pose3D m_startPose;
    private Matrix[] m_absPoseSrc;
    private Vector3 m_posWorldSrc;
    private Vector3 m_posWorld;
    private float m_restStaticAngle;
    private Matrix[] m_absPose;
    private TimeSpan ElapsedTime = TimeSpan.Zero;

    public PoseOptimizer2(BoneLimitSolver solver, Pose3D pose, JointLimits.JointLimitsType jointLimits)
    {
        // An all-zero genotype means no offset from the starting position and angle. The result
        // before any evolution is therefore the unchanged start.
        SetParameters(new double[GetParameterCount()]);
        m_solver = solver;

        // Both poses are cloned. SolvePose rewrites m_pose on every evaluation, and m_startPose
        // must stay as the reference for the orientation error.
        m_startPose = pose.Clone();
        this.Character = solver.GetRootBone().Character;
        m_pose = pose.Clone();
        // Two separate absolute poses are built. m_absPoseSrc stays fixed as the solver's input,
        // while m_absPose is overwritten bone by bone during evaluation.
        m_absPoseSrc = Character.ToAbsolutePose(pose);
        m_posWorldSrc = solver.GetEndPositionFrom(m_absPoseSrc);
        m_absPose = Character.ToAbsolutePose(pose);
        m_posWorld = m_posWorldSrc;

        m_restStaticAngle = solver.ComputeAsymmetryFactor(m_pose, m_absPoseSrc, jointLimits);
    }

    /// <summary>
    /// This constructor runs the base constructor, then recentres the search on a given position
    /// and angle. This lets Refine continue from an earlier result instead of the pose's own end
    /// point.
    /// </summary>
    public PoseOptimizer2(BoneLimitSolver solver, Pose3D pose, Vector3 position, float absOffsetAngle, JointLimits.JointLimitsType jointLimits) : this(solver, pose, jointLimits)
    {
        m_posWorld = position;
        m_restStaticAngle = absOffsetAngle;
    }

    public override int GetParameterCount() => 4;

    public override bool IsValid() => false;

    public override double ComputeError(double[] vars)
    {
        Vector3 pos;
        float angle;
        ApplyParameters(vars, out pos, out angle);
        return Evaluate(pos, angle);
    }

    public void ApplyParameters(double[] vars, out Vector3 posOut, out float staticAngle)
    {
        int i = 0;
        // The four variables are offsets from m_posWorld and m_restStaticAngle, not absolute
        // values.
        posOut = m_posWorld;
        posOut.X += (float)vars[i++];
        posOut.Y += (float)vars[i++];
        posOut.Z += (float)vars[i++];
        // The fourth parameter is scaled by 10, so the search moves the angle ten times faster
        // than the position. For example, vars[3] = 0.5 adds 5 to the rest angle.
        staticAngle = m_restStaticAngle + 10f * (float)vars[i++];
    }

    public void GetResult(out Vector3 posOut, out float staticAngle)
    {
        ApplyParameters(GetParameters(), out posOut, out staticAngle);
    }

    private double Evaluate(Vector3 pos, float angle)
    {
        m_solver.SolvePose(pos, angle, m_pose, m_absPoseSrc);

        double front = GetOrientationError(m_startPose.Rotations[m_solver.GetRootBone().GetDepth()], m_pose.Rotations[m_solver.GetRootBone().GetDepth()]);
        double side = GetOrientationError(m_startPose.Rotations[m_solver.GetHingeBone().GetDepth()], m_pose.Rotations[m_solver.GetHingeBone().GetDepth()]);

        // RecalculateAbsPose multiplies by the parent's entry in m_absPose, so the chain is
        // refreshed from root to end. Reordering these calls would combine a child with a stale
        // parent matrix.
        RecalculateAbsPose(m_solver.GetRootBone());
        RecalculateAbsPose(m_solver.GetHingeBone());
        RecalculateAbsPose(m_solver.GetEndBone());

        Vector3 posNew = m_solver.GetEndPositionFrom(m_absPose);
        // The position drift is weighted at 0.01 against the two orientation angles. For example,
        // a 10-unit drift of the end point from its source position adds only 0.1 to the cost.
        double posError = 0.01f * (posNew - m_posWorldSrc).Length();

        double cost = front + side + posError;
        return cost;
    }

    private void RecalculateAbsPose(Bone3D bone)
    {
        int index = bone.GetDepth();
        // Each bone's absolute matrix is rebuilt as its local rotation, then its fixed offset,
        // then the parent's absolute matrix. The slot is indexed by bone depth, the same index
        // used for Rotations.
        Matrix.RotationQuaternion(ref m_pose.Rotations[index], out m_absPose[index]);

        m_absPose[index].TranslationVector = bone.Offset;
        Matrix.Multiply(ref m_absPose[index], ref m_absPose[bone.Parent.GetDepth()], out m_absPose[index]);
    }

    private double GetOrientationError(Quaternion q1, Quaternion q2)
    {
        Quaternion q = q1;
        Quaternion iq2 = q2;

        return QuaternionMath.AngleTo(q, iq2);
    }

    public static void Solve(BoneLimitSolver solver, Pose3D pose, out Vector3 posOut, out float staticAngle, JointLimits.JointLimitsType jointLimits)
    {
        System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
        watch.Start();
        var optim = new PoseOptimizer2(solver, pose, jointLimits);
        ParameterizedModel tp = new ShardPredictor(optim, 80);
        var ga = new EvaluationContext(tp, new DifferentialMutator());
        ga.InitRange = 0.001;
        ga.PopulationSize = tp.GetOutputCount();
        ga.MutationScale = 0.8;
        ga.CrossoverRate = 0.9;
        for (int j = 0; j < 30; ++j)
        {
            ga.ContinueRunning();
            optim.GetResult(out posOut, out staticAngle);
        }
        // The final result is taken from the best genotype after all 30 generations.
        optim.GetResult(out posOut, out staticAngle);
        // There are two refinement passes, each recentred on the previous result and given a
        // threshold ten times tighter.
        Refine(solver, pose, ref posOut, ref staticAngle, 0.0001, jointLimits);
        Refine(solver, pose, ref posOut, ref staticAngle, 0.00001, jointLimits);
        watch.Stop();
        optim.ElapsedTime = watch.Elapsed;
    }

    public static void Refine(BoneLimitSolver solver, Pose3D pose, ref Vector3 posOut, ref float staticAngle, double epsg, JointLimits.JointLimitsType jointLimits)
    {
        // Each refinement builds a fresh optimizer, so its zero genotype corresponds to the result
        // passed in.
        var optim = new PoseOptimizer2(solver, pose, posOut, staticAngle, jointLimits);
        ParameterizedModel tp = new ShardPredictor(optim, 80);
        var ga = new EvaluationContext(tp, new DifferentialMutator());
        ga.InitRange = epsg;
        ga.PopulationSize = tp.GetOutputCount();
        ga.MutationScale = 0.8;
        ga.CrossoverRate = 0.9;
        for (int j = 0; j < 30; ++j)
        {
            ga.ContinueRunning();
        }
        optim.GetResult(out posOut, out staticAngle);
    }
}

public abstract class AppearanceCostModel : PoseOptimizerBase
{
    protected bool ShowProgress;
    private bool m_enabled;

    protected abstract void ApplyAppearance(Color color, ActorAppearance appearance);

    public static int DefaultPopulationSize = 16;

    public override int GetFeatureCount()
    {
        return 3;
    }

    public override int GetOutputCount()
    {
        return DefaultPopulationSize;
    }

    public override int GetMaxIterations()
    {
        return 50;
    }

    public bool IsEnabled()
    {
        return m_enabled;
    }

    public void SetEnabled(bool value)
    {
        m_enabled = value;
    }

    protected override void ApplyOptions(CharacterViewport viewport)
    {
        // The cost function is active only while this model is enabled.
        viewport.CostFunctionOptions.SetActive(IsEnabled());
    }

    public override void FillSample(double[] vars, PoseStore store)
    {
        // The setup's appearance and pose are cloned so that applying a sampled colour never
        // alters the shared setup.
        store.Appearance = setup.GetSelectedAppearance().Clone();
        store.KeyPose1 = setup.GetSelectedPose().Clone();
        int index = 0;
        // This consumes three variables in r, g, b order, matching GetFeatureCount.
        Color color = ReadColor(vars, ref index);
        ApplyAppearance(color, store.Appearance);
    }

    private Color ReadColor(double[] vars, ref int index)
    {
        float r = (float)vars[index++];
        float g = (float)vars[index++];
        float b = (float)vars[index++];
        return new Color(new Vector3(r, g, b));
    }

    protected override double EvaluateCost(double[] vars)
    {
        double cost = 0d;
        for (int i = 0; i < vars.Length; i++)
        {
            cost += GetRangePenalty(vars[i]);
        }
        return cost;
    }

    private double GetRangePenalty(double value)
    {
        double penalty = 0d;
        if (value > 1d)
        {
            penalty += value;
        }
        if (value < 0d)
        {
            // Values inside [0, 1] cost nothing. Values above 1 cost 100 times the value, so 1.5
            // gives 150. Values below 0 cost 100 times (1 plus the magnitude), so -0.2 gives 120.
            penalty += 1d + Math.Abs(value);
        }
        return penalty * 100d;
    }
}

internal sealed class PreciseCostModel : RagdollConfigurator
{
    protected override void ApplyOptions(CharacterViewport viewport)
    {
        base.ApplyOptions(viewport);
        // These are assigned after the base call so they replace whatever step sizes the base set.
        PositionStep = 0.0001f;
        LegPositionStep = 0.0001f;
    }
}

public sealed class HeadTrackedCostModel : SpineTrackingSolver
{
    public override int GetMaxIterations()
    {
        if (scene.HeadTrackingEnabled)
        {
            return 200;
        }
        return 150;
    }

    protected override void ApplyOptions(CharacterViewport viewport)
    {
        // These fields are set before base.ApplyOptions so that the base sees these values when it
        // runs.
        limitWeight = 0.01;
        spineLimit = 0.5f;
        hipLimit = 1f;
        RotationScale = 1f;
        PositionStep = 0.02f;
        LegPositionStep = 0.02f;
        RotationStep = MathUtil.DegreesToRadians(3f);
        BlendWeight = 1f;
        base.ApplyOptions(viewport);
    }
}

public sealed class DepthCorrectionRenderer : RenderPass
{
    protected EffectParameter ScaleParameter;
    protected EffectParameter OffsetParameter;
    private Texture2DBase m_shiftsTexture;
    private IDepthCorrectionShiftsTable m_shiftsTable;

    public DepthCorrectionRenderer(ContentManager content, PixelFormat format, int width, int height)
        : base(content, ResourceStrings4.GetString(-194525434), format, width, height)
    {
        ScaleParameter = effect.Parameters[ResourceStrings4.GetString(-194526079)];
        OffsetParameter = effect.Parameters[ResourceStrings4.GetString(-194525407)];
        effect.Parameters[ResourceStrings4.GetString(-194524943)].SetValue(TextureShiftWriter.DefaultScale);
        effect.Parameters[ResourceStrings4.GetString(-194524392)].SetValue(TextureShiftWriter.DefaultThreshold());
    }

    public override void Dispose()
    {
        DisposableHelper.SafeDispose(m_shiftsTexture);
        base.Dispose();
    }

    public void SetShiftsTable(IDepthCorrectionShiftsTable table)
    {
        // The texture is created once and reused. It is refilled only when a different table is
        // passed, or on the first call.
        if (table != m_shiftsTable || m_shiftsTexture == null)
        {
            if (m_shiftsTexture == null)
            {
                // Dynamic usage lets the CPU rewrite the shift texture in place. Its size follows
                // the pass bounds.
                m_shiftsTexture = GraphicsExtensions.CreateTextureArray(device, bounds.Width, bounds.Height, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Dynamic);
            }
            TextureShiftWriter.FillShiftTexture(m_shiftsTexture, table);
            OffsetParameter.SetResource(m_shiftsTexture);
            m_shiftsTable = table;
        }
    }

    public Texture2DBase Render(Texture2DBase texture)
    {
        ScaleParameter.SetResource(texture);
        // Opaque blending makes the pass output replace the target rather than mix with it.
        device.SetBlendState(device.BlendStates.Opaque);
        return Apply6();
    }
}

internal sealed class AnimationFileReader : IFrameSequence, IDisposable
{
    private readonly Stream m_stream;
    private readonly FrameCursor m_cursor;
    private BinaryReader m_reader;
    private readonly HeaderReader m_header = new HeaderReader();
    private readonly TimeRange m_timeRange = new TimeRange();
    private readonly ChunkIndex m_chunkIndex = new ChunkIndex();
    private readonly ProfileRecord m_track = new ProfileRecord();
    private readonly RecordBlock m_group = new RecordBlock();

    public AnimationFileReader(Stream stream, bool verify = true)
    {
        m_stream = stream;
        // The reader leaves the stream open. This is why Dispose disposes the stream separately
        // after the reader.
        m_reader = new BinaryReader(stream, MemoryStreamBag.DefaultEncoding, true);
        ReadHeader();
        // The version is known only after the header is read, so ReadHeader must come first.
        bool isVersion2 = m_header.GetVersion() == 2;
        ReadSection1(isVersion2, verify);
        ReadSection2();
        ReadSection3(isVersion2, verify);
        ReadSection4(isVersion2, verify);
        // The cursor is built last because it needs the track and the largest chunk size filled in
        // by the section reads.
        m_cursor = new FrameCursor(GetTrack(), m_chunkIndex.GetMaxSize());
    }

    public ITimelineTrack GetTrack()
    {
        return m_track;
    }

    public ISceneGroup GetGroup()
    {
        return m_group;
    }

    public int GetFrameCount()
    {
        return m_chunkIndex.GetCount();
    }

    public int GetSize()
    {
        return m_chunkIndex.GetMaxSize();
    }

    public int GetVersion()
    {
        return m_chunkIndex.GetLastIndex();
    }

    public Guid GetGuid()
    {
        return m_header.GetGuid();
    }

    public DateTime GetTimestamp()
    {
        return m_header.GetTimestamp();
    }

    private void ReadHeader()
    {
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "rjK8EYd(JL", new object[] { this });
    }

    private void ReadSection1(bool isVersion2, bool verify)
    {
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "\"h(kKYd(JT", new object[] { this, isVersion2, verify });
    }

    private void ReadSection2()
    {
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "7(0P5Yd(JQ", new object[] { this });
    }

    private void ReadSection3(bool isVersion2, bool verify)
    {
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "B\"#.WYd(J;", new object[] { this, isVersion2, verify });
    }

    private void ReadSection4(bool isVersion2, bool verify)
    {
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "osV<<Yd(KT", new object[] { this, isVersion2, verify });
    }

    public IResultInfo CurrentFrame
    {
        get { return m_cursor; }
    }

    public bool TrySeek(int index)
    {
        // An out-of-range seek parks the cursor at -1 or at the frame count, with no error. From
        // -1, MoveNext starts at frame 0.
        if (index < 0)
        {
            m_cursor.Invalidate(-1);
            return false;
        }
        if (index >= GetFrameCount())
        {
            m_cursor.Invalidate(GetFrameCount());
            return false;
        }
        int size;
        long offset;
        m_chunkIndex.Locate(index, out size, out offset);
        m_cursor.ReadFrame(m_stream, m_reader, index, size, offset);
        return m_cursor.IsValid;
    }

    public bool MoveNext()
    {
        return TrySeek(m_cursor.GetCount() + 1);
    }

    public bool IsAtEnd()
    {
        return TrySeek(m_cursor.GetCount() - 1);
    }

    public void Dispose()
    {
        if (m_reader != null)
        {
            m_reader.Dispose();
            m_reader = null;
        }
        m_stream.Dispose();
    }

    private sealed class FrameCursor : IResultInfo
    {
        private readonly IndexTable m_indexTable;
        private readonly TimingReader m_timing;
        private int m_index;
        private byte[] m_data;
        private IOException m_error;

        public FrameCursor(ITimelineTrack track, int maxSize)
        {
            m_indexTable = new IndexTable(track);
            m_timing = new TimingReader(track);
            // The shared frame buffer holds the largest payload, which is the chunk size minus the
            // index table and timing parts. It is clamped at 0 when those parts exceed the chunk.
            SetData(new byte[Math.Max(maxSize - m_indexTable.GetOffset() - m_timing.GetByteCount(), 0)]);
            SetIndex(-1);
            IsValid = false;
        }

        public bool IsValid { get; private set; }

        public int GetCount()
        {
            return m_index;
        }

        private void SetIndex(int index)
        {
            m_index = index;
        }

        public byte[] GetData()
        {
            return m_data;
        }

        private void SetData(byte[] data)
        {
            m_data = data;
        }

        public IOException GetError()
        {
            return m_error;
        }

        private void SetError(IOException error)
        {
            m_error = error;
        }

        public void GetIndexRange(int start, int count, out int first, out int last)
        {
            m_indexTable.GetValueAndPrefixSum(start, count, out first, out last);
        }

        public TimeSpan? GetDelay(int start, int count)
        {
            return m_timing.GetCell(start, count);
        }

        public void ReadFrame(Stream stream, BinaryReader reader, int index, int size, long offset)
        {
            // The index is set before reading, so a failed read still records which frame was
            // attempted.
            SetIndex(index);
            try
            {
                stream.Position = offset;
                // The payload excludes the trailing index table and timing data. For example, a
                // 1000-byte chunk with a 16-byte index table and 8 bytes of timing leaves 976
                // bytes.
                int dataSize = size - m_indexTable.GetOffset() - m_timing.GetByteCount();
                // A frame larger than the preallocated buffer, or a negative size, is treated as
                // corrupt rather than resizing the buffer.
                if (dataSize > GetData().Length || dataSize < 0)
                {
                    throw new NullDataException();
                }
                // A short read means the chunk runs past the end of the stream.
                if (stream.Read(GetData(), 0, dataSize) != dataSize)
                {
                    throw new NullDataException();
                }
                m_indexTable.Read(reader);
                // The index values must add up to exactly the payload size read above. Otherwise
                // the frame is rejected.
                if (m_indexTable.GetValueWithPrefix() != dataSize)
                {
                    throw new NullDataException();
                }
                m_timing.Read(reader);
                SetError(null);
                IsValid = true;
            }
            catch (IOException ex)
            {
                SetError(ex);
                IsValid = false;
            }
        }

        public void Invalidate(int index)
        {
            // Invalidate clears any previous error so that a stale failure is not reported for a
            // range miss.
            SetIndex(index);
            IsValid = false;
            SetError(null);
        }
    }
}

public sealed class FastCostModel : SpineTrackingSolver
{
    public override int GetMaxIterations()
    {
        return 150;
    }

    protected override void ApplyOptions(CharacterViewport viewport)
    {
        limitWeight = 0.001;
        spineLimit = 1f;
        hipLimit = 1f;
        RotationScale = 1f;
        PositionStep = 0.005f;
        LegPositionStep = 0.005f;
        RotationStep = MathUtil.DegreesToRadians(3f);
        BlendWeight = 1f;
        base.ApplyOptions(viewport);
    }

    public override void ConfigureHeadTracking(CharacterViewport viewport)
    {
        base.ConfigureHeadTracking(viewport);
    }
}

public class GenerationCounter
{
    private int m_currentGeneration;
    private int m_generationSize;

    public int GetCurrentGeneration()
    {
        return m_currentGeneration;
    }

    public void SetCurrentGeneration(int value)
    {
        m_currentGeneration = value;
    }

    public int GenerationSize
    {
        get { return m_generationSize; }
        set { m_generationSize = value; }
    }
}

internal sealed partial class BackgroundBinding : IHasBackground
{
    private readonly BytePairKey m_background;
    private readonly int m_width;
    private readonly int m_height;
    private readonly BayerPattern m_pattern;

    public BackgroundBinding(BytePairKey background, int width, int height, BayerPattern pattern)
    {
        m_background = background;
        m_width = width;
        m_height = height;
        m_pattern = pattern;
    }

    public BytePairKey Background
    {
        get { return m_background; }
    }

    public void Process(byte[] source, int stride, byte[] destination)
    {
        double result;
        Process(source, stride, destination, out result);
    }
}

internal abstract class ScaledCostModel : PoseSolverBase
{
    public override int GetOutputCount()
    {
        // The population grows with the parameter count, at ten candidates per feature.
        return GetFeatureCount() * 10;
    }

    public override int GetMaxIterations()
    {
        return 30;
    }

    protected override void ApplyOptions(CharacterViewport fk)
    {
        fk.CostFunctionOptions.SetToggleValue(CostFunctionKind.No);
        fk.CostFunctionOptions.SetActive(true);
        fk.CostFunctionOptions.SetVisible(false);
        fk.CostFunctionOptions.SetLocked(false);
        // The solver is recreated on every ApplyOptions call from the setup's current character
        // and pose.
        Solver = new CharacterPoseApplier(setup.GetSelectedCharacter(), setup.GetSelectedPose(), 0d, 0d, 0d);
    }
}

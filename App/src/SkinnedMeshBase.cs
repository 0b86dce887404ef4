/*
 * Provides an abstract GPU skinning target. The constructor loads two effects, clones the
 * session's selected character, and builds a BoneSkinner and a ComputeShaderRunner sized to the
 * bone limit. Configure records mirroring, vertex count and pose levels, picks the active effect,
 * and flattens the first level's node trees into BoneTable for that effect. SetSource, SetPoses
 * and ApplyValues feed rotations, poses and weights to the skinner and deformer, and GetResult
 * renders through subclass hooks and returns the render target texture. VertexCount is shared
 * state that several methods overwrite, and GetResult sizes its pose array from it.
 */
using System;

using cytaRia;
using evveTix.CharacterAnimation;

using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Deforms a character mesh on the GPU from a set of poses and weights.
/// </summary>
public abstract class SkinnedMeshBase : ActionTarget, IBoneAssigner
{
    /// <summary>
    /// One row of the table uploaded to the active effect as a single array: four uints, 16 bytes
    /// per entry, with the last field zeroed by the constructor.
    /// </summary>
    protected struct BoneEntry
    {
        public uint FirstIndex;
        public uint Stride;
        public uint Flags;
        private uint reserved;

        public BoneEntry(uint firstIndex, uint stride, uint flags)
        {
            this.FirstIndex = firstIndex;
            this.Stride = stride;
            this.Flags = flags;
            reserved = 0;
        }
    }

    protected Effect PrimaryEffect;
    protected Effect SecondaryEffect;
    /// <summary>
    /// Always refers to one of the two effects above and is never disposed on its own.
    /// </summary>
    protected Effect ActiveEffect;
    protected readonly Character3D Character;
    public BoneSkinner Skinner;

    /// <summary>
    /// Set once from the constructor's maxWeightSettings and used to size Deformer.
    /// </summary>
    private int boneLimit;

    protected Buffer<float> FloatBuffer;
    protected ComputeShaderRunner Deformer;
    protected TexturePostProcessor RenderTarget;
    protected bool IsMirrored;
    protected int Reserved;
    /// <summary>
    /// Overwritten by the constructor, Prepare, Configure and SetPoses; GetResult builds this many
    /// pose slots.
    /// </summary>
    protected int VertexCount;
    /// <summary>
    /// Null until Configure runs; UsesPrimaryEffect returns false while it is null.
    /// </summary>
    protected ExpansionLevels CurrentPose;

    private bool preferPrimaryEffect;

    /// <summary>
    /// Not allocated in this class, so it must exist before Configure reaches FillBoneTable; its
    /// length caps how many entries can be written.
    /// </summary>
    protected BoneEntry[] BoneTable;

    protected abstract int ComputeBoneCount();

    protected abstract void RebuildBoneTable();

    protected abstract float GetBlendFactor();

    protected abstract void OnSizeChanged();

    protected abstract void OnBeforeRender();

    /// <summary>
    /// Prepare a new instance of <see cref="SkinnedMeshBase"/>.
    /// </summary>
    public SkinnedMeshBase(SessionSnapshot session, ContentManager content, int maxWeightSettings = 128, bool usePrimaryEffect = false)
        : base(content)
    {
        SetBoneLimit(maxWeightSettings);
        VertexCount = maxWeightSettings;
        preferPrimaryEffect = usePrimaryEffect;
        PrimaryEffect = GraphicsExtensions.LoadEffect(content, ResourceStrings4.GetString(-194605306));
        SecondaryEffect = GraphicsExtensions.LoadEffect(content, ResourceStrings4.GetString(-194605222));
        // This constructor has not assigned CurrentPose yet, so the secondary effect is normally
        // chosen here; Configure chooses again once levels are known.
        ActiveEffect = UsesPrimaryEffect() ? PrimaryEffect : SecondaryEffect;

        // Working on a clone lets ConfigurePipeline copy proportions into it later without
        // touching the session's character.
        Character = session.GetSelectedCharacter().Clone();
        Skinner = new BoneSkinner(Character, maxWeightSettings, content, Device);
        Deformer = new ComputeShaderRunner(content, GetBoneLimit());
    }

    public int GetBoneLimit()
    {
        return boneLimit;
    }

    private void SetBoneLimit(int value)
    {
        boneLimit = value;
    }

    public override Buffer<float> GetOutputBuffer()
    {
        return Deformer.GetOutputBuffer();
    }

    /// <summary>
    /// The primary effect needs all three conditions: opted in, levels present, and exactly four
    /// levels; with three levels the secondary effect is used even when preferred.
    /// </summary>
    protected bool UsesPrimaryEffect()
    {
        if (!preferPrimaryEffect)
        {
            return false;
        }

        if (CurrentPose == null)
        {
            return false;
        }

        return CurrentPose.GetLevelCount() == 4;
    }

    /// <summary>
    /// Only the primary effect gets a table. The entry index and offset are shared across every
    /// root so entries from all trees land back to back, and the root count is uploaded with them.
    /// </summary>
    private void FillBoneTable(ExpansionLevels levels)
    {
        if (UsesPrimaryEffect())
        {
            int index = 0;
            uint extraOffset = 0u;
            foreach (GaussianTreeNode node in levels.GetFirstLevel())
            {
                AddBoneEntries(BoneTable, ref index, ref extraOffset, node);
            }

            ActiveEffect.Parameters[ResourceStrings4.GetString(-194605183)].SetValue(BoneTable);
            ActiveEffect.Parameters[ResourceStrings4.GetString(-194605161)].SetValue((uint)levels.GetFirstLevel().Count);
        }
    }

    /// <summary>
    /// Pre-order walk writing one entry per node. For example, with index 0, extraOffset 0 and
    /// VertexCount 10, a depth-2 node with 5 nodes and 4 edges gets FirstIndex 4, Stride 50 and
    /// Flags 1.
    /// </summary>
    private void AddBoneEntries(BoneEntry[] entries, ref int index, ref uint extraOffset, GaussianTreeNode node)
    {
        uint offset = (uint)(extraOffset + index + node.CountNodes());
        // Checked before every write so overrunning the table raises a clear error instead of an
        // index exception.
        EnsureCapacity(entries, index);
        entries[index] = new BoneEntry((uint)(index + node.CountEdges()), (uint)(offset * VertexCount), (uint)(3 - node.GetDepth()));
        index++;

        // Depth-1 nodes stop the recursion: they add a second entry holding their leaf count and
        // flag 3, and their leaves minus one shift the offsets of all later entries.
        if (node.GetDepth() == 1)
        {
            EnsureCapacity(entries, index);
            uint leaves = (uint)node.CountLeaves();
            entries[index].FirstIndex = leaves;
            entries[index].Stride = (uint)entries.Length;
            entries[index].Flags = 3u;
            index++;
            extraOffset += leaves - 1u;
            return;
        }

        foreach (GaussianTreeNode child in node.GetChildren())
        {
            AddBoneEntries(entries, ref index, ref extraOffset, child);
        }
    }

    /// <summary>
    /// An index equal to the length means the table is full.
    /// </summary>
    private static void EnsureCapacity(BoneEntry[] entries, int index)
    {
        if (index >= entries.Length)
        {
            throw new InvalidOperationException(ResourceStrings4.GetString(-194605111));
        }
    }

    public override void SetSource(IFloatBufferProvider provider)
    {
        // The provider must also implement IBuffered<Quaternion>, otherwise this cast throws.
        Skinner.SetRotationBuffer(((IBuffered<Quaternion>)provider).GetBuffer());
    }

    public override void Prepare(SessionSnapshot session, int vertexCount)
    {
        SetSession(session);
        VertexCount = vertexCount;
        // Called last so the subclass sees the new session and vertex count.
        OnSizeChanged();
    }

    public virtual void Configure(bool mirrored, ExpansionLevels levels, int vertexCount, bool forceUpdate)
    {
        IsMirrored = mirrored;
        VertexCount = vertexCount;
        // Must be stored before UsesPrimaryEffect is checked, since the check reads its level
        // count.
        CurrentPose = levels;
        Deformer.SetScalarParameter(GetBlendFactor());

        if (UsesPrimaryEffect())
        {
            ActiveEffect = PrimaryEffect;
        }
        else
        {
            ActiveEffect = SecondaryEffect;
        }

        // Null levels leave the previous table contents in the effect.
        if (CurrentPose != null)
        {
            FillBoneTable(levels);
        }
    }

    void IBoneAssigner.Assign(ExpansionLevels levels, int vertexCount)
    {
        // Keeps the current mirroring and only replaces levels and vertex count.
        Configure(IsMirrored, levels, vertexCount, false);
    }

    public override void ConfigurePipeline()
    {
        // Refreshes the cloned character from the session's current selection before the skinner
        // is set up.
        Character.CopyProportionsFrom(GetSession().GetSelectedCharacter());
        Skinner.SetTechnique(VertexCount);
        Skinner.UploadBoneOffsets();
    }

    protected override void DisposeManaged()
    {
        PrimaryEffect.Dispose();
        SecondaryEffect.Dispose();
        // Cleared rather than disposed because it refers to one of the two effects disposed just
        // above.
        ActiveEffect = null;
        Skinner.Dispose();
        Deformer.Dispose();
        DisposeBuffers();

        base.DisposeManaged();
    }

    /// <summary>
    /// Discard the data.
    /// </summary>
    protected virtual void DisposeBuffers()
    {
        DisposableHelper.SafeDispose(new object[] { FloatBuffer, RenderTarget });
    }

    public override void SetPoses(PoseStore[] poses)
    {
        Skinner.UpdatePoses(poses);
        // Later GetResult calls build one pose slot per pose given here.
        VertexCount = poses.Length;
    }

    public override void ApplyValues(double[] weights)
    {
        Deformer.AccumulateOutput(weights);
    }

    public override Texture2DBase GetResult()
    {
        // Every slot receives the same cloned current pose as KeyPose1, so the rendered result
        // shows the character's present pose in all slots.
        Pose3D pose = GetSession().GetSelectedCharacter().CurrentPose.Clone();
        PoseStore[] poses = new PoseStore[VertexCount];
        for (int i = 0; i < poses.Length; i++)
        {
            poses[i] = new PoseStore();
            poses[i].KeyPose1 = pose;
        }

        Skinner.UpdatePoses(poses);
        OnBeforeRender();
        // Targets are reset after the subclass renders and before the texture is handed out.
        Device.ResetTargets();
        return RenderTarget.GetTarget();
    }
}

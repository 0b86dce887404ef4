/*
 * Keeps compute-shader buffers for the collision capsules of a private copy of the selected
 * character, and runs three compute effects over them. The constructor numbers every capsule and
 * expands each colliding bone pair into capsule-to-capsule index pairs. Those counts, together
 * with the capacity, size the buffers. Refresh copies the current proportions into the copy,
 * rewrites the capsule buffer and picks the techniques for a pass count. SetPassCounts then
 * dispatches the effects, so Refresh should come first for current data and techniques.
 */
using System.Linq;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.Collision;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Holds the graphics resources for the collision capsules of a character.
/// </summary>
public sealed class CollisionCapsuleRenderer : DeformerBase
{
    private readonly GraphicsDevice device;
    private readonly Character3D character;
    private readonly IBufferProvider boneIndexProvider;
    private readonly Effect firstEffect;
    private readonly EffectParameter firstEffectParameter;
    private readonly Effect secondEffect;
    private readonly int firstPassCount;
    private readonly int secondPassCount;
    private readonly Buffer<CapsuleEntry> capsuleBuffer;
    private readonly CapsuleEntry[] capsules;
    private readonly Buffer<CapsuleEntry> secondCapsuleBuffer;
    private readonly Buffer<PairIndices> pairBuffer;
    private readonly Buffer<float> valueBuffer;
    private readonly Effect weightEffect;
    private readonly Buffer<float> weightBuffer;

    /// <summary>
    /// Works on its own copy of the selected character: its capsules and the capsule pairs that
    /// may collide are made into buffers, and capacity poses get one weight each. The effects are
    /// named after their fields (the source holds no names for them).
    /// </summary>
    public CollisionCapsuleRenderer(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content, IBufferProvider boneIndexProvider, int capacity)
        : base(session)
    {
        device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        // The clone fixes the bone and capsule layout that the buffer sizes depend on. Later
        // Refresh calls only copy proportions into it from whichever character the session then
        // selects.
        character = session.GetSelectedCharacter().Clone();
        this.boneIndexProvider = boneIndexProvider;
        BuildPairs(character, out int capsuleCount, out PairIndices[] pairs);
        capsules = new CapsuleEntry[capsuleCount];
        capsuleBuffer = Buffer.Structured.New<CapsuleEntry>(device, capsuleCount);
        // Holds one slot per capsule for each of capacity entries, created writable by compute
        // shaders; 4 capsules with a capacity of 8 give 32 entries. valueBuffer does the same per
        // pair, and weightBuffer holds one float per entry.
        secondCapsuleBuffer = Buffer.Structured.New<CapsuleEntry>(device, capsuleCount * capacity, true);
        pairBuffer = Buffer.Structured.New(device, pairs);
        valueBuffer = Buffer.Structured.New<float>(device, pairs.Length * capacity, true);
        weightBuffer = Buffer.Structured.New<float>(device, capacity, true);
        firstEffect = GraphicsExtensions.LoadEffect(content, nameof(firstEffect));
        secondEffect = GraphicsExtensions.LoadEffect(content, nameof(secondEffect));
        weightEffect = GraphicsExtensions.LoadEffect(content, nameof(weightEffect));
        // One group per capsule for the first pass and one per pair for the second.
        firstPassCount = capsuleCount;
        secondPassCount = pairs.Length;
    }

    /// <summary>
    /// Gets the weight buffer.
    /// </summary>
    public Buffer<float> GetWeightBuffer()
    {
        return weightBuffer;
    }

    /// <summary>
    /// Releases the effects and buffers.
    /// </summary>
    protected override void DisposeResources()
    {
        firstEffect.Dispose();
        secondEffect.Dispose();
        capsuleBuffer.Dispose();
        secondCapsuleBuffer.Dispose();
        pairBuffer.Dispose();
        valueBuffer.Dispose();
        weightEffect.Dispose();
        weightBuffer.Dispose();
        base.DisposeResources();
    }

    private static void BuildPairs(Character3D character, out int capsuleCount, out PairIndices[] pairs)
    {
        capsuleCount = 0;
        // Rows are indexed by GetDepth, so this assumes each bone has a distinct depth below
        // Bones.Count. Each row holds the global numbers of that bone's capsules.
        var capsuleIndices = new int[character.Bones.Count][];
        foreach (Bone3D bone in character.Bones)
        {
            capsuleIndices[bone.GetDepth()] = new int[bone.CollisionObjects.Count];
            // The running counter must follow the same bone and capsule order that UploadCapsules
            // flattens, because the pair indices address slots in that uploaded array.
            for (int i = 0; i < bone.CollisionObjects.Count; i++)
                capsuleIndices[bone.GetDepth()][i] = capsuleCount++;
        }

        // Each bone pair contributes the product of its capsule counts: bones with 2 and 3
        // capsules add 6 index pairs, and a bone without capsules adds none.
        int pairCount = character.Collisions.Sum(pair => pair.GetFirstBone().CollisionObjects.Count * pair.GetSecondBone().CollisionObjects.Count);
        pairs = new PairIndices[pairCount];
        int index = 0;
        foreach (BonePair pair in character.Collisions)
        {
            for (int first = 0; first < pair.GetFirstBone().CollisionObjects.Count; first++)
            {
                for (int second = 0; second < pair.GetSecondBone().CollisionObjects.Count; second++)
                {
                    var indices = default(PairIndices);
                    indices.FirstIndex = (uint)capsuleIndices[pair.GetFirstBone().GetDepth()][first];
                    indices.SecondIndex = (uint)capsuleIndices[pair.GetSecondBone().GetDepth()][second];
                    pairs[index++] = indices;
                }
            }
        }
    }

    /// <summary>
    /// Updates the proportions, uploads the capsules and selects the techniques.
    /// </summary>
    public void Refresh(int passCount)
    {
        // Proportions are copied first so the capsules read by UploadCapsules reflect the current
        // shape.
        character.CopyProportionsFrom(GetSession().GetSelectedCharacter());
        UploadCapsules();
        SelectTechniques(passCount);
    }

    private void SelectTechniques(int passCount)
    {
        // Techniques are looked up by name, a resource-string prefix followed by the pass count in
        // decimal, so passCount 3 selects the name ending in 3.
        firstEffect.CurrentTechnique = firstEffect.Techniques[ResourceStrings4.GetString(-194524456) + passCount.ToString()];
        secondEffect.CurrentTechnique = secondEffect.Techniques[ResourceStrings4.GetString(-194524456) + passCount.ToString()];
        weightEffect.CurrentTechnique = weightEffect.Techniques[ResourceStrings4.GetString(-194524456) + passCount.ToString()];
    }

    private void UploadCapsules()
    {
        int index = 0;
        foreach (CapsuleEntry entry in character.Bones.SelectMany(bone => bone.CollisionObjects, CreateEntry))
            capsules[index++] = entry;

        // Discard replaces the whole buffer contents, and the capsules array is reused on every
        // refresh.
        capsuleBuffer.SetData(capsules, 0, 0, 0, SetDataOptions.Discard);
    }

    /// <summary>
    /// Applies the effects and dispatches their compute work.
    /// </summary>
    public void SetPassCounts(int groupCount)
    {
        // The first two group counts were fixed in the constructor from the capsule and pair
        // counts; only the weight dispatch takes its count from the caller.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(firstEffect, firstPassCount);
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(secondEffect, secondPassCount);
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(weightEffect, groupCount);
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    public override void Evaluate(PoseStore[] poses, double[] parameters)
    {
    }

    /// <summary>
    /// Not supported.
    /// </summary>
    public override Texture2DBase GetOutputTexture()
    {
        throw new System.NotSupportedException();
    }

    private CapsuleEntry CreateEntry(Bone3D bone, Capsule capsule)
    {
        var entry = default(CapsuleEntry);
        entry.Capsule = capsule;
        // The bone index is keyed by depth, the same key BuildPairs uses for its table.
        entry.BoneIndex = boneIndexProvider.GetValueAt(bone.GetDepth());
        return entry;
    }

    private struct PairIndices
    {
        public uint FirstIndex;
        public uint SecondIndex;
    }

    private struct CapsuleEntry
    {
        public Capsule Capsule;
        public uint BoneIndex;
    }
}

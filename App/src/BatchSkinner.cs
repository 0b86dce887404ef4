/*
 * Runs character skinning on the GPU in compute passes. It keeps CPU-side arrays paired with the
 * GPU buffers that receive them. Prepare must run in order: apply the optional appearance through
 * the shape applier, copy proportions onto the target skin's character, upload per-bone morphs and
 * bind matrices, then dispatch the skinning effect followed by two further passes. The two pass
 * counts are private state that sets the group counts for the later dispatches.
 */
using evveTix.CharacterAnimation;
using evveTix.Skinning;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using System;

public sealed class BatchSkinner : IDisposable
{
    readonly Effect skinEffect;
    readonly GraphicsDevice device;
    readonly DeviceContext context;
    readonly BodyShapeApplier shapeApplier;
    readonly Character3D character;
    readonly SkinnedCharacter sourceSkin;
    readonly SkinnedCharacter targetSkin;
    readonly BatchSkinningCompute.InputVertex[] inputVertices;
    readonly Buffer<BatchSkinningCompute.InputVertex> inputVerticesBuffer;

    readonly BatchSkinningCompute.InputVertex[] extraVertices;
    readonly Buffer<BatchSkinningCompute.InputVertex> extraVerticesBuffer;
    public readonly Buffer<BatchSkinningCompute.InputVertex> bonesBuffer;

    readonly Vector4[] morphs;
    readonly Buffer<Vector4> morphsBuffer;
    readonly Matrix[] bindPoses;
    readonly Buffer<Matrix> bindPosesBuffer;
    readonly EffectParameter boundTransformParameter;
    uint firstPassCount;
    uint secondPassCount;
    public void Prepare( ActorAppearance appearance )
    {
        // A null appearance skips reshaping, and the rest of the pipeline runs with the current
        // shape.
        if( appearance != null )
            shapeApplier.Apply( appearance );

        targetSkin.GetCharacter().CopyProportionsFromPartiallyCompatibleCharacter( character );
        UpdateBoneData();

        GraphicsDeviceExtensions.ApplyComputeAndDispatch( skinEffect, inputVertices.Length );
        // Ceiling division by 1024, the batch size assumed for each group. For example, a count of
        // 2500 gives 3 groups and a count of 0 gives 0.
        int firstGroups = (int)( ( GetFirstPassCount() + 1024u - 1u ) / 1024u );
        GraphicsDeviceExtensions.ApplyComputeAndDispatch( firstPassEffect, firstGroups );
        int secondGroups = (int)( ( GetSecondPassCount() + 1024u - 1u ) / 1024u );
        GraphicsDeviceExtensions.ApplyComputeAndDispatch( secondPassEffect, secondGroups );
    }

    /// <summary>
    /// Fills one entry per bone of character.Bones, so morphs and bindPoses must be at least that
    /// long. It also sets the bound transform from the shape applier's pose.
    /// </summary>
    void UpdateBoneData()
    {
        boundTransformParameter.SetValue( shapeApplier.GetPoseTransform() );
        for( int i = 0; i < character.Bones.Count; i++ )
        {
            // Each bone's Morph is padded to a Vector4 with w set to 0.
            morphs[i] = new Vector4( character.Bones[i].Morph, 0f );
            bindPoses[i] = shapeApplier.SkinMatrices[i];
            // Transposes the copy stored in the array. The shape applier's SkinMatrices hold
            // struct values and stay untouched.
            bindPoses[i].Transpose();
        }

        // Discard replaces the whole buffer contents rather than merging with the previous frame's
        // data.
        morphsBuffer.SetData( morphs, 0, 0, 0, SetDataOptions.Discard ); // ..and copy to gpu
        bindPosesBuffer.SetData( bindPoses, 0, 0, 0, SetDataOptions.Discard );
    }

    private uint GetFirstPassCount()
    {
        return firstPassCount;
    }

    private void SetFirstPassCount( uint val )
    {
        firstPassCount = val;
    }

    private uint GetSecondPassCount()
    {
        return secondPassCount;
    }

    private void SetSecondPassCount( uint val )
    {
        secondPassCount = val;
    }

    /// <summary>
    /// A run within an index list, ordered by Start only. Two segments with equal Start compare as
    /// equal whatever their Length.
    /// </summary>
    private struct Segment : IComparable<Segment>
    {
        public uint Start;
        public uint Length;
        public int CompareTo( Segment other )
        {
            return Start.CompareTo( other.Start );
        }
    }

    /// <summary>
    /// Releases every effect and GPU buffer this instance holds. The shape applier, the character
    /// and the skins are not disposed here.
    /// </summary>
    public void Dispose()
    {
        skinEffect.Dispose();
        inputVerticesBuffer.Dispose();
        extraVerticesBuffer.Dispose();
        bonesBuffer.Dispose();
        morphsBuffer.Dispose();
        bindPosesBuffer.Dispose();

        firstPassEffect.Dispose();
        secondPassEffect.Dispose();

        indicesBuffer.Dispose();
        segmentsBuffer.Dispose();
        positionsBuffer.Dispose();
        countsBuffer.Dispose();
    }

    private Segment[] segments;
    private Vector3[] positions;
    private uint[] indices;
    private Effect firstPassEffect;
    private Effect secondPassEffect;
    private readonly Buffer<uint> indicesBuffer;
    private readonly Buffer<Segment> segmentsBuffer;
    private Buffer<Vector3> positionsBuffer;
    private readonly Buffer<uint> countsBuffer;
}

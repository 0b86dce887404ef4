using SharpDX.Toolkit.Content;

internal sealed class SpineRotationEffect : ShaderEffectBase
{
    public SpineRotationEffect(SessionSnapshot session, ContentManager content, IBufferProvider bufferProvider, int capacity, bool enabled)
        : base(session, content, bufferProvider, capacity, enabled, ResourceStrings4.GetString(-194626290), 3, 1f)
    {
        // The three arrays below must stay in the same chest, head, neck order, because the shader
        // pairs index, rest rotation and weight by position.
        int chest = session.GetSelectedCharacter().Chest.GetDepth();
        int head = session.GetSelectedCharacter().Head.GetDepth();
        int neck = session.GetSelectedCharacter().Neck.GetDepth();
        int[] boneIndices = new int[3] { chest, head, neck };
        SharpDX.Quaternion[] rotations = session.GetSelectedCharacter().TPose.Rotations;
        SharpDX.Quaternion[] restRotations = new SharpDX.Quaternion[3]
        {
            rotations[chest],
            rotations[head],
            rotations[neck]
        };
        // The chest takes the full spine rotation, and the head and neck take smaller shares.
        float[] weights = new float[3] { 1f, 0.15f, 0.3f };
        effect.Parameters[ResourceStrings4.GetString(-194632848)].SetValue(boneIndices);
        effect.Parameters[ResourceStrings4.GetString(-194626264)].SetValue(restRotations);
        effect.Parameters[ResourceStrings4.GetString(-194626243)].SetValue(weights);
        effect.Parameters[ResourceStrings4.GetString(-194632398)].SetValue(session.GetSelectedCharacter().Bones.Count);
        effect.Parameters[ResourceStrings4.GetString(-194633690)].SetResource(bufferProvider.GetRotationBuffer());
    }
    public override void Evaluate(PoseStore[] poses, double[] values)
    {
    }
    public override void UpdateBuffers()
    {
        // This dispatches three thread groups when the tracking option is set and one otherwise.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, GetSession().GetTrackingOptions().TrackHands ? 3 : 1);
    }
}

using System;
using System.Linq;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using evveTix.CharacterAnimation;

/// <summary>
/// The GPU pass that moves a character's collision capsules with its skinned bones, for the depth
/// cloud's distance test. Plain stand-in: it counts the capsules and keeps no bone buffer, runs no
/// shader and draws nothing.
/// </summary>
public sealed class CapsuleSkinRenderer : IDisposable
{
    private readonly Character3D character;

    private int capsuleCount;

    public CapsuleSkinRenderer(ContentManager content, Character3D character, BoneSkinner skinner, int capacity)
    {
        this.character = character;
    }

    /// <summary>
    /// The bones' capsule buffer the depth-cloud effect reads; none without a device.
    /// </summary>
    public SharpDX.Toolkit.Graphics.Buffer BoneBuffer
    {
        get { return null; }
    }

    public bool HasCompactBoneBuffer()
    {
        return false;
    }

    public int GetCapsuleCount()
    {
        return capsuleCount;
    }

    public void Prepare(SessionSnapshot session, Buffer<Matrix> boneMatrices, ExpansionLevels levels, bool primary, int vertexCount, float[] capsuleData)
    {
        capsuleCount = character.Bones.Sum(bone => bone.CollisionObjects.Count);
    }

    public void Draw()
    {
    }

    public void Dispose()
    {
    }
}

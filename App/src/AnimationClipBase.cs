using System;
using System.IO;
using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Base of the motion and character file importers: Load reads a file into a rig, one pose per
/// frame and the frame duration; BuildClip maps the rig onto a character.
/// </summary>
internal abstract class AnimationClipBase
{
    private Skeleton rig;
    private Pose3D[] poses;
    private TimeSpan frameDuration;

    public Skeleton GetRig()
    {
        return rig;
    }

    protected void SetRig(Skeleton value)
    {
        rig = value;
    }

    public Pose3D[] GetPoses()
    {
        return poses;
    }

    protected void SetPoses(Pose3D[] value)
    {
        poses = value;
    }

    public TimeSpan GetFrameDuration()
    {
        return frameDuration;
    }

    protected void SetFrameDuration(TimeSpan value)
    {
        frameDuration = value;
    }

    public virtual void Load(string fileName, GraphicsDevice device)
    {
        using (Stream stream = File.OpenRead(fileName))
        {
            Load(stream, device);
        }
    }

    public abstract void Load(Stream stream, GraphicsDevice device);

    public abstract MotionRetargeter BuildClip(Character3D character);
}

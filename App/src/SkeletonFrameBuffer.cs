/*
 * Fixed-capacity store of frames holding a timestamp, a block of joint quads and a block of
 * encoded skeleton bytes per frame, plus a validity flag. Reset, CopyTo and Clone keep all three
 * in step, and ReadFrame decodes one frame's bytes when the buffer is valid.
 */
using evveTix;
using System;
using zalleLixSkeletonModels.Kinect2;
using zalleLixSkeletonModels;
using MathLib = zalleLixMath;

internal sealed class SkeletonFrameBuffer
{
    private bool _valid;
    public readonly TimeSpan[] timestamps;
    public readonly DataBlock<FloatQuad> kinectFrames;
    public readonly DataBlock<byte> binaryFrames;
	
	/// <summary>
	/// Arrays start zeroed and the buffer starts invalid until IsValid is set.
	/// </summary>
	public SkeletonFrameBuffer(int framesCount, int jointsCount, int statesCount)
    {
        timestamps = new TimeSpan[framesCount];
        kinectFrames = new DataBlock<FloatQuad>(framesCount, jointsCount);
        binaryFrames = new DataBlock<byte>(framesCount, statesCount);
    }
    
    /// <summary>
    /// One frame per recorded camera: room for a full depth image of joint quads and for the
    /// largest skeleton record of the camera's model.
    /// </summary>
    public SkeletonFrameBuffer(SessionInfo info)
        : this(info.GetFirstIndex(),
               System.Linq.Enumerable.Sum(info.GetSegments(), s => s.GetWidth() * s.GetHeight()),
               System.Linq.Enumerable.Sum(info.GetSegments(), s => s.GetSkeletonModel() == null ? 0 : SkeletonBinaryWriter.GetMaxDataSizeInBytes(s.GetSkeletonModel().Value)))
    {
    }
    
    public bool IsValid {get {return _valid;} set{_valid=value;}}
    
    public int GetCapacity() {return timestamps.Length;}
    
    public void Reset()
    {
        _valid = false;
        Array.Clear(timestamps, 0, timestamps.Length);
        kinectFrames.Reset();
        binaryFrames.Reset();
    }
    
    /// <summary>
    /// The target must have at least this capacity, since Array.Copy throws when the destination is
    /// shorter; the validity flag is copied along with the data.
    /// </summary>
    public void CopyTo(SkeletonFrameBuffer target)
    {
        target.IsValid = this.IsValid;
        Array.Copy(this.timestamps, target.timestamps, this.GetCapacity());
        this.kinectFrames.CopyTo(target.kinectFrames);
        this.binaryFrames.CopyTo(target.binaryFrames);
    }
    
    public SkeletonFrameBuffer Clone()
    {
        // The new buffer is sized from this buffer's capacity and the Items lengths of its two
        // blocks before the data is copied across.
        var result = new SkeletonFrameBuffer(GetCapacity(), this.kinectFrames.Items.Length, this.binaryFrames.Items.Length);
        CopyTo(result);
        
        return result;
    }
	
	/// <summary>
	/// Returns null for an index out of range, an invalid buffer, any model other than FullBody
	/// (including null), or an empty byte record; otherwise it decodes that frame's bytes.
	/// </summary>
	public K2SkeletonFrame ReadFrame(int index, SkeletonModel? model)
    {
        if (index < 0 || index >= GetCapacity() || !IsValid)
            return null;
        
        if (model != SkeletonModel.FullBody)
            return null;
        
        var skeletonReader = new SkeletonBinaryReader(model.Value);
        
        DataBlock<byte>.Bucket states = this.binaryFrames[index];
        
        if (states.Length() == 0)
            return null;

        return skeletonReader.ReadK2SkeletonFrame(states.Data, states.Start, states.Length());
    }
}

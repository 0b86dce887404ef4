/*
 * Holds helper types for character pose data, plus an uploader that feeds poses to a GPU compute
 * effect. PoseBufferUploader packs each actor's bone rotations and root translation into one
 * shared quaternion array, writes it and per-bone offset/parent data into buffers, then dispatches
 * the effect, so poses must be added before CreateBuffer and ApplyEffect run. IndexTable keeps a
 * grid of per-keyframe, per-stream counts with binary read/write and prefix-sum lookup.
 * ActorHeightSelector picks the actor list with the most frames behind its height estimates and
 * serves heights by position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using cytaRia.Imaging;
using evveTix.CharacterAnimation;
using zalleLixSkeletonModels;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;

/// <summary>
/// Sizes the base byte storage from the BitmapInfo's ImageSizeInBytes, so the buffer always matches
/// the described image.
/// </summary>
sealed class BitmapProvider : LockedByteSource, IImageFrame, IFrameBuffer
{
    readonly BitmapInfo bmpi;

    public BitmapProvider(int width, int height, BitmapFormat fmt) : this(CreateBitmap(width, height, fmt))
    {
    }

    BitmapProvider(BitmapInfo info) : base(info.ImageSizeInBytes)
    {
        bmpi = info;
    }

    static BitmapInfo CreateBitmap(int width, int height, BitmapFormat fmt) => new BitmapInfo { Width=width, Height=height, Format=fmt };

    public BitmapInfo GetInfo() => bmpi;
}
sealed class IndexTable : ISerializable2
{
    int _version;
    int _offset;
    readonly int[][] _frCounts;

    /// <summary>
    /// Builds one row per keyframe and one column per stream, and sets the offset to 4 bytes for
    /// the version plus 4 per count, matching what Write emits; for example keyframes with 3 and 2
    /// streams give 4 + 12 + 8 = 24.
    /// </summary>
    public IndexTable(ITimelineTrack track)
    {
        var packages = track.GetKeyframes().ToList();
        _frCounts = new int[packages.Count][];
        SetOffset(4);
        for (int i = 0; i < _frCounts.Length; i++)
        {
            _frCounts[i] = new int[packages[i].GetStreams().Count()];
            SetOffset(GetOffset() + _frCounts[i].Length * 4);
        }
    }

    public int GetVersion() => _version;

    public void SetVersion(int value) => _version = value;

    public int GetOffset() => _offset;

    void SetOffset(int value) => _offset = value;

    public int GetRowCount() => _frCounts.Length;

    public int GetColumnCount(int time) => _frCounts[time].Length;

    public void SetValue(int time, int frNo, int value) => _frCounts[time][frNo] = value;

    /// <summary>
    /// Offset is the sum of every count before the given cell in row-major order; with rows [2,3]
    /// and [4,1], time 1 and frNo 1 give offset 2 + 3 + 4 = 9 and actNo 1.
    /// </summary>
    public void GetValueAndPrefixSum(int time, int frNo, out int actNo, out int offset)
    {
        offset = 0;
        for (int t = 0; t <= time; t++)
        {
            int endA = t == time ? frNo : _frCounts[t].Length;
            for (int a = 0; a < endA; a++)
                offset = offset + _frCounts[t][a];
        }
        actNo = _frCounts[time][frNo];
    }

    /// <summary>
    /// Adds the last cell to everything before it, which is the total of all counts; a table with
    /// no rows, or whose last row is empty, indexes at -1 and throws.
    /// </summary>
    public int GetValueWithPrefix()
    {
        int time = GetRowCount() - 1;
        int frNo = GetColumnCount(time) - 1;
        GetValueAndPrefixSum(time, frNo, out int actNo, out int offset);
        return actNo + offset;
    }

    /// <summary>
    /// Tables are equal only when version, offset, shape and every count match; GetHashCode uses
    /// just version and offset, which equal tables always share.
    /// </summary>
    public override bool Equals(object obj)
    {
        if(!(obj is IndexTable bit))
            return false;
        if (GetVersion() != bit.GetVersion() || GetOffset() != bit.GetOffset() || _frCounts.Length != bit._frCounts.Length)
            return false;
        for (int i = 0; i < _frCounts.Length; i++)
        {
            if (_frCounts[i].Length != bit._frCounts[i].Length)
                return false;
            for (int j = 0; j < _frCounts[i].Length; j++)
                if (_frCounts[i][j] != bit._frCounts[i][j])
                    return false;
        }
        return true;
    }

    public override int GetHashCode()
    {
        int hashCode = GetVersion() ^ GetOffset();
        return hashCode;
    }

    /// <summary>
    /// Fills the shape fixed by the constructor, so the stream must come from a table with the same
    /// rows and columns; a negative count throws NullDataException after earlier cells have already
    /// been overwritten.
    /// </summary>
    public void Read(BinaryReader stream)
    {
        SetVersion(stream.ReadInt32());
        foreach (var b in _frCounts)
        {
            for (int i = 0; i < b.Length; i++)
            {
                int sum = stream.ReadInt32();

                if (sum < 0)
                    throw new NullDataException();
                b[i] = sum;
            }
        }
    }

    public void Write(BinaryWriter stream)
    {
        stream.Write(GetVersion());
        foreach (var b in _frCounts)
        {
            foreach (var s in b)
            {
                stream.Write(s);
            }
        }
    }
}
public sealed class ActorHeightSelector
{
    IReadOnlyList<IReadOnlyList<ActorHeightData>> _arrayActors;
    int _frameCount;
    int _actorActive;
    List<IReadOnlyList<TakeData>> _takes;

    public ActorHeightSelector(ITimelineTrack bvhb, ISceneGroup char3d)
    {
        CalculateActorData(bvhb, char3d);
        GetActorActives(bvhb, char3d);
    }

    public int ActorCount { get; private set; }

    public int GetFrameCount() => _frameCount;

    public void SetFrameCount(int value) => _frameCount = value;

    /// <summary>
    /// Chooses the list whose FramesUsedForCalculation sum is largest, keeping the earliest on ties
    /// (sums 150, 300, 300 pick index 1). The frame count is set to that list's length, which
    /// bounds SetFilter later.
    /// </summary>
    void CalculateActorData(ITimelineTrack bvhb, ISceneGroup char3d)
    {
        _arrayActors = GetActorHeights(bvhb, char3d);
        _actorActive = 0;
        if (_arrayActors == null || _arrayActors.Count == 0)
            ActorCount = 0;
        else
        {
            int max = _arrayActors[0].Sum(x => x.FramesUsedForCalculation);
            for (int i = 1; i < _arrayActors.Count; i++)
            {
                int cur = _arrayActors[i].Sum(x => x.FramesUsedForCalculation);
                if (cur > max)
                {
                    _actorActive = i;
                    max = cur;
                }
            }
            ActorCount = _arrayActors[_actorActive].Count;
        }
        SetFrameCount(ActorCount);
    }
 
    /// <summary>
    /// Only skeleton keyframes add a list, but a counts every keyframe, so the scene group is
    /// picked by keyframe position, not by position in the result. Heights of zero or less, or
    /// based on fewer than 100 frames, are dropped.
    /// </summary>
    IReadOnlyList<IReadOnlyList<ActorHeightData>> GetActorHeights(ITimelineTrack bvhb, ISceneGroup char3d)
    {
        var actHeight = new List<IReadOnlyList<ActorHeightData>>();

        int a = 0;
        foreach (ISkeletonPackage item in bvhb.GetKeyframes())
        {
            if (item.GetHeader() == ellaZa.Format.TrackKind.Skeleton)
            {
                var actor = new ArchiveEntry(item.GetStreams().ElementAt(0), char3d.GetGroups().ElementAt(a).GetChildren().ElementAt(0));
                actHeight.Add(actor.GetStore().GetActorHeights().Where(x =>
                            x.ActorHeight > 0 && x.FramesUsedForCalculation >= 100).ToList());
            }
            a++;
        }

        return actHeight;
    }
    /// <summary>
    /// Builds the take lists in the same skeleton-only order as the height lists, using the same
    /// keyframe-to-group pairing.
    /// </summary>
    void GetActorActives(ITimelineTrack bvhb, ISceneGroup char3d)
    {
        _takes = new List<IReadOnlyList<TakeData>>();
        int a = 0;
        foreach (ISkeletonPackage item in bvhb.GetKeyframes())
        {
            if (item.GetHeader() == ellaZa.Format.TrackKind.Skeleton)
            {
                var actor = new ArchiveEntry(item.GetStreams().ElementAt(0), char3d.GetGroups().ElementAt(a).GetChildren().ElementAt(0));
                _takes.Add(actor.GetStore().GetTakes());
            }
            a++;
        }
    }

    /// <summary>
    /// time indexes the skeleton-only take lists; past the end it returns null.
    /// </summary>
    public IReadOnlyList<TakeData> GetTake(int time)
    {
        if (_takes == null || _takes.Count <= time)
            return null;
        return _takes[time];
    }

    /// <summary>
    /// Ranks the chosen actor's heights by frame count and keeps the first GetFrameCount() of that
    /// ranking, then returns the time-th kept entry in the list's own order, not the ranked order.
    /// With the frame count still equal to the list length, every entry is kept and the result is
    /// list[time].
    /// </summary>
    public double? GetActorHeightAt(int time)
    {
        if (_arrayActors.Count == 0)
            return null;

        var list = _arrayActors[_actorActive];
        var actorHeightDatas = list.OrderByDescending(x => x.FramesUsedForCalculation)
            .Where(SetFilter).ToList();
        if (time >= actorHeightDatas.Count)
            return null;

        int j = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if(actorHeightDatas.Contains(list[i]))
                if (time == j++)
                    return list[i].ActorHeight;
        }

        return null;
    }

    /// <summary>
    /// Used with the indexed Where overload, so x is the position in the ranked sequence, not a
    /// frame value.
    /// </summary>
    bool SetFilter(ActorHeightData es, int x) => x < GetFrameCount();
}

sealed class Pair5<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly T0 item0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly T1 item1;

    [DebuggerHidden]
    public Pair5(T0 item0, T1 item1)
    {
        this.item0 = item0;
        this.item1 = item1;
    }

    public T0 GetFirst() => item0;

    public T1 GetSecond() => item1;

    [DebuggerHidden]
    public override bool Equals(object o)
    {
        // Reference equality short-circuits; otherwise both items are compared with their default
        // equality comparers.
        return this == o as Pair5<T0, T1> || o is Pair5<T0, T1> tuple && EqualityComparer<T0>.Default.Equals(item0, tuple.item0) && EqualityComparer<T1>.Default.Equals(item1, tuple.item1);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        return (-321194967 + EqualityComparer<T0>.Default.GetHashCode(item0)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(item1);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        string arg0 = item0 != null ? item0.ToString() : null;
        string arg1 = item1 != null ? item1.ToString() : null;
        // Formats both item strings with a format string taken from the resource table; null items
        // pass as null arguments.
        return string.Format(null, ResourceStrings4.GetString(-194572814), arg0, arg1);
    }
}
public sealed class PoseBufferUploader : IDisposable, IBufferProvider
{
    Buffer<Quaternion> _poseBuffer;
    Buffer<Matrix> _localTransformBuffer;
    readonly Effect _effect;
    readonly GraphicsDevice _device;
    readonly DeviceContext _context;
    readonly int _actorCount;
    readonly Character3D _skeleton3d;
    readonly int _numberOfBones;
    readonly int _numberOfShapeParams;
    
    readonly Vector4[] _boneInformation;
    readonly Buffer<Vector4> _boneInformationBuffer;

    /// <summary>
    /// Layout per actor: _numberOfBones rotations, then one slot holding the root translation in
    /// XYZ with W = 1. With 20 bones, actor 2 uses indices 42 to 61 for rotations and 62 for
    /// translation.
    /// </summary>
    readonly Quaternion[] _emptyPose;
    bool _bodyCreated;

    public Buffer<Quaternion> GetRotationBuffer() => _poseBuffer;

    void SetRotationBuffer(Buffer<Quaternion> value) => _poseBuffer = value;

    public Buffer<Matrix> GetMatrixBuffer() => _localTransformBuffer;

    void SetMatrixBuffer(Buffer<Matrix> value) => _localTransformBuffer = value;

    public bool HasData() => false;

    /// <summary>
    /// The int is cast to uint unchecked, so a negative size wraps to a large value.
    /// </summary>
    public uint GetValueAt(int size)
    {
        var sizeT = size;
        return (uint)sizeT;
    }

    public Buffer<Vector4> GetBoneDataBuffer() { return _boneInformationBuffer; }

    /// <summary>
    /// The first external buffer bound disposes the buffer this object held and sets _bodyCreated,
    /// after which Dispose leaves the rotation buffer to its caller.
    /// </summary>
    public void BindPoseBuffer(Buffer<Quaternion> poseBuffer)
    {
        _effect.Parameters[ResourceStrings4.GetString(-194632381)].SetResource(poseBuffer);
        if (!_bodyCreated)
        {
            if (GetRotationBuffer() != null)
            {
                GetRotationBuffer().Dispose();
            }
            _bodyCreated = true;
        }

        SetRotationBuffer(poseBuffer);
    }

    public void SetTechnique(int t_index)
    {
        // The technique name is a resource prefix followed by the index, so t_index must match a
        // technique defined in the effect.
        _effect.CurrentTechnique = _effect.Techniques[ResourceStrings4.GetString(-194524456) + t_index.ToString()];
    }

    public void Dispose()
    {
        _effect.Dispose();
        if (!_bodyCreated)
        {
            if (GetRotationBuffer() != null)
            {
                GetRotationBuffer().Dispose();
            }
        }
        _boneInformationBuffer.Dispose();
        GetMatrixBuffer().Dispose();
    }

    /// <summary>
    /// Writes the skeleton's T-pose into every actor slot, then uploads and dispatches, giving a
    /// known reference pose on the GPU.
    /// </summary>
    void CheckForCorrectTPose()
    {
        UploadBoneData();

        for (int i = 0; i < _actorCount; i++)
        {
            var selectedTPose = _skeleton3d.TPose;
            AddPoseToBuffer(selectedTPose, i);
        }
        CreateBuffer();
        ApplyEffect();
    }

    public void UploadBoneData()
    {
        for (int bN = 0; bN < _skeleton3d.Bones.Count; bN++)
        {
            // XYZ carries the bone offset; W stays -1 for a root, otherwise it takes the parent's
            // depth. _boneInformation must hold at least as many entries as the skeleton has
            // bones.
            _boneInformation[bN] = new Vector4(_skeleton3d.Bones[bN].Offset, -1f);

            if (_skeleton3d.Bones[bN].Parent != null)
            {
                int pt = _skeleton3d.Bones[bN].Parent.GetDepth();
                _boneInformation[bN].W = pt;
            }
        }
        _boneInformationBuffer.SetData(_boneInformation, 0, 0, 0, SetDataOptions.NoOverwrite);
    }

    /// <summary>
    /// Each store contributes KeyPose1 into slot j; slots beyond the array's length keep whatever
    /// poses were written before.
    /// </summary>
    public void UploadPoses(PoseStore[] poseState)
    {
        for (int j = 0; j < poseState.Length; j++)
        {
            var actor = poseState[j];

            AddPoseToBuffer(actor.KeyPose1, j);
        }

        CreateBuffer();
        ApplyEffect();
    }
    public void UploadPoses(Pose3D[] poses)
    {
        for (int j = 0; j < poses.Length; j++)
        {
            var pose = poses[j];

            AddPoseToBuffer(pose, j);
        }
        CreateBuffer();
        ApplyEffect();
    }

    public void UploadPoses(Pose3D pose)
    { 
        UploadPoses(new Pose3D[] { pose });
    }

    void AddPoseToBuffer(Pose3D poseO, int i)
    {
        // Rotations must fit in the slot's _numberOfBones entries, or they run into the next
        // actor's translation slot.
        poseO.Rotations.CopyTo(_emptyPose, i * (_numberOfBones + 1));
        var pos = poseO.Translation;
        var posW = new Quaternion(pos.X, pos.Y, pos.Z, 1.0f);
        _emptyPose[(i) * (_numberOfBones + 1) + _numberOfBones] = posW;
    }

    void CreateBuffer()
    {
        // Needs a rotation buffer to be set; the whole array is written each time, then bone data
        // is refreshed.
        GetRotationBuffer().SetData(_emptyPose, 0, 0, 0, SetDataOptions.NoOverwrite);
        UploadBoneData();
    }

    public void ApplyEffect()
    {
        // Dispatches the compute effect with the bone count.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(_effect, _numberOfBones);
    }

    /// <summary>
    /// Adds one per parent link until a root is reached; a bone whose parent's parent is a root,
    /// called with v = 0, returns 2.
    /// </summary>
    int CalculateBoneDepth(Bone3D rootBone, int v)
    {
        if (rootBone.Parent == null)
            return v;

        var nextBone = rootBone.Parent;

        var value = v + 1;
        return CalculateBoneDepth(nextBone, value);
    }
}

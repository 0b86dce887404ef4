/*
 * Keeps the pose results for one capture: key poses, bone matrices, appearance, cameras, per-joint
 * arrays, two flag bits and, in a dictionary keyed by DnnPoseKind, one PoseEntry for each kind of
 * pose. Each PoseEntry holds whole-frame pose data plus a BodyPose per tracking id, and each
 * BodyPose holds that body's screen and world poses. UpdateJointCache turns Kinect-style skeleton
 * joints into camera-transformed positions, kept per camera index. DeepClone copies down through
 * entries and body poses via CloneEntry and CloneBodyPose, so a clone can be changed without
 * touching the source's entries.
 */
using System.Linq;

public sealed class PoseStore
{
    public evveTix.CharacterAnimation.Pose3D KeyPose1, KeyPose2, KeyPose3, KeyPose4;
    public SharpDX.Matrix[] BoneMatrices;
    public evveTix.CharacterAnimation.ActorAppearance Appearance;
    public System.Collections.Generic.List<evveTix.Optics.Camera> Cameras;
    public SharpDX.Vector3[] JointPositions;
    public System.Nullable<float>[] JointWeights;
    public System.Nullable<SharpDX.Quaternion>[] JointRotations;
    /// <summary>
    /// Bit field: 0x01 is read and written by IsTracked/SetTracked, 0x02 by IsLocked/SetLocked;
    /// other bits are left untouched by both setters.
    /// </summary>
    private int flags;
    /// <summary>
    /// Per camera index, one slot per joint; a null slot means that joint was not tracked, and a
    /// null array means no body for that camera.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, SharpDX.Vector3?[]> jointCache;
    protected System.Collections.Generic.Dictionary<DnnPoseKind, PoseEntry> poseEntries = new System.Collections.Generic.Dictionary<DnnPoseKind, PoseEntry>();
    /// <summary>
    /// Yields KeyPose1, KeyPose2 and KeyPose3 in that order, including null values as they stand.
    /// </summary>
    public System.Collections.Generic.IEnumerable<evveTix.CharacterAnimation.Pose3D> EnumerateKeyPoses()
    {
        yield return this.KeyPose1;
        yield return this.KeyPose2;
        yield return this.KeyPose3;
    }
    public bool IsTracked()
        => (this.flags & 0x01) == 0x01;
    /// <summary>
    /// Sets or clears only bit 0x01; for example flags 3 with value false becomes 2, so the locked
    /// bit survives.
    /// </summary>
    public void SetTracked(bool value)
    {
        if (value)
            this.flags |= 0x01;
        else
            this.flags &= ~0x01;
    }
    public bool IsLocked()
        => (this.flags & 0x02) == 0x02;
    /// <summary>
    /// Sets or clears only bit 0x02; for example flags 1 with value true becomes 3.
    /// </summary>
    public void SetLocked(bool value)
    {
        if (value)
            this.flags |= 0x02;
        else
            this.flags &= ~0x02;
    }
    public System.Collections.Generic.Dictionary<int, SharpDX.Vector3?[]> GetJointCache() => jointCache;
    private void SetJointCache(System.Collections.Generic.Dictionary<int, SharpDX.Vector3?[]> value) => jointCache = value;
    public void ClearJointCache() => SetJointCache(null);
    /// <summary>
    /// The cache dictionary is created on first use, so GetJointCache returns null until this runs
    /// or after ClearJointCache.
    /// </summary>
    public void UpdateJointCache(zalleLixSkeletonModels.Kinect2.K2SkeletonBody body, int cameraIndex, evveTix.Optics.Camera camera)
    {
        if (GetJointCache() == null) SetJointCache(new System.Collections.Generic.Dictionary<int, SharpDX.Vector3?[]>());
        // A null body stores null for the camera and the early return below follows; otherwise an
        // array sized to the body's joints is made only when none exists, and an existing array
        // for that camera is reused and overwritten.
        if (body == null || !GetJointCache().ContainsKey(cameraIndex) || GetJointCache()[cameraIndex] == null)
            GetJointCache()[cameraIndex] = body == null ? null : new SharpDX.Vector3?[body.JointGlobalPositions.Length];
        var joints = GetJointCache()[cameraIndex];
        if (joints == null) return;
        for (int i = 0; i < body.JointGlobalPositions.Length; i++)
        {
            var position = body.JointGlobalPositions[i];
            var status = body.JointTrackingStatuses[i];
            // Joints reported NotTracked become null; the rest are cast to float and mapped
            // through camera.Transform with TransformCoordinate, which divides by the resulting w.
            joints[i] = status == zalleLixSkeletonModels.TrackingStatus.NotTracked ? null
                : SharpDX.Vector3.TransformCoordinate(new SharpDX.Vector3((float)position.X, (float)position.Y, (float)position.Z), camera.Transform);
        }
    }
    public PoseStore DeepClone()
    {
        // MemberwiseClone copies references, so JointPositions, JointWeights, JointRotations and
        // the joint cache stay shared with the source; only the members handled below get their
        // own copies.
        var clone = (PoseStore)MemberwiseClone();
        if (Appearance != null) clone.Appearance = Appearance.Clone();
        if (Cameras != null)
        {
            clone.Cameras = new System.Collections.Generic.List<evveTix.Optics.Camera>();
            foreach (var camera in Cameras) clone.Cameras.Add(camera.Clone());
        }
        if (KeyPose1 != null) clone.KeyPose1 = KeyPose1.Clone();
        if (KeyPose2 != null) clone.KeyPose2 = KeyPose2.Clone();
        if (KeyPose3 != null) clone.KeyPose3 = KeyPose3.Clone();
        if (KeyPose4 != null) clone.KeyPose4 = KeyPose4.Clone();
        if (BoneMatrices != null)
        {
            clone.BoneMatrices = new SharpDX.Matrix[BoneMatrices.Length];
            // Matrix is a struct, so Array.Copy gives the clone independent matrices.
            System.Array.Copy(BoneMatrices, clone.BoneMatrices, BoneMatrices.Length);
        }
        // A fresh dictionary is needed here: the memberwise copy still points at the source's
        // dictionary, where AddEntry would return false for every existing key.
        clone.poseEntries = new System.Collections.Generic.Dictionary<DnnPoseKind, PoseEntry>();
        foreach (var kind in GetPoseEntries().Keys)
            clone.AddEntry(kind, GetPoseEntries()[kind].CloneEntry());
        return clone;
    }
    public System.Collections.Generic.IReadOnlyDictionary<DnnPoseKind, PoseEntry> GetPoseEntries() => poseEntries;
    /// <summary>
    /// Adds an empty entry for the kind when none exists, so later setters always have an entry to
    /// write into.
    /// </summary>
    public PoseEntry GetOrCreateEntry(DnnPoseKind kind) { if (this.TryGetEntry(kind, out var existing)) return existing; this.AddEntry(kind, new PoseEntry(kind)); return this.poseEntries[kind]; }
    public bool TryGetEntry(DnnPoseKind kind, out PoseEntry entry)
    {
        if (this.poseEntries.ContainsKey(kind))
        { entry = this.poseEntries[kind]; return true; }
        else
        { entry = default; return false; }
    }
    /// <summary>
    /// Returns false both when the kind has no entry and when that entry has no body with the
    /// tracking id.
    /// </summary>
    public bool TryGetBodyPose(DnnPoseKind kind, int trackingId, out BodyPose bodyPose)
    {
        if (this.poseEntries.ContainsKey(kind))
            if (this.poseEntries[kind].TryGetBodyPose(trackingId, out bodyPose))
                return true;
        bodyPose = default;
        return false;
    }
    /// <summary>
    /// Stores the same PoseEntry instance under every kind, so a change made through one kind is
    /// seen through all of them.
    /// </summary>
    public void SetEntryForAllKinds(PoseEntry entry)
    {
        foreach (var kind in System.Enum.GetValues(typeof(DnnPoseKind)).Cast<DnnPoseKind>())
            this.ReplaceEntry(kind, entry);
    }
    /// <summary>
    /// The key is removed first, so the following AddEntry succeeds and the exception is reached
    /// only if that add reports failure.
    /// </summary>
    public void ReplaceEntry(DnnPoseKind kind, PoseEntry entry)
    {
        if (this.poseEntries.ContainsKey(kind))
            this.poseEntries.Remove(kind);
        if (!this.AddEntry(kind, entry))
            throw new System.InvalidOperationException();
    }
    /// <summary>
    /// Never overwrites: an existing kind makes this return false and keeps the old entry.
    /// </summary>
    public bool AddEntry(DnnPoseKind kind, PoseEntry entry)
    {
        if (this.poseEntries.ContainsKey(kind))
            return false;
        else
        { this.poseEntries.Add(kind, entry); return true; }
    }
    /// <summary>
    /// Returns null when no entry exists for the kind, as it does when the entry holds no pose
    /// data.
    /// </summary>
    public brideRo.PoseData3 GetPoseData(DnnPoseKind kind)
    {
        if (this.poseEntries.ContainsKey(kind))
            return this.poseEntries[kind].GetPoseData();
        return default;
    }
    /// <summary>
    /// Each kind receives its own clone of the data, unlike SetEntryForAllKinds, which shares one
    /// instance.
    /// </summary>
    public void SetPoseDataForAllKinds(brideRo.PoseData3 poseData)
    {
        foreach (var kind in System.Enum.GetValues(typeof(DnnPoseKind)).Cast<DnnPoseKind>())
            this.SetPoseData(kind, poseData.Clone());
    }
    public void SetPoseData(DnnPoseKind kind, brideRo.PoseData3 poseData) => this.GetOrCreateEntry(kind).SetPoseData(poseData);
    public evveTix.CharacterAnimation.Pose3D GetPose3D(DnnPoseKind kind)
    {
        if (this.poseEntries.ContainsKey(kind))
            return this.poseEntries[kind].GetPose3D();
        return default;
    }
    public void SetPose3DForAllKinds(evveTix.CharacterAnimation.Pose3D pose)
    {
        // A null pose is passed on as null for every kind; otherwise each kind gets a separate
        // clone.
        foreach (var kind in System.Enum.GetValues(typeof(DnnPoseKind)).Cast<DnnPoseKind>())
            this.SetPose3D(kind, pose == null ? null : pose.Clone());
    }
    public void SetPose3D(DnnPoseKind kind, evveTix.CharacterAnimation.Pose3D pose) => this.GetOrCreateEntry(kind).SetPose3D(pose);
    /// <summary>
    /// These three helpers read the Filtered kind and give null when it has no entry.
    /// </summary>
    public PoseEntry GetFilteredEntry() => !this.GetPoseEntries().ContainsKey(DnnPoseKind.Filtered) ? default : this.GetPoseEntries()[DnnPoseKind.Filtered];
    public brideRo.PoseData3 GetFilteredPoseData() => !this.GetPoseEntries().ContainsKey(DnnPoseKind.Filtered) ? default : this.GetPoseEntries()[DnnPoseKind.Filtered].GetPoseData();
    public evveTix.CharacterAnimation.Pose3D GetFilteredPose3D() => !this.GetPoseEntries().ContainsKey(DnnPoseKind.Filtered) ? default : this.GetPoseEntries()[DnnPoseKind.Filtered].GetPose3D();
    public sealed class PoseEntry : System.ICloneable
    {
        private DnnPoseKind kind;
        protected System.Collections.Generic.Dictionary<int, BodyPose> bodyPoses = new System.Collections.Generic.Dictionary<int, BodyPose>();
        private brideRo.PoseData3 poseData;
        private evveTix.CharacterAnimation.Pose3D pose3D;
        public PoseEntry(DnnPoseKind kind) { this.SetKind(kind); }
        public DnnPoseKind GetKind() => this.kind;
        private void SetKind(DnnPoseKind value) => this.kind = value;
        public System.Collections.Generic.IReadOnlyDictionary<int, BodyPose> GetBodyPoses() => this.bodyPoses;
        public brideRo.PoseData3 GetPoseData() => this.poseData;
        public void SetPoseData(brideRo.PoseData3 value) => this.poseData = value;
        public evveTix.CharacterAnimation.Pose3D GetPose3D() => this.pose3D;
        public void SetPose3D(evveTix.CharacterAnimation.Pose3D value) => this.pose3D = value;
        /// <summary>
        /// True when either the pose data or the 3D pose is missing; an entry counts as filled only
        /// when both are set.
        /// </summary>
        public bool IsEmpty()
        {
            if (this.GetPoseData() == null) return true;
            return this.GetPose3D() == null;
        }
        /// <summary>
        /// Creates a blank BodyPose for an unknown tracking id, so the caller always gets an object
        /// stored in this entry.
        /// </summary>
        public BodyPose GetOrCreateBodyPose(int trackingId)
        {
            if (this.TryGetBodyPose(trackingId, out var existing))
                return existing;
            this.AddBodyPose(trackingId);
            return this.bodyPoses[trackingId];
        }
        public bool TryGetBodyPose(int trackingId, out BodyPose bodyPose)
        {
            if (this.bodyPoses.ContainsKey(trackingId))
            { bodyPose = this.bodyPoses[trackingId]; return true; }
            else
            { bodyPose = default; return false; }
        }
        public bool AddBodyPose(int trackingId)
        {
            if (!this.bodyPoses.ContainsKey(trackingId))
            { this.bodyPoses.Add(trackingId, new BodyPose(trackingId)); return true; }
            else return false;
        }
        /// <summary>
        /// Keeps the first pose added for a tracking id; a duplicate id returns false and the given
        /// pose is dropped.
        /// </summary>
        public bool AddBodyPose(int trackingId, BodyPose bodyPose)
        {
            if (!this.bodyPoses.ContainsKey(trackingId))
            { this.bodyPoses.Add(trackingId, bodyPose); return true; }
            else return false;
        }
        /// <summary>
        /// The clone keeps the kind and starts with no bodies, so CopyInto fills it fully.
        /// </summary>
        public PoseEntry CloneEntry()
        {
            PoseEntry result;
            {
                var clone = new PoseEntry(this.GetKind());
                this.CopyInto(clone);
                result = clone;
            }
            return result;
        }
        object System.ICloneable.Clone()
        {
            return this.CloneEntry();
        }
        /// <summary>
        /// Body poses go in through AddBodyPose, so tracking ids the target already has keep their
        /// existing pose; the pose data and 3D pose are always overwritten, with null when the
        /// source has none.
        /// </summary>
        public void CopyInto(PoseEntry target)
        {
            foreach (var trackingId in this.bodyPoses.Keys)
                target.AddBodyPose(trackingId, this.GetBodyPoses()[trackingId].CloneBodyPose());
            target.SetPoseData(this.GetPoseData()?.Clone());
            target.SetPose3D(this.GetPose3D()?.Clone());
        }
    }
    public enum DnnPoseKind { Raw, Filtered, Pose2And3 }
    public sealed class BodyPose : System.ICloneable
    {
        private readonly int trackingId;
        private bool isValid, visible;
        private int ageFrames;
        private brideRo.BoundingBox? boundingBox;
        private brideRo.PoseData2 screenPose;
        private brideRo.PoseData3 worldPose;
        private brideRo.PoseData2 screenPoseFiltered;
        private brideRo.PoseData3 rawPose, filteredPose, predictedPose;
        public BodyPose(int trackingId) { this.trackingId = trackingId; }
        public int GetTrackingId() { return this.trackingId; }
        public bool IsValid { get { return this.isValid; } set { this.isValid = value; } }
        public bool IsVisible() { return this.visible; }
        public void SetVisible(bool value) { this.visible = value; }
        public int GetAgeFrames() { return this.ageFrames; }
        public void SetAgeFrames(int value) { this.ageFrames = value; }
        public brideRo.BoundingBox? GetBoundingBox() { return this.boundingBox; }
        public void SetBoundingBox(brideRo.BoundingBox? value) { this.boundingBox = value; }
        public brideRo.PoseData2 GetScreenPose() { return this.screenPose; }
        public void SetScreenPose(brideRo.PoseData2 value) { this.screenPose = value; }
        public brideRo.PoseData3 GetWorldPose() { return this.worldPose; }
        public void SetWorldPose(brideRo.PoseData3 value) { this.worldPose = value; }
        public brideRo.PoseData2 GetScreenPoseFiltered() { return this.screenPoseFiltered; }
        public void SetScreenPoseFiltered(brideRo.PoseData2 value) { this.screenPoseFiltered = value; }
        public brideRo.PoseData3 GetRawPose() { return this.rawPose; }
        public void SetRawPose(brideRo.PoseData3 value) { this.rawPose = value; }
        public brideRo.PoseData3 GetFilteredPose() { return this.filteredPose; }
        public void SetFilteredPose(brideRo.PoseData3 value) { this.filteredPose = value; }
        public brideRo.PoseData3 GetPredictedPose() { return this.predictedPose; }
        public void SetPredictedPose(brideRo.PoseData3 value) { this.predictedPose = value; }
        public BodyPose CloneBodyPose()
        {
            var clone = new BodyPose(this.GetTrackingId())
            {
                IsValid = this.IsValid
            };
            // The bounding box is a nullable value, so assigning it copies it; the pose data
            // objects are reference types and are cloned one by one.
            clone.SetBoundingBox(this.GetBoundingBox());
            clone.SetScreenPose(this.GetScreenPose()?.Clone());
            clone.SetWorldPose(this.GetWorldPose()?.Clone());
            clone.SetScreenPoseFiltered(this.GetScreenPoseFiltered()?.Clone());
            clone.SetRawPose(this.GetRawPose()?.Clone());
            clone.SetFilteredPose(this.GetFilteredPose()?.Clone());
            clone.SetPredictedPose(this.GetPredictedPose()?.Clone());
            return clone;
        }
        object System.ICloneable.Clone()
        {
            return this.CloneBodyPose();
        }
    }
}

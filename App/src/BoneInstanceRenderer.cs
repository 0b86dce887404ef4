/*
 * Uploads tracked Gaussian samples as per-bone records to a GPU buffer and runs a compute effect
 * over them for one or all cameras. Apply is the per-frame entry point. It walks the tracking tree
 * depth-first into the records array, storing each sample's offset from its bone's T-pose position
 * and writing a packed color to the caller's array. It then remaps bone indices through the buffer
 * provider and loads camera matrices and parameters into the effect. Draw and DrawWithTechnique
 * dispatch using the record and camera counts left by the last Apply, and BuildTree fills
 * per-camera color rows using the same traversal.
 */
using System;
using System.Linq;
using evveTix.CharacterAnimation;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class BoneInstanceRenderer : IDisposable {
    public int GetBoneCount() {
        return boneCount;
    }

    /// <summary>
    /// True when each element of the instance buffer is 8 bytes wide.
    /// </summary>
    public bool UsesWideElements() {
        return InstanceBuffer.ElementSize == 8;
    }

    public void Dispose() {
        effect.Dispose();
        recordBuffer.Dispose();
        InstanceBuffer.Dispose();
        qualityBuffer.Dispose();
    }

    public void Apply(SessionSnapshot frame, Buffer<Matrix> d3DTransforms, ExpansionLevels objTrackingData, bool showFullA, int camera, float[] trackFilterQualities,
        bool displayFilteredTrack) {
        // Kept for Draw, which dispatches for a single camera when this is set.
        displayFiltered = displayFilteredTrack;
        poseParameter.SetResource(d3DTransforms);
        character.CopyProportionsFrom(frame.GetSelectedCharacter());

        // With null tracking data, the records and count from the previous call are kept and only
        // re-uploaded.
        if (objTrackingData != null) {
            UpdateRecords(objTrackingData, showFullA, trackFilterQualities);
        }

        // Discard replaces the whole buffer contents instead of updating them in place.
        recordBuffer.SetData(records, 0, 0, 0, SetDataOptions.Discard);

        // Slots beyond the frame's camera count get zero parameters and identity matrices, so no
        // slot keeps data from an earlier frame that had more cameras.
        for (int i = 0; i < cameraParams.Length; i++) {
            if (i < frame.GetCameras().Count) {
                cameraParams[i] = new Vector4(frame.GetCameras()[i].Position, frame.GetCameras()[i].UnitHeightAtUnitDistance);
                viewProjections[i] = frame.GetCameras()[i].View * frame.GetCameras()[i].Projection;
            }
            else {
                cameraParams[i] = Vector4.Zero;
                viewProjections[i] = Matrix.Identity;
            }
        }
        ActiveCount = frame.GetCameras().Count;
        // The aspect ratio comes from the first camera, so the frame needs at least one camera.
        effect.Parameters[ResourceStrings4.GetString(-194631782)].SetValue(frame.GetCameras()[0].AspectRatio);
        effect.Parameters[ResourceStrings4.GetString(-194631521)].SetValue(viewProjections);
        effect.Parameters[ResourceStrings4.GetString(-194631602)].SetValue(cameraParams);
        effect.Parameters[ResourceStrings4.GetString(-194525864)].SetValue((uint)boneCount);
        // In filtered mode the effect is given the frame's current camera index; otherwise 0.
        effect.Parameters[ResourceStrings4.GetString(-194631764)].SetValue((uint)(displayFilteredTrack ? frame.GetCurrentCameraIndex() : 0));

        SelectTechnique(camera);
        currentCamera = camera;
    }

    private void SelectTechnique(int camera) {
        // Technique names are a fixed prefix followed by the camera index in decimal.
        effect.CurrentTechnique = effect.Techniques[ResourceStrings4.GetString(-194524456) + camera.ToString()];
    }

    public void SetTechnique(int camera) {
        string name = ResourceStrings4.GetString(-194524456) + camera.ToString();
        // Same name as SelectTechnique plus an extra suffix, picking a variant technique;
        // currentCamera is not changed here.
        effect.CurrentTechnique = effect.Techniques[name + ResourceStrings4.GetString(-194631756)];
    }

    public void DrawWithTechnique(int camera) {
        // Drawing for a different camera switches technique for this one dispatch only, then
        // restores the technique Apply chose.
        if (currentCamera != camera) {
            SelectTechnique(camera);
            Draw();
            SelectTechnique(currentCamera);
        } else {
            Draw();
        }
    }

    public void Draw() {
        // Dispatches over the current record count, with a camera count of one in filtered mode
        // and all active cameras otherwise.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, boneCount, displayFiltered ? 1 : ActiveCount);
    }

    private float PackColor(Color color) {
        // Packs the 8-bit channels into one integer-valued float, e.g. (1, 2, 3) gives 65536 + 512
        // + 3 = 66051; the largest result, 16777215, is still exact in a float.
        return 65536 * color.R + 256 * color.G + color.B;
    }

    private float PackColor15(Color color) {
        // Keeps the top five bits of each channel, e.g. (255, 128, 0) gives 31·1024 + 16·32 + 0 =
        // 32256.
        return 1024 * (color.R / 8) + 32 * (color.G / 8) + color.B / 8;
    }

    private void UpdateRecords(ExpansionLevels tracks, bool showAll, float[] filterQuality) {
        if (tracks == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194631739));

        int count = 0;
        // T-pose positions of all bones, indexed by bone index, used as the origin for each
        // record's offset.
        Vector3[] actualBones = character.Bones.Select(GetBonePosition).ToArray();
        // showAll starts the walk at the first level of the tree and otherwise at the last; either
        // way each node's children are visited too.
        if (showAll) {
            foreach (var parent in tracks.GetFirstLevel())
                AddRecord(ref count, parent, actualBones, filterQuality);
        } else {
            foreach (var parent in tracks.GetLastLevel())
                AddRecord(ref count, parent, actualBones, filterQuality);
        }

        // The number of records written becomes the dispatch size; entries past it keep data from
        // earlier calls.
        boneCount = count;

        // Runs after boneCount is set because it converts only the records just written.
        RemapIndices();
    }

    private void RemapIndices() {
        for (int i = 0; i < boneCount; i++) {
            // Index is held as a float in the record layout and is cast back to int to look up the
            // provider's mapping.
            records[i].Index = bufferProvider.GetValueAt((int)records[i].Index);
        }
    }

    private void AddRecord(ref int count, GaussianTreeNode parent, Vector3[] bones, float[] filterQuality) {
        // Records are written in pre-order, parent before children, so the record and the color at
        // each position belong to the same node; a tree with more nodes than the records array
        // holds throws IndexOutOfRangeException.
        records[count].Index = parent.GetIndex();
        // The offset is taken from the bone's T-pose position, not its current pose.
        records[count].Offset = parent.GetGaussian().Position - bones[parent.GetIndex()];
        records[count].Radius = parent.GetGaussian().Radius;
        records[count].Normal = parent.GetGaussian().Normal;

        filterQuality[count] = PackColor(parent.GetGaussian().Color);

        count++;
        if (parent.HasChildren()) {
            foreach (var child in parent.GetChildren()) AddRecord(ref count, child, bones, filterQuality);
        }
    }

    public void BuildTree(ExpansionLevels tracks, bool showAll, float[] filterQuality, int ia) {
        if (tracks == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194631728));

        int count = 0;
        if (showAll) {
            foreach (var parent in tracks.GetFirstLevel())
                AddFilterQuality(ref count, parent, filterQuality, ia);
        } else {
            foreach (var parent in tracks.GetLastLevel())
                AddFilterQuality(ref count, parent, filterQuality, ia);
        }

        boneCount = count;
    }

    private void AddFilterQuality(ref int count, GaussianTreeNode parent, float[] filterQuality, int ia) {
        // Each camera row starts at GetBoneCount() * ia, and boneCount is only reassigned after
        // the walk, so the row stride is the count from the previous UpdateRecords or BuildTree:
        // with 40 records and ia 2, colors start at index 80.
        filterQuality[GetBoneCount() * ia + count] = PackColor(parent.GetGaussian().Color);

        count++;
        if (parent.HasChildren()) {
            foreach (var child in parent.GetChildren()) AddFilterQuality(ref count, child, filterQuality, ia);
        }
    }

    private Vector3 GetBonePosition(Bone3D bone) {
        return bone.GetAbsoluteTransform(character.TPose).TranslationVector;
    }

    /// <summary>
    /// Element layout of the record buffer uploaded in Apply.
    /// </summary>
    private struct BoneRecord {
        public float Index;
        public Vector3 Offset;
        public float Radius;
        public Vector3 Normal;
    }

    public struct PointSample {
        public Vector2 Center;
        public float Width;
        public float Height;
    }

    private readonly Character3D character;
    private readonly GraphicsDevice device;
    private readonly SharpDX.Direct3D11.DeviceContext context;
    private readonly Effect effect;
    private readonly int recordCapacity;
    /// <summary>
    /// Per camera: position in XYZ and UnitHeightAtUnitDistance in W; this array's length bounds
    /// how many cameras Apply passes to the effect.
    /// </summary>
    private readonly Vector4[] cameraParams;
    private readonly Matrix[] viewProjections;
    private readonly float[] cameraValues;
    /// <summary>
    /// Camera count from the last Apply, used by Draw when not in filtered mode.
    /// </summary>
    protected int ActiveCount;
    private readonly BoneRecord[] records;
    private readonly Buffer<BoneRecord> recordBuffer;
    private EffectParameter poseParameter;
    public readonly SharpDX.Toolkit.Graphics.Buffer InstanceBuffer;
    private float[] qualities;
    private Buffer<float> qualityBuffer;

    private int boneCount;
    private IBufferProvider bufferProvider;

    /// <summary>
    /// Camera whose technique Apply selected; DrawWithTechnique restores it after drawing for
    /// another camera.
    /// </summary>
    private int currentCamera;
    private bool displayFiltered;
}

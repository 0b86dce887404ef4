/*
 * Copies one calibration frame's per-frame data out of a motion capture session's project,
 * compares such copies by content, and can write a copy back into that frame while reporting
 * whether anything differed. The constructor copies arrays out of the frame so later edits to the
 * frame do not reach the snapshot. TryLoadFromProject runs one ApplyIfChanged per field, and each
 * one defers to a matching AreEqual overload, so Equals and write-back follow the same comparison
 * rules. A second class draws a model for each camera with a numbered screen label, optional
 * per-camera tints and faint copies of camera poses held by tracked objects. ResetColors must run
 * before the Set...Colors methods, and ApplyDefaults must run before Prepare.
 */
using cytaRia;
using zalleLixMath;
using zensaNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;

internal sealed partial class CalibrationSnapshot : IEquatable<CalibrationSnapshot>
{
    /// <summary>
    /// Index into the project's calibration frame array. GetHashCode uses only this value and
    /// Equals checks it first, so snapshots of different frames never compare equal.
    /// </summary>
    public readonly int FrameIndex;

    private readonly SharpDX.Vector2[,] markerPositions2D;

    private readonly SharpDX.Vector3[] markerPositions3D;

    private readonly bool[] markerPositions3DValid;

    private readonly bool[] isInlier;

    private readonly bool[] isGroundPlane;

    private readonly bool[,] occlusion;

    private readonly bool[] isHighlighted;

    private readonly bool[,] misdetect;

    /// <summary>
    /// Jagged: one inner array per entry of the frame's detected blobs, and the constructor copies
    /// each inner array separately.
    /// </summary>
    private readonly BlobFinder.BlobEllipse[][] blobEllipses;

    private readonly bool[][] blobFlags;

    private readonly SharpDX.Vector3[,] cameraPositions3D;

    /// <summary>
    /// Holds a new array but the same frame objects as the source, because the constructor uses
    /// Array.Clone, which is shallow.
    /// </summary>
    private readonly zalleLixSkeletonModels.Kinect2.K2SkeletonFrame[] kinectSkeletons;

    private readonly int[][] kinectSkeletonBodyIds;

    /// <summary>
    /// Set from the data object's own Clone. It is cloned again when written back by
    /// ApplyIfChanged.
    /// </summary>
    private readonly evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData kinectSkeletonCalibrationResult;

    /// <summary>
    /// Copies a one-dimensional array element by element. Null passes through as null, and an empty
    /// array gives a new empty array. Select uses it as a method group for the jagged fields.
    /// </summary>
    private static T[] CopyArray<T>(T[] source)
      where T : struct
    {
        if (source == null)
        {
            return null;
        }
        T[] copy = new T[source.Length];
        System.Array.Copy(source, copy, source.Length);
        return copy;
    }

    /// <summary>
    /// Clone on a rectangular array keeps both dimensions, so a 4x3 source gives a new 4x3 array.
    /// </summary>
    private static T[,] CopyArray2D<T>(T[,] source)
      where T : struct
    {
        if (source == null)
        {
            return null;
        }
        T[,] copy = (T[,])source.Clone();
        return copy;
    }

    /// <summary>
    /// Writes this snapshot back into the same frame of the session's project and returns true only
    /// if at least one field differed. A negative index, a missing project, too few frames or a
    /// null frame give false, and nothing is written. Example: FrameIndex 5 with only 5 frames
    /// fails the Length &lt;= FrameIndex test, since the valid indices are 0 to 4.
    /// </summary>
    public bool TryLoadFromProject(MotionCaptureSession session)
    {
        if (session == null)
        {
            throw new ArgumentNullException("frame");
        }
        if (FrameIndex < 0)
        {
            return false;
        }
        MotionProject project = session.Project;
        if (project == null)
        {
            return false;
        }
        evveTix.MotionCapture.Calibration.CalibrationFrame[] frames = project.GetCalibrationFrames();
        if (frames == null || frames.Length <= FrameIndex)
        {
            return false;
        }
        evveTix.MotionCapture.Calibration.CalibrationFrame frame = frames[FrameIndex];
        if (frame == null)
        {
            return false;
        }
        // Each call below may set changed to true, and none sets it back to false, so the result
        // is true if any field differed. Array fields are assigned by reference. After a write,
        // the frame and this snapshot hold the same arrays, so a later edit made through the frame
        // also shows in the snapshot.
        bool changed = false;
        ApplyIfChanged<SharpDX.Vector2>(markerPositions2D, ref frame.MarkerPositions2D, ref changed);
        ApplyIfChanged<SharpDX.Vector3>(markerPositions3D, ref frame.MarkerPosition3D, ref changed);
        ApplyIfChanged<bool>(markerPositions3DValid, ref frame.MarkerPosition3DValid, ref changed);
        ApplyIfChanged<bool>(isInlier, ref frame.IsInlier, ref changed);
        ApplyIfChanged<bool>(isGroundPlane, ref frame.IsGroundPlane, ref changed);
        ApplyIfChanged<bool>(occlusion, ref frame.Occlusion, ref changed);
        ApplyIfChanged<bool>(isHighlighted, ref frame.IsHighlighted, ref changed);
        ApplyIfChanged<bool>(misdetect, ref frame.Misdetect, ref changed);
        ApplyIfChanged<BlobFinder.BlobEllipse>(blobEllipses, ref frame.DetectedBlobs, ref changed);
        ApplyIfChanged<bool>(blobFlags, ref frame.DetectedBlobFlags, ref changed);
        ApplyIfChanged<SharpDX.Vector3>(cameraPositions3D, ref frame.CameraPositions3D, ref changed);
        ApplyIfChanged(kinectSkeletons, ref frame.KinectSkeletons, ref changed);
        ApplyIfChanged<int>(kinectSkeletonBodyIds, ref frame.KinectSkeletonBodyIds, ref changed);
        ApplyIfChanged(kinectSkeletonCalibrationResult, ref frame.KinectSkeletonCalibrationResult, ref changed);
        return changed;
    }

    /// <summary>
    /// Each overload replaces the target only when the matching AreEqual reports a difference, so
    /// fields that are already equal keep their existing reference.
    /// </summary>
    private static void ApplyIfChanged<T>(T source, ref T target, ref bool changed)
      where T : struct
    {
        if (!AreEqual<T>(source, target))
        {
            target = source;
            changed = true;
        }
    }

    private static void ApplyIfChanged<T>(T[] source, ref T[] target, ref bool changed)
      where T : struct
    {
        if (!AreEqual<T>(source, target))
        {
            target = source;
            changed = true;
        }
    }

    private static void ApplyIfChanged<T>(T[,] source, ref T[,] target, ref bool changed)
      where T : struct
    {
        if (!AreEqual<T>(source, target))
        {
            target = source;
            changed = true;
        }
    }

    private static void ApplyIfChanged<T>(T[][] source, ref T[][] target, ref bool changed)
      where T : struct
    {
        if (!AreEqual<T>(source, target))
        {
            target = source;
            changed = true;
        }
    }

    private static void ApplyIfChanged(zalleLixSkeletonModels.Kinect2.K2SkeletonFrame[] source, ref zalleLixSkeletonModels.Kinect2.K2SkeletonFrame[] target, ref bool changed)
    {
        if (!AreEqual(source, target))
        {
            target = source;
            changed = true;
        }
    }

    /// <summary>
    /// Unlike the array overloads, this one stores a Clone of the source rather than the snapshot's
    /// own object. A null source clears the target.
    /// </summary>
    private static void ApplyIfChanged(evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData source, ref evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData target, ref bool changed)
    {
        if (!AreEqual(source, target))
        {
            target = ((source != null) ? source.Clone() : null);
            changed = true;
        }
    }

    /// <summary>
    /// Compares the frame index first, then each field with the same overloads that write-back
    /// uses. The calibration result is checked last.
    /// </summary>
    public bool Equals(CalibrationSnapshot other)
    {
        if (other is null)
        {
            return false;
        }
        if (FrameIndex != other.FrameIndex)
        {
            return false;
        }
        if (!AreEqual<SharpDX.Vector2>(markerPositions2D, other.markerPositions2D) || !AreEqual<SharpDX.Vector3>(markerPositions3D, other.markerPositions3D) || !AreEqual<bool>(markerPositions3DValid, other.markerPositions3DValid) || !AreEqual<bool>(isInlier, other.isInlier) || !AreEqual<bool>(isGroundPlane, other.isGroundPlane) || !AreEqual<bool>(occlusion, other.occlusion) || !AreEqual<bool>(isHighlighted, other.isHighlighted) || !AreEqual<bool>(misdetect, other.misdetect) || !AreEqual<BlobFinder.BlobEllipse>(blobEllipses, other.blobEllipses) || !AreEqual<bool>(blobFlags, other.blobFlags) || !AreEqual<SharpDX.Vector3>(cameraPositions3D, other.cameraPositions3D) || !AreEqual(kinectSkeletons, other.kinectSkeletons) || !AreEqual<int>(kinectSkeletonBodyIds, other.kinectSkeletonBodyIds))
        {
            return false;
        }
        return AreEqual(kinectSkeletonCalibrationResult, other.kinectSkeletonCalibrationResult);
    }

    private static bool AreEqual<T>(T first, T second)
      where T : struct
    {
        return EqualityComparer<T>.Default.Equals(first, second);
    }

    /// <summary>
    /// Null equals only null. Otherwise the lengths must match, and the elements are compared in
    /// order with the default comparer, stopping at the first difference. An empty array and a null
    /// array are not equal.
    /// </summary>
    private static bool AreEqual<T>(T[] first, T[] second)
      where T : struct
    {
        if (first == null)
        {
            return second == null;
        }
        if (second == null || second.Length != first.Length)
        {
            return false;
        }
        EqualityComparer<T> equalityComparerT = EqualityComparer<T>.Default;
        for (int i = 0; i < first.Length; i++)
        {
            if (!equalityComparerT.Equals(first[i], second[i]))
            {
                return false;
            }
        }
        return true;
    }

    private static bool AreEqual<T>(T[,] first, T[,] second)
      where T : struct
    {
        if (first == null)
        {
            return second == null;
        }
        // Both dimensions are compared, so a 2x3 and a 3x2 array do not pass this check. The
        // index loop below then runs over the first array's shape.
        if (second == null || second.GetLength(0) != first.GetLength(0) || second.GetLength(1) != first.GetLength(1))
        {
            return false;
        }
        EqualityComparer<T> equalityComparerT = EqualityComparer<T>.Default;
        for (int i = 0; i < first.GetLength(0); i++)
        {
            for (int j = 0; j < first.GetLength(1); j++)
            {
                if (!equalityComparerT.Equals(first[i, j], second[i, j]))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Jagged arrays match when their outer lengths match and each pair of inner arrays matches
    /// under the one-dimensional rules. A null inner array therefore matches only a null inner
    /// array.
    /// </summary>
    private static bool AreEqual<T>(T[][] first, T[][] second)
      where T : struct
    {
        if (first == null)
        {
            return second == null;
        }
        if (second == null || second.Length != first.Length)
        {
            return false;
        }
        for (int i = 0; i < first.Length; i++)
        {
            if (!AreEqual<T>(first[i], second[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reference equality ends the check early. Otherwise both arrays must be non-null with the
    /// same length, and each pair of frames must match.
    /// </summary>
    private static bool AreEqual(zalleLixSkeletonModels.Kinect2.K2SkeletonFrame[] first, zalleLixSkeletonModels.Kinect2.K2SkeletonFrame[] second)
    {
        if (first == second)
        {
            return true;
        }
        if (first == null || second == null)
        {
            return false;
        }
        if (first.Length != second.Length)
        {
            return false;
        }
        for (int i = 0; i < first.Length; i++)
        {
            if (!AreEqual(first[i], second[i]))
            {
                return false;
            }
        }
        return true;
    }

    private static bool AreEqual(zalleLixSkeletonModels.Kinect2.K2SkeletonFrame first, zalleLixSkeletonModels.Kinect2.K2SkeletonFrame second)
    {
        if (first == second)
        {
            return true;
        }
        if (first == null || second == null)
        {
            return false;
        }
        // Two frames that share one Bodies array, including both being null, count as equal. If
        // exactly one Bodies is null, the frames are not equal.
        if (first.Bodies == second.Bodies)
        {
            return true;
        }
        if (first.Bodies == null || second.Bodies == null)
        {
            return false;
        }
        if (first.Bodies.Length != second.Bodies.Length)
        {
            return false;
        }
        for (int i = 0; i < first.Bodies.Length; i++)
        {
            if (!AreEqual(first.Bodies[i], second.Bodies[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only two members are compared here: joint tracking statuses and joint global positions, both
    /// compared as arrays.
    /// </summary>
    private static bool AreEqual(zalleLixSkeletonModels.Kinect2.K2SkeletonBody first, zalleLixSkeletonModels.Kinect2.K2SkeletonBody second)
    {
        if (first == second)
        {
            return true;
        }
        if (first == null || second == null)
        {
            return false;
        }
        if (!AreEqual<zalleLixSkeletonModels.TrackingStatus>(first.JointTrackingStatuses, second.JointTrackingStatuses))
        {
            return false;
        }
        return AreEqual<Vector3d>(first.JointGlobalPositions, second.JointGlobalPositions);
    }

    /// <summary>
    /// Compares the two Bodies collections pairwise through the predicate-based overloads, and each
    /// pair is checked by the body overload below.
    /// </summary>
    private static bool AreEqual(evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData first, evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData second)
    {
        if (first == second)
        {
            return true;
        }
        if (first == null || second == null)
        {
            return false;
        }
        return AreEqual(first.Bodies, second.Bodies, (evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration left, evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration right) => AreEqual(left, right));
    }

    /// <summary>
    /// Counts must match. Keys are then compared in enumeration order and values likewise, so items
    /// are paired by position rather than by looking up each key.
    /// </summary>
    private static bool AreEqual<T>(Dictionary<int, T> first, Dictionary<int, T> second, EqualityPredicate<T> predicate)
    {
        if (first == null)
        {
            return second == null;
        }
        if (second == null || second.Count != first.Count)
        {
            return false;
        }
        if (first.Count == 0 && second.Count == 0)
        {
            return true;
        }
        if (!AreEqual<int>(first.Keys, second.Keys, (int leftKey, int rightKey) => leftKey == rightKey))
        {
            return false;
        }
        if (!AreEqual<T>(first.Values, second.Values, predicate))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Walks both sequences in step. The result is true only when both sequences end together and
    /// every pair passes the predicate. Example: 1,2 against 1,2,3 passes two pairs, then the first
    /// runs out while the second still has an item, so the result is false.
    /// </summary>
    private static bool AreEqual<T>(IEnumerable<T> first, IEnumerable<T> second, EqualityPredicate<T> predicate)
    {
        if (first == null)
        {
            return second == null;
        }
        if (second == null)
        {
            return false;
        }
        using (IEnumerator<T> enumerator = first.GetEnumerator())
        {
            using (IEnumerator<T> enumerator2 = second.GetEnumerator())
            {
                while (true)
                {
                    if (!enumerator.MoveNext())
                    {
                        return !enumerator2.MoveNext();
                    }
                    if (!enumerator2.MoveNext())
                    {
                        break;
                    }
                    if (!predicate(enumerator.Current, enumerator2.Current))
                    {
                        break;
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// A body calibration matches when its Joints sequence matches pair by pair under the joint
    /// overload below.
    /// </summary>
    private static bool AreEqual(evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration first, evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration second)
    {
        if (first == second)
        {
            return true;
        }
        if (first == null || second == null)
        {
            return false;
        }
        return AreEqual(first.Joints, second.Joints, (evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration left, evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration right) => AreEqual(left, right));
    }

    /// <summary>
    /// Joints match when the position, both flags and the tracking states array all match. Each is
    /// checked with the default comparer.
    /// </summary>
    private static bool AreEqual(evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration first, evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration second)
    {
        if (first == null)
        {
            return second == null;
        }
        if (second == null)
        {
            return false;
        }
        if (!AreEqual<SharpDX.Vector3>(first.Position, second.Position))
        {
            return false;
        }
        if (!AreEqual<bool>(first.IsCameraRelative, second.IsCameraRelative))
        {
            return false;
        }
        if (!AreEqual<bool>(first.IsReliable, second.IsReliable))
        {
            return false;
        }
        if (!AreEqual<evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration.JointTrackingState>(first.TrackingStates, second.TrackingStates))
        {
            return false;
        }
        return true;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as CalibrationSnapshot);
    }

    /// <summary>
    /// Uses only FrameIndex, which Equals also requires to match, so equal snapshots always share a
    /// hash code.
    /// </summary>
    public override int GetHashCode()
    {
        return FrameIndex;
    }

    /// <summary>
    /// Two null operands are equal, and a null left operand with a non-null right one is not. A
    /// null right operand is handled by Equals.
    /// </summary>
    public static bool operator ==(CalibrationSnapshot first, CalibrationSnapshot second)
    {
        if (first is null)
        {
            return second is null;
        }
        return first.Equals(second);
    }

    public static bool operator !=(CalibrationSnapshot first, CalibrationSnapshot second)
    {
        return !(first == second);
    }

    /// <summary>
    /// Lets the sequence and dictionary comparisons take the element rule as a lambda.
    /// </summary>
    private delegate bool EqualityPredicate<T>(T first, T second);

    /// <summary>
    /// Copies the fields of the project's calibration frame at frameIndex; with no such frame the
    /// fields stay null.
    /// </summary>
    public CalibrationSnapshot(MotionCaptureSession session, int frameIndex)
    {
        if (session == null)
        {
            throw new ArgumentNullException(nameof(session));
        }
        FrameIndex = frameIndex;
        evveTix.MotionCapture.Calibration.CalibrationFrame[] frames = session.Project?.GetCalibrationFrames();
        // A snapshot that returns here still keeps its FrameIndex. It therefore equals another
        // empty snapshot of the same index, since every null field compares equal to null.
        if (frameIndex < 0 || frames == null || frames.Length <= frameIndex || frames[frameIndex] == null)
        {
            return;
        }
        evveTix.MotionCapture.Calibration.CalibrationFrame frame = frames[frameIndex];
        markerPositions2D = CopyArray2D(frame.MarkerPositions2D);
        markerPositions3D = CopyArray(frame.MarkerPosition3D);
        markerPositions3DValid = CopyArray(frame.MarkerPosition3DValid);
        isInlier = CopyArray(frame.IsInlier);
        isGroundPlane = CopyArray(frame.IsGroundPlane);
        occlusion = CopyArray2D(frame.Occlusion);
        isHighlighted = CopyArray(frame.IsHighlighted);
        misdetect = CopyArray2D(frame.Misdetect);
        // Select(CopyArray) copies each inner array, so both the outer and the inner arrays are
        // new. A null inner array stays null.
        blobEllipses = frame.DetectedBlobs?.Select(CopyArray).ToArray();
        blobFlags = frame.DetectedBlobFlags?.Select(CopyArray).ToArray();
        cameraPositions3D = CopyArray2D(frame.CameraPositions3D);
        // Array.Clone is shallow: the array is new, but its frames are the same objects as in the
        // project.
        kinectSkeletons = (zalleLixSkeletonModels.Kinect2.K2SkeletonFrame[])frame.KinectSkeletons?.Clone();
        kinectSkeletonBodyIds = frame.KinectSkeletonBodyIds?.Select(CopyArray).ToArray();
        kinectSkeletonCalibrationResult = frame.KinectSkeletonCalibrationResult?.Clone();
    }
}

public sealed class CameraOverlayRenderer : RenderableBase
{
    /// <summary>
    /// Camera list shared with the caller. ResetColors sizes the color arrays from its count at the
    /// time it runs.
    /// </summary>
    public System.Collections.Generic.List<evveTix.Optics.Camera> Cameras;

    private SharpDX.Color[] cameraColors;

    private SharpDX.Color[] labelColors;

    public System.Collections.Generic.IReadOnlyList<PoseStore> TrackedObjects;

    private ModelNode cameraModel;

    private SharpDX.Toolkit.Graphics.SpriteFont labelFont;

    public bool ShowTrackedObjects;

    private bool isActive;

    /// <summary>
    /// Starts active with no color arrays, so Prepare falls back to Tint and the default label
    /// accent until ResetColors runs.
    /// </summary>
    public CameraOverlayRenderer(System.Collections.Generic.List<evveTix.Optics.Camera> cameras)
    {
        Cameras = cameras;
        SetActive(true);
        cameraColors = null;
        labelColors = null;
    }

    /// <summary>
    /// ResetColors must have run first, because cameraColors starts as null. Each index must also
    /// be below the camera count at the time of that reset.
    /// </summary>
    public void SetCameraColors(SharpDX.Color color, int[] cameraIndices)
    {
        for (int i = 0; i < cameraIndices.Length; i++)
        {
            cameraColors[cameraIndices[i]] = color;
        }
    }

    /// <summary>
    /// Fills one entry per camera with the current Tint and the default label accent. ApplyDefaults
    /// sets Tint, so calling this after ApplyDefaults gives the model's own tint.
    /// </summary>
    public void ResetColors()
    {
        cameraColors = new SharpDX.Color[Cameras.Count];
        for (int i = 0; i < cameraColors.Length; i++)
        {
            cameraColors[i] = Tint;
        }
        labelColors = new SharpDX.Color[Cameras.Count];
        for (int j = 0; j < labelColors.Length; j++)
        {
            labelColors[j] = ColorPalettes.OrangeRedAccent;
        }
    }

    public void SetLabelColors(SharpDX.Color color, int[] cameraIndices)
    {
        for (int i = 0; i < cameraIndices.Length; i++)
        {
            labelColors[cameraIndices[i]] = color;
        }
    }

    /// <summary>
    /// Loads the camera model and the label font, and takes Tint from the model. Prepare uses all
    /// of these, so this must run first.
    /// </summary>
    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        cameraModel = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey8, scene);
        Tint = cameraModel.Tint;
        labelFont = GraphicsExtensions.LoadSpriteFont(scene.Content, LookupKeys.TextureKeys.LookupKey11);
    }

    protected override void ReleaseResources()
    {
        DisposableHelper.SafeDispose(cameraModel);
        base.ReleaseResources();
    }

    /// <summary>
    /// Empty: the model and the labels are issued from Prepare, so there is nothing left to do
    /// here.
    /// </summary>
    public override void Render(Scene2 scene)
    {
    }

    public override void Prepare(Scene2 scene)
    {
        if (!IsActive())
        {
            return;
        }
        for (int i = 0; i < Cameras.Count; i++)
        {
            // Moves a point 0.3 units behind the camera along its direction into view space. If
            // that point lies within 0.5 of the eye, the camera is skipped, label included.
            // Example: a point 0.4 away is skipped, and one 0.6 away is drawn.
            SharpDX.Vector3 viewPosition = (SharpDX.Vector3)SharpDX.Vector3.Transform(Cameras[i].Position - Cameras[i].Direction * 0.3f, scene.View);
            if (viewPosition.Length() < 0.5f)
            {
                continue;
            }
            cameraModel.SetOpacity(1f);
            cameraModel.SetWorldMatrix(Cameras[i].Transform);
            cameraModel.Tint = Tint;
            // Per-camera tints apply only while the array length still equals the camera count. If
            // a camera is added after ResetColors, every camera falls back to Tint.
            if (cameraColors != null && cameraColors.Length == Cameras.Count)
            {
                cameraModel.Tint = cameraColors[i];
            }
            cameraModel.Prepare(scene);
            SharpDX.Vector3 screenPosition = scene.GraphicsDevice.Viewport.Project(Cameras[i].Position, scene.Projection, scene.View, SharpDX.Matrix.Identity);
            // A projected depth between 0 and 1 means the camera position lies between the near
            // and far planes. Outside that range no label is drawn.
            if (screenPosition.Z > 0f && screenPosition.Z < 1f)
            {
                // Labels are 1-based: the camera at index 0 is formatted with 1.
                string label = string.Format(ResourceStrings4.GetString(-194607432), i + 1);
                // Each label gets its own Begin and End in Immediate mode with no depth-stencil
                // state, so the text is drawn over the scene geometry.
                scene.SpriteBatch.Begin(SharpDX.Toolkit.Graphics.SpriteSortMode.Immediate, scene.GraphicsDevice.BlendStates.AlphaBlend, scene.GraphicsDevice.SamplerStates.Default, scene.GraphicsDevice.DepthStencilStates.None, scene.GraphicsDevice.RasterizerStates.CullNone, null);
                SharpDX.Color labelColor = ColorPalettes.OrangeRedAccent;
                if (labelColors != null && labelColors.Length == Cameras.Count)
                {
                    labelColor = labelColors[i];
                }
                scene.SpriteBatch.DrawString(labelFont, label, new SharpDX.Vector2(screenPosition.X, screenPosition.Y), labelColor);
                scene.SpriteBatch.End();
            }
        }
        // Camera poses of tracked objects reuse the same model at 0.3 opacity. No tint is set
        // here, so they keep whatever Tint the model last had.
        if (ShowTrackedObjects && TrackedObjects != null)
        {
            for (int i = 0; i < TrackedObjects.Count; i++)
            {
                if (TrackedObjects[i].Cameras != null)
                {
                    for (int j = 0; j < TrackedObjects[i].Cameras.Count; j++)
                    {
                        cameraModel.SetWorldMatrix(TrackedObjects[i].Cameras[j].Transform);
                        cameraModel.SetOpacity(0.3f);
                        cameraModel.Prepare(scene);
                    }
                }
            }
        }
    }

    public bool IsActive()
    {
        return isActive;
    }

    public void SetActive(bool active)
    {
        isActive = active;
    }
}

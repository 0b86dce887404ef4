/*
 * Replays the orientations recorded in the project's video file onto a gyro sensor, one per frame
 * of the region of interest. TrackSensorFromVideo checks the sensor, then inside
 * StatusWindow.ShowAndInvoke reads one rotation per frame from a stream found through the data
 * mapper. Each rotation is queued onto the application dispatcher, where it becomes the sensor's
 * raw orientation and is applied to that frame's key poses. The caller is held until every queued
 * update has run, and the sensor's original orientation is then restored. Without an open video,
 * or when the markerless flag is set for the camera, nothing happens and false is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Views;
using evveTix.MotionCapture;
using evveTix.CharacterAnimation;
using SharpDX;

internal sealed class GyroOrientationSync
{
    private readonly MotionCaptureSession App;
    private readonly IDataMapper Solver;
    /// <summary>
    /// Called with the camera index; returning true makes TrackSensorFromVideo skip the sensor.
    /// </summary>
    private readonly Func<int, bool> IsMarkerlessCaptwarpEnabled;

    public GyroOrientationSync(MotionCaptureSession a, IDataMapper s, Func<int, bool> m)
    {
        App = a;
        Solver = s;
        IsMarkerlessCaptwarpEnabled = m;
    }

    public bool TrackSensorFromVideo(GyroSensor gyroSensor, bool warp)
    {
        // Null, unknown and unattached sensors throw before the video is checked.
        if (gyroSensor == null)
        {
            throw new ArgumentNullException("Cannot find the gyro sensor to align");
        }

        if (!App.Scene.GyroSensors.Contains(gyroSensor))
        {
            throw new ArgumentOutOfRangeException("The input signal does not exist in the scene");
        }

        if (!gyroSensor.IsAttached)
        {
            throw new InvalidOperationException("Attempt to align an SC-IMU that is not attached to the body");
        }

        if (!App.IsVideoOpen)
        {
            return false;
        }

        var videoPath = App.Project.VideoFilePath;
        // Sensor indices start at 1, so Index 1 reads camera 0.
        var cameraIndex = gyroSensor.Index - 1;

        if (IsMarkerlessCaptwarpEnabled(cameraIndex))
            return false;

        // Saved so the per-frame orientations written below do not remain on the sensor.
        var cachedOrientation = gyroSensor.RawOrientation;
        var beginFrame = App.Project.RegionOfInterest.BeginFrame;
        var framesCount = App.Project.RegionOfInterest.FramesCount;

        StatusWindow.ShowAndInvoke(delegate
        {
            // An empty region of interest is rejected before the file is opened.
            if (framesCount == 0)
                throw new ApplicationException("Unable to determine the global orientation of the character, because the specified camera index seems to be out of range");

            var bonesOrientations = LoadOrientationsFromFile(videoPath, cameraIndex, beginFrame, framesCount);

            AlignGyroSensorInSpace(gyroSensor, beginFrame, bonesOrientations);
        }
        , "Please wait while the motion of the IMU is calculated...", !warp, true);

        // Every frame's poses already hold their per-frame results, so the sensor gets back the
        // orientation it had before.
        gyroSensor.RawOrientation = cachedOrientation;

        return true;
    }

    private Quaternion[] LoadOrientationsFromFile(string videoPath, int cameraIndex, int beginFrame, int framesCount)
    {
        // Opens the video file and uses the mapper to find the cameraIndex-th StreamDescriptor.
        // Its width and height are the indices camN and rootN into the track's keyframes and the
        // group tree, and framesCount rotations are read from beginFrame onward.
        var rots = new List<Quaternion>();

        using (FileStream fileStream = File.OpenRead(videoPath))
        using (var reader = new AnimationFileReader(fileStream, false))
        {
            int camN, rootN;

            // The mapping is disposed once the two indices are read; only those integers are kept.
            using (var aa = Solver.Map(reader))
            {
                // ElementAtOrDefault gives null when there are too few descriptors, which leads to
                // the exception below.
                var kk = aa.GetSinks().OfType<StreamDescriptor>()
                    .ElementAtOrDefault(cameraIndex);

                if (kk == null)
                    throw new ApplicationException(
                        "Unable to determine the global orientation of the character, because the specified camera index seems to be out of range");

                camN = kk.GetWidth();
                rootN = kk.GetHeight();
            }

            var handler = new MocapFrameReader(new BufferReader(
                reader.GetTrack().GetKeyframes().ElementAt(camN).GetStreams().ElementAt(rootN),
                reader.GetGroup().GetGroups().ElementAt(camN).GetChildren().ElementAt(rootN)));

            reader.TrySeek(beginFrame);

            // Obtain the orientation of the bone for every frame
            for (int i = framesCount; i-- > 0; reader.MoveNext())
            {
                // The loop runs framesCount times, with i counting down and MoveNext called after
                // each body; for example, 3 frames gives i = 2, 1, 0.
                int x, y;
                reader.CurrentFrame.GetIndexRange(camN, rootN, out x, out y);
                handler.Load(reader.CurrentFrame.GetData(), y, x);
                var rotation = handler.GetRotation();
                // Each component is cast to float, keeping the X, Y, Z, W order.
                rots.Add(new Quaternion((float)rotation.X, (float)rotation.Y, (float)rotation.Z, (float)rotation.W));
            }
        }

        return rots.ToArray();
    }

    private void AlignGyroSensorInSpace(GyroSensor gyroSensor, int beginFrame, Quaternion[] bonesOrientations)
    {
        // Queues one Render-priority call per frame (frame beginFrame + i) and then one call that
        // sets the event. Equal-priority dispatcher operations run in the order they were queued,
        // so Wait returns only after every frame is applied.
        using (var stop = new System.Threading.ManualResetEventSlim(false))
        {
            for (Int32 i = 0; i < bonesOrientations.Length; i++)
                App.Dispatcher.BeginInvoke(new Action<GyroSensor, Quaternion, Int32>(SetRawOrientation),
                    System.Windows.Threading.DispatcherPriority.Render,
                    gyroSensor, bonesOrientations[i], beginFrame + i);

            App.Dispatcher.BeginInvoke(new Action(stop.Set), System.Windows.Threading.DispatcherPriority.Render);
            stop.Wait();
        }
    }

    private void SetRawOrientation(GyroSensor gyroSensor, Quaternion rawOrientation, int frame)
    {
        // The orientation is set first, then applied to KeyPose2, KeyPose3 and KeyPose1 of that
        // frame, in that order.
        gyroSensor.RawOrientation = rawOrientation;

        // Indexes the frame list directly, so beginFrame + i must lie within it.
        var state = App.Project.GetFrames()[frame];

        InvokeSceneGyroWarp(gyroSensor, state.KeyPose2);
        InvokeSceneGyroWarp(gyroSensor, state.KeyPose3);
        InvokeSceneGyroWarp(gyroSensor, state.KeyPose1);
    }

    private void InvokeSceneGyroWarp(GyroSensor gyroSensor, Pose3D pose)
    {
        // A frame without this key pose is skipped.
        if (pose != null)
        {
            gyroSensor.ApplyPose(pose);
        }
    }
}

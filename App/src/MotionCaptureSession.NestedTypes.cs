/*
 * Holds the data and helper types that the capture session uses internally and exposes to callers.
 * FloatSetting wraps a float held elsewhere through a getter and setter pair, and lets it be
 * switched off and on again: while off, the real value is held at zero and the last value is kept
 * aside. TimedSample pairs a total with a duration to give a rate, and the pose container copies a
 * pose output's two poses and bounding box into one value. ImportResult and ISessionCallbacks
 * carry the decision a caller makes while a project is opened.
 */
using System;
using System.Numerics;
using brideRo;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
    private sealed class ChangeEventArgs : EventArgs
    {
        public bool ProjectOpened;
    }

    public struct DnnPoseOutputContainer
    {
        public PoseData2 Pose2;

        public PoseData3 Pose3;

        public BoundingBox? BoundingBox;

        /// <summary>
        /// Provides an object containing a PoseOutput's pose values
        /// </summary>
        /// <param name="output">Source of relevant data</param>
        /// <returns>Object containing PoseOutput pose data</returns>
        public static DnnPoseOutputContainer FromPoseOutput(PoseOutput output)
        {
            return new DnnPoseOutputContainer
            {
                BoundingBox = output.BoundingBox,
                Pose2 = output.Pose2,
                Pose3 = output.Pose3
            };
        }
    }

    public struct TimedSample
    {
        public Vector3? Origin;

        public float Scale;

        public double TotalValue;

        public double Duration;

        public bool[] Flags;

        public TimedSample(Vector3? origin, float scale, double totalValue, double duration, bool[] flags)
        {
            Origin = origin;
            Scale = scale;
            TotalValue = totalValue;
            Duration = duration;
            Flags = flags;
        }

        /// <summary>
        /// Divides the total by the duration, so 12 over 4 gives 3; a zero or negative duration
        /// returns 1 instead of dividing.
        /// </summary>
        public double ComputeRate()
        {
            if (Duration > 0d)
                return TotalValue / Duration;
            return 1d;
        }
    }

    /// <summary>
    /// Every change raises the owner's property notifications, so bound views see both the value
    /// and the active state move.
    /// </summary>
    private sealed class FloatSetting
    {
        private readonly MotionCaptureSession owner;
        private readonly string name;
        private readonly Action<float> setter;
        private readonly Func<float> getter;
        private float savedValue;
        private bool active = true;

        public FloatSetting(MotionCaptureSession owner, string name, Action<float> setter, Func<float> getter)
        {
            this.owner = owner;
            this.name = name;
            this.setter = setter;
            this.getter = getter;
        }

        public bool IsActive()
        {
            return active;
        }

        /// <summary>
        /// Going inactive saves the live value and then writes 0. Going active writes back the
        /// saved value, or 0.5 when it is below 0.1, so a saved 0.05 comes back as 0.5.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value != active)
            {
                active = value;
                owner.RaisePropertyChanged(ResourceStrings4.GetString(-194629011) + name);
                if (value)
                {
                    setter(savedValue >= 0.1f ? savedValue : 0.5f);
                }
                else
                {
                    savedValue = getter();
                    setter(0f);
                }
                owner.RaisePropertyChanged(name + ResourceStrings4.GetString(-194629000));
            }
        }

        /// <summary>
        /// While inactive the setting reports the saved value, not the 0 the setter holds.
        /// </summary>
        public float GetValue()
        {
            if (active)
                return getter();
            return savedValue;
        }

        /// <summary>
        /// Activity then follows the new value. Inactive with 0.3: the saved value becomes 0.3,
        /// then SetActive(true) writes 0.3. Active with 0.05: the setter gets 0.05, then
        /// SetActive(false) saves it and writes 0.
        /// </summary>
        public void SetValue(float value)
        {
            if (value != GetValue())
            {
                if (IsActive())
                    setter(value);
                else
                    savedValue = value;
                owner.RaisePropertyChanged(name + ResourceStrings4.GetString(-194629000));
                SetActive(value >= 0.1f);
            }
        }
    }

    private delegate Vector3? PointResolver(int first, int second);

    public enum BodyPart
    {
        Body,
        Head,
        Feet,
        Hands
    }

    private struct KinematicState
    {
        public float Weight;

        public float Damping;

        public float SecondDamping;

        public Vector3 Position;

        public Vector3 Midpoint;
    }

    /// <summary>
    /// What a callback decides for a project being opened: go on, go on without the missing video,
    /// or stop. The callbacks of the main window, the video load and the automation name the same
    /// three outcomes differently.
    /// </summary>
    public enum ImportResult
    {
        Success,
        Continue = Success,
        Skipped,
        Skip = Skipped,
        Cancelled,
        Abort = Cancelled,
        /// <summary>
        /// Aliases share values, so Failed, Abort and Cancelled compare equal and a switch cannot
        /// tell them apart.
        /// </summary>
        Failed = Cancelled,
    }

    public interface ISessionCallbacks
    {
        ImportResult Evaluate(MotionProject project);

        bool CanProceed(string name);

        bool Confirm(string message);

        void OnCompleted(bool success);

        void OnFailed(Exception exception);
    }
}

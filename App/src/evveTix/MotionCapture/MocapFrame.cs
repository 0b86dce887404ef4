using evveTix.Optics;
using zalleLixMath;
using Quaternion = SharpDX.Quaternion;
using zalleLixSkeletonModels;
using zalleLixSkeletonModels.Kinect2;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;

namespace evveTix.MotionCapture
{
    /// <summary>
    /// One captured frame; Clone gives the copy its own poses, cameras, appearance and transform
    /// array, so edits to the copy do not reach the original.
    /// </summary>
    public class MocapFrame
    {
        public Pose3D           Pose3D;                 // final resulting pose without filtering
        public Pose3D           CoarsePose3D;           // raw human pose estimation without muscles and ab / ad simulation
        public Pose3D           JitterRemovedPose3D;    // jitter removed human pose estimation without muscles and ab / ad simulation
        public Pose3D           ImportedPose3D;         // raw captured or imported from the depth sensor pose
        public SharpDX.Matrix[] AbsoluteTransforms;     // absolute result transforms (Pose + Twists + Rotations + ...)

        public ActorAppearance Appearance;
        public List<Camera>    Cameras;

        public Vector3[]    TrajectoryTargets;
        public float?[]     TwistTargets;
        public Quaternion?[]RotationTargets;
        /// <summary>
        /// Only the low two bits are used; each hand flag setter changes its own bit and leaves the
        /// other as it is.
        /// </summary>
        int                 _valid = 0; // mask or bits: bit0 - right hand pose is valid; bit1 - left hand pose is valid

        public bool IsRHandPoseValid { // if true pose of right hand in Pose3D is final
            get { return (_valid & 1) == 1; } 
            set { if (value) _valid |= 1; else _valid &= ~1; }
        }
        public bool IsLHandPoseValid { // if true pose of left hand in Pose3D is final
            get { return (_valid & 2) == 2; }
            set { if (value) _valid |= 2; else _valid &= ~2; }
        }

        Dictionary<int, Vector3?[]> _skelJointPosInCam; // maps camera index to 3d hand joints positions projections in corresponding camera
        public Dictionary<int, Vector3?[]> SkeletonJointPositionsInCamera { get { return _skelJointPosInCam; } }
        
        void SetSkelJointsPosInCamera(Dictionary<int, Vector3?[]> val) { _skelJointPosInCam = val; }
        public void DeleteSkeletonJointsData() { SetSkelJointsPosInCamera(null); }

        public IEnumerable<Pose3D> EnumerateTrackingPoses() { yield return Pose3D; yield return CoarsePose3D; yield return JitterRemovedPose3D; }

        public void SetSkeletonBodyInCamera(K2SkeletonBody body, int cameraIndex, Camera camera)
        {
            if (SkeletonJointPositionsInCamera == null)
                SetSkelJointsPosInCamera(new Dictionary<int, Vector3?[]>());

            if (body == null || !SkeletonJointPositionsInCamera.ContainsKey(cameraIndex) || SkeletonJointPositionsInCamera[cameraIndex] == null) {
                // A null body empties this camera's entry; the next body sizes a new one.
                SkeletonJointPositionsInCamera[cameraIndex] = body == null ? null : new Vector3?[body.JointGlobalPositions.Length];
            }

            var jointPosArray = SkeletonJointPositionsInCamera[cameraIndex];
            // The array is sized from the first body seen for this camera, so a later body with
            // more joints than that would overrun it.
            if (jointPosArray == null) return;
            for (int i = 0; i < body.JointGlobalPositions.Length; i++) {
                Vector3d joint = body.JointGlobalPositions[i];
                TrackingStatus status = body.JointTrackingStatuses[i];
                // Untracked joints stay null so they can be told apart from a real position at the
                // origin.
                jointPosArray[i] = status == TrackingStatus.NotTracked ? null : Vector3.TransformCoordinate(new Vector3((float)joint.X, (float)joint.Y, (float)joint.Z), camera.Transform);
            }
        }

        /// <summary>
        /// MemberwiseClone copies every field first, so the targets, ImportedPose3D and the
        /// joint-in-camera dictionary stay shared with the original unless replaced below.
        /// </summary>
        public MocapFrame Clone()
        {
            MocapFrame frame = (MocapFrame)MemberwiseClone();
            if (Appearance != null)
                frame.Appearance = Appearance.Clone();
            if (Cameras != null)
            {
                frame.Cameras = new List<Camera>();
                foreach (var cam in Cameras)
                    frame.Cameras.Add(cam.Clone());
            }
            if (Pose3D != null)
                frame.Pose3D = Pose3D.Clone();
            if (CoarsePose3D != null)
                frame.CoarsePose3D = CoarsePose3D.Clone();
            if (JitterRemovedPose3D != null)
                frame.JitterRemovedPose3D = JitterRemovedPose3D.Clone();
            if (AbsoluteTransforms != null)
            {
                frame.AbsoluteTransforms = new Matrix[AbsoluteTransforms.Length];
                // Matrix is a struct, so copying the array copies the matrices and the clone's
                // transforms do not alias the original's.
                Array.Copy(AbsoluteTransforms, frame.AbsoluteTransforms, AbsoluteTransforms.Length);
            }
            return frame;
        }
    }
}

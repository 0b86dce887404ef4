using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// A frame's copy (the frames the session puts in front of a recording are copies of its first
    /// frame): edits of the copy's key poses and detected poses leave the original frame as it was.
    /// </summary>
    public class PoseFrameCopyTests
    {
        [Fact]
        public void CopiedFrame_TakesEditsWithoutChangingTheOriginal()
        {
            var turn = Quaternion.RotationAxis(Vector3.UnitY, 0.5f);
            var frame = new PoseStore
            {
                KeyPose1 = new Pose3D(new Vector3(1, 2, 3), new[] { Quaternion.Identity, turn }),
                KeyPose2 = new Pose3D(new Vector3(4, 5, 6), new[] { turn, Quaternion.Identity }),
            };
            frame.SetPose3D(PoseStore.DnnPoseKind.Raw, new Pose3D(new Vector3(7, 8, 9), new[] { turn }));
            frame.SetTracked(true);

            var copy = frame.DeepClone();
            copy.KeyPose1.Rotations[1] = Quaternion.Identity;
            copy.KeyPose2.Translation = Vector3.Zero;
            copy.GetPose3D(PoseStore.DnnPoseKind.Raw).Translation = Vector3.Zero;
            copy.SetLocked(true);

            Assert.True(copy.IsTracked());
            Assert.Equal(turn, frame.KeyPose1.Rotations[1]);
            Assert.Equal(new Vector3(4, 5, 6), frame.KeyPose2.Translation);
            Assert.Equal(new Vector3(7, 8, 9), frame.GetPose3D(PoseStore.DnnPoseKind.Raw).Translation);
            Assert.False(frame.IsLocked());
        }

        [Fact]
        public void JointCache_FollowsTheCameraWithAndWithoutABody()
        {
            // The sensor saw no body for camera 0 at first, then one with a tracked and an
            // untracked joint.
            var frame = new PoseStore();
            var camera = new evveTix.Optics.Camera();
            var body = new zalleLixSkeletonModels.Kinect2.K2SkeletonBody(
                new[] { zalleLixSkeletonModels.TrackingStatus.Tracked, zalleLixSkeletonModels.TrackingStatus.NotTracked },
                new[] { new zalleLixMath.Vector3d(1, 2, 3), new zalleLixMath.Vector3d(4, 5, 6) },
                null);

            frame.UpdateJointCache(null, 0, camera);
            frame.UpdateJointCache(body, 0, camera);

            var joints = frame.GetJointCache()[0];
            Assert.NotNull(joints);
            Assert.Equal(Vector3.TransformCoordinate(new Vector3(1, 2, 3), camera.Transform), joints[0]);
            Assert.Null(joints[1]);

            // A later frame without the body empties the camera's slot.
            frame.UpdateJointCache(null, 0, camera);
            Assert.Null(frame.GetJointCache()[0]);
        }
    }
}

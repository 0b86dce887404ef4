using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using evveTix.CharacterAnimation;
using SharpDX;
using Quaternion = SharpDX.Quaternion;
using Xunit;
using zalleLixMath;
using zalleLixSkeletonModels;
using zalleLixSkeletonModels.Kinect2;

namespace Tests.App
{
    /// <summary>
    /// The project's binary format, its calibration and pose tracks written and read
    /// back through the serializer, and the file formats ReadProject refuses.
    /// </summary>
    public class ProjectPersistenceTests
    {
        [Fact]
        public void CalibrationTracksReadBackWhatTheyWrite()
        {
            var frame = new CalibrationFrame(2, 2);
            frame.MarkerPositions2D[1, 1] = new Vector2(3, 4);
            frame.MarkerPosition3D[1] = new Vector3(1, 2, 3);
            frame.MarkerPosition3DValid[1] = true;
            frame.IsInlier[0] = true;
            frame.Occlusion[1, 0] = true;
            frame.KinectSkeletonBodyIds = new[] { new[] { 7, 8 } };
            frame.KinectSkeletons = new[] { new K2SkeletonFrame(new[] { new K2SkeletonBody(
                new[] { TrackingStatus.Tracked }, new[] { new Vector3d { X = 1, Y = 2, Z = 3 } }, null) }), null };
            var joint = new CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration
            {
                Position = new Vector3(0, 1, 0),
                IsCameraRelative = true,
                TrackingStates = new[] { CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration.JointTrackingState.Tracked },
            };
            frame.KinectSkeletonCalibrationResult = new CalibrationFrame.SkeletonCalibrationResultData();
            frame.KinectSkeletonCalibrationResult.Bodies[5] = new CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration();
            frame.KinectSkeletonCalibrationResult.Bodies[5].Joints[3] = joint;

            var read = new CalibrationFrame(1, 1);
            foreach (var code in new[] { 11, 12, 13, 14, 20, 21, 31, 32, 33, 34 })
            {
                var track = MotionCaptureSerializer.FindCalibrationTrack(code);
                var stream = new MemoryStream();
                track.WriteCallback(new BinaryWriter(stream), frame, 2);
                stream.Position = 0;
                track.ReadCallback(new BinaryReader(stream), read, 2);
                Assert.Equal(stream.Length, stream.Position);
            }

            Assert.Equal(new Vector2(3, 4), read.MarkerPositions2D[1, 1]);
            Assert.Equal(new Vector3(1, 2, 3), read.MarkerPosition3D[1]);
            Assert.Equal(new[] { false, true }, read.MarkerPosition3DValid);
            Assert.Equal(new[] { true, false }, read.IsInlier);
            Assert.True(read.Occlusion[1, 0]);
            Assert.False(read.Occlusion[0, 0]);
            Assert.Equal(new[] { 7, 8 }, read.KinectSkeletonBodyIds[0]);
            Assert.Null(read.KinectSkeletons[1]);
            Assert.Equal(TrackingStatus.Tracked, read.KinectSkeletons[0].Bodies[0].JointTrackingStatuses[0]);
            Assert.Equal(3, read.KinectSkeletons[0].Bodies[0].JointGlobalPositions[0].Z);
            var readJoint = read.KinectSkeletonCalibrationResult.Bodies[5].Joints[3];
            Assert.Equal(joint.Position, readJoint.Position);
            Assert.True(readJoint.IsCameraRelative);
            Assert.Equal(joint.TrackingStates, readJoint.TrackingStates);
        }

        [Fact]
        public void SingleMarkerTracksKeepTheirOneColumn()
        {
            var frame = new CalibrationFrame(3, 1);
            frame.MarkerPositions2D[2, 0] = new Vector2(5, 6);
            frame.Occlusion[2, 0] = true;

            var read = new CalibrationFrame(1, 1);
            foreach (var code in new[] { 11, 21 })
            {
                var track = MotionCaptureSerializer.FindCalibrationTrack(code);
                var stream = new MemoryStream();
                track.WriteCallback(new BinaryWriter(stream), frame, 1);
                stream.Position = 0;
                track.ReadCallback(new BinaryReader(stream), read, 1);
            }

            Assert.Equal(new Vector2(5, 6), read.MarkerPositions2D[2, 0]);
            Assert.Equal(3, read.Occlusion.GetLength(0));
            Assert.True(read.Occlusion[2, 0]);
        }

        [Fact]
        public void PoseTracksReadBackTheirPosesAndTheMissingOne()
        {
            var turn = Quaternion.RotationAxis(Vector3.UnitY, 0.5f);
            var frame = new PoseStore
            {
                KeyPose1 = new Pose3D(new Vector3(1, 2, 3), new[] { Quaternion.Identity, turn }),
                KeyPose2 = new Pose3D(new Vector3(4, 5, 6), new[] { turn }),
            };

            var read = new PoseStore { KeyPose3 = new Pose3D(1) };
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (var code in new[] { 1, 2, 3 })
                MotionCaptureSerializer.FindMocapTrack(code).WriteCallback(writer, frame);
            stream.Position = 0;
            var reader = new BinaryReader(stream);
            foreach (var code in new[] { 1, 2, 3 })
                MotionCaptureSerializer.FindMocapTrack(code).ReadCallback(reader, read);

            Assert.Equal(stream.Length, stream.Position);
            Assert.Equal(new Vector3(1, 2, 3), read.KeyPose1.Translation);
            Assert.Equal(new[] { Quaternion.Identity, turn }, read.KeyPose1.Rotations);
            Assert.Equal(new Vector3(4, 5, 6), read.KeyPose2.Translation);
            Assert.Equal(new[] { turn }, read.KeyPose2.Rotations);
            Assert.Null(read.KeyPose3);
        }

        [Fact]
        public void OldAndUnknownProjectFormatsAreRefused()
        {
            foreach (int signature in new[] { 828985449, 879317097, 12345 })
                Assert.Throws<InvalidDataException>(() => new MemoryStream(BitConverter.GetBytes(signature)).ReadProject(true));
            // The second format is read only when compatibility checks are asked for.
            Assert.Throws<InvalidDataException>(() => new MemoryStream(BitConverter.GetBytes(845762665)).ReadProject(false));
        }

        [Fact]
        public void OlderProjectWhoseHeaderHoldsAnotherTypeIsRefused()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(845762665);
            writer.Write(0); // no skipped headers
            using (var deflate = new DeflateStream(stream, CompressionMode.Compress, true))
                new BinaryFormatter().Serialize(deflate, new Version(1, 2));
            stream.Position = 0;

            Assert.Throws<SerializationException>(() => stream.ReadProject(true));
        }

        [Fact]
        public void CameraFileHoldingAnotherTypeIsRefused()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var file = File.Create(path))
                {
                    new BinaryFormatter().Serialize(file, new Version(1, 2));
                    new BinaryFormatter().Serialize(file, new Version(3, 4));
                }

                Assert.Throws<SerializationException>(() => new MotionProject(new ProjectHeader()).SaveBinary(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

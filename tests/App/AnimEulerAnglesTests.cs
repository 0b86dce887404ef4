using System;
using evveTix.EulerAngles;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Bone rotations shown and edited as XYZ Euler angles.
    /// </summary>
    public class AnimEulerAnglesTests
    {
        private static void SameRotation(Quaternion expected, Quaternion actual)
        {
            // q and -q are the same rotation.
            Assert.Equal(1f, Math.Abs(Quaternion.Dot(expected, actual)), 4);
        }

        [Fact]
        public void AnglesToQuaternionAndBack()
        {
            var angles = new EulerAngles123(0.3f, -0.5f, 1.1f);
            var back = new EulerAngles123(angles.ToQuaternion());

            Assert.Equal(0.3f, back.RX, 4);
            Assert.Equal(-0.5f, back.RY, 4);
            Assert.Equal(1.1f, back.RZ, 4);
        }

        [Fact]
        public void EachAngleTurnsAboutItsOwnAxis()
        {
            SameRotation(Quaternion.RotationAxis(Vector3.UnitX, 0.7f), new EulerAngles123(0.7f, 0, 0).ToQuaternion());
            SameRotation(Quaternion.RotationAxis(Vector3.UnitY, 0.7f), new EulerAngles123(0, 0.7f, 0).ToQuaternion());
            SameRotation(Quaternion.RotationAxis(Vector3.UnitZ, 0.7f), new EulerAngles123(0, 0, 0.7f).ToQuaternion());
        }
    }
}

using System;
using System.Numerics;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The Catmull-Rom pose filter that smooths a bone's keys over a frame range.
    /// </summary>
    public class AnimPoseFilterTests
    {
        [Fact]
        public void SmoothingKeepsAParabolaAndSpreadsASpike()
        {
            var filter = new CatmullRomSpline(1f);
            var keys = new Vector3[9];
            for (int i = 0; i < keys.Length; i++)
                keys[i] = new Vector3(i * i, i, 0);
            keys[4].Z = 24;

            Vector3[] smoothed = filter.ComputeTangents(keys);

            for (int i = 2; i < 7; i++)
            {
                Assert.Equal(i * i, smoothed[i].X, 3);
                Assert.Equal(i, smoothed[i].Y, 3);
            }
            Assert.Equal(18f, smoothed[4].Z, 3);
            Assert.Equal(4f, smoothed[3].Z, 3);
            Assert.Equal(-1f, smoothed[2].Z, 3);
            // The two keys at each end take the nearest filtered key.
            Assert.Equal(smoothed[2], smoothed[0]);
            Assert.Equal(smoothed[6], smoothed[8]);
        }

        [Fact]
        public void UniformTurnKeepsItsRotationKeys()
        {
            var filter = new CatmullRomSpline(1f);
            var keys = new Quaternion[8];
            for (int i = 0; i < keys.Length; i++)
                keys[i] = Quaternion.CreateFromAxisAngle(Vector3.UnitY, 0.2f * i);
            // A key stored with the opposite sign is the same rotation.
            keys[5] = Quaternion.Negate(keys[5]);
            var expected = (Quaternion[])keys.Clone();

            Quaternion[] controls = filter.ComputeSquadControls(keys);

            for (int i = 2; i < keys.Length - 1; i++)
                Assert.Equal(1f, Math.Abs(Quaternion.Dot(expected[i], controls[i])), 4);
        }

        [Fact]
        public void MirrorPadExtendsPositionsByTheirEndSteps()
        {
            var keys = new[] { new Vector3(0), new Vector3(1), new Vector3(3) };

            Vector3[] padded = SplineBase.MirrorPad(keys, 2);

            Assert.Equal(new float[] { -3, -1, 0, 1, 3, 5, 6 }, Array.ConvertAll(padded, v => v.X));
        }
    }
}

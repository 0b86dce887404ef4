using evveTix.Optics;
using SharpDX;
using Xunit;

namespace Tests.App
{
    public class CameraProjectionTests
    {
        private static Camera MakeCamera()
        {
            var camera = new Camera { ResolutionWidth = 640, ResolutionHeight = 480, FieldOfViewInDegrees = 70f };
            camera.Position = new Vector3(1f, 1.5f, 4f);
            camera.Target = new Vector3(0f, 1f, 0f);
            return camera;
        }

        [Fact]
        public void Project_PutsTheTargetAtTheImageCentre_AndUnprojectReturnsThePoint()
        {
            var camera = MakeCamera();

            var centre = camera.Project(camera.Target);
            Assert.Equal(320f, centre.X, 2);
            Assert.Equal(240f, centre.Y, 2);

            var point = new Vector3(0.4f, 1.8f, -0.5f);
            var pixel = camera.Project(point);
            var back = camera.Unproject(pixel);
            Assert.Equal(point.X, back.X, 3);
            Assert.Equal(point.Y, back.Y, 3);
            Assert.Equal(point.Z, back.Z, 3);
        }

        [Fact]
        public void Project_PutsHigherPointsHigherInTheImage_AndFarOnesSmaller()
        {
            var camera = MakeCamera();
            var target = camera.Target;

            // Image rows grow downward: a point above the target lands above the centre.
            Assert.True(camera.Project(target + Vector3.UnitY * 0.2f).Y < 240f);
            // The projected height of a segment matches the height projection at its distance.
            float distance = Vector3.Distance(camera.Position, target);
            var top = camera.Project(target + camera.Up * 0.5f);
            var bottom = camera.Project(target - camera.Up * 0.5f);
            Assert.Equal(camera.Project(1f, distance), Vector2.Distance(new Vector2(top.X, top.Y), new Vector2(bottom.X, bottom.Y)), 0);
        }

        [Fact]
        public void Target_OnATiltedAndRolledCamera_TurnsItToLookAtThePoint()
        {
            var camera = new Camera { Altitude = 20f, Roll = 30f };

            camera.Target = new Vector3(1f, 0f, -1f);

            var expected = Vector3.Normalize(new Vector3(1f, 0f, -1f));
            Assert.Equal(expected.X, camera.Direction.X, 3);
            Assert.Equal(expected.Y, camera.Direction.Y, 3);
            Assert.Equal(expected.Z, camera.Direction.Z, 3);
            Assert.Equal(0f, camera.Altitude, 3);
        }
    }
}

using SharpDX;
using Xunit;

namespace Tests.App
{
    public class RenderRayHitTests
    {
        private static JointState2 a = new JointState2 { Position = new Vector3(0, 0, 0), Uv = new Vector2(0, 0) };
        private static JointState2 b = new JointState2 { Position = new Vector3(1, 0, 0), Uv = new Vector2(1, 0) };
        private static JointState2 c = new JointState2 { Position = new Vector3(0, 1, 0), Uv = new Vector2(0, 1) };

        [Fact]
        public void RayThroughTriangleHitsItWithInterpolatedTexCoords()
        {
            var ray = new Ray(new Vector3(0.25f, 0.25f, 1f), new Vector3(0, 0, -1));

            RayHit hit = RayHit.Intersect(ref ray, ref a, ref b, ref c);

            Assert.True(hit.IsHit);
            Assert.True(Vector3.Distance(new Vector3(0.25f, 0.25f, 0f), hit.Hit.Position) < 1e-5f);
            Assert.True(Vector2.Distance(new Vector2(0.25f, 0.25f), hit.Hit.Uv) < 1e-5f);
        }

        [Fact]
        public void TriangleBehindTheRayOrPastItsEdgeIsMissed()
        {
            var away = new Ray(new Vector3(0.25f, 0.25f, 1f), new Vector3(0, 0, 1));
            var outside = new Ray(new Vector3(1f, 1f, 1f), new Vector3(0, 0, -1));

            Assert.False(RayHit.Intersect(ref away, ref a, ref b, ref c).IsHit);
            Assert.False(RayHit.Intersect(ref outside, ref a, ref b, ref c).IsHit);
        }
    }
}

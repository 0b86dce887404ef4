using System;
using System.Reflection;
using SharpDX;
using Xunit;

namespace Tests.App
{
    public class RenderGizmoTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        // BoneGizmo2.Create also loads its models through the scene's content; the gizmo's own
        // constructor needs no device.
        private static BoneGizmo2 NewGizmo()
        {
            return (BoneGizmo2)Activator.CreateInstance(typeof(BoneGizmo2), Hidden, null, new object[] { null }, null);
        }

        private static RenderableBase Part(TransformGizmo gizmo, string name)
        {
            return (RenderableBase)typeof(TransformGizmo).GetField(name, Hidden).GetValue(gizmo);
        }

        [Fact]
        public void PickingAHandle_HighlightsOnlyIt_AndConstrainsToItsAxis()
        {
            var gizmo = NewGizmo();
            var x = Part(gizmo, "XHandle");
            var y = Part(gizmo, "YHandle");

            Assert.True(gizmo.TrySelectHandle(y));
            Assert.True(gizmo.TrySelectHandle(x));

            Assert.Equal(Vector3.UnitX, gizmo.axis);
            Assert.Equal(ColorPalettes.OrangeAccent, x.Tint);
            Assert.Equal(Color.Green, y.Tint);

            // The centre frees all three axes.
            Assert.True(gizmo.TrySelectHandle(Part(gizmo, "Center")));
            Assert.Equal(Vector3.One, gizmo.axis);
            Assert.Equal(Color.Red, x.Tint);
        }

        [Fact]
        public void PickingSomethingElse_KeepsTheSelection()
        {
            var gizmo = NewGizmo();
            var z = Part(gizmo, "ZHandle");
            gizmo.TrySelectHandle(z);

            Assert.False(gizmo.TrySelectHandle(new ModelNode("other")));
            Assert.Equal(Vector3.UnitZ, gizmo.axis);
            Assert.Equal(ColorPalettes.OrangeAccent, z.Tint);
        }

        [Fact]
        public void Handles_FollowTheSources_AndPointAlongTheTurnedAxes()
        {
            var gizmo = NewGizmo();
            var position = new Vector3(1f, 2f, 3f);
            var rotation = Quaternion.RotationAxis(Vector3.UnitY, MathUtil.PiOverTwo);
            gizmo.SetPositionSource(() => position);
            gizmo.SetRotationSource(() => rotation);

            typeof(TransformGizmo).GetMethod("UpdateTransform", Hidden).Invoke(gizmo, null);

            // Each handle's mesh points along its own X; BoneGizmo2's thickness 0.7 draws it at 0.35.
            // A quarter turn about Y takes X to -Z and Z to X.
            AssertMaps(Part(gizmo, "XHandle"), position, new Vector3(0f, 0f, -0.35f));
            AssertMaps(Part(gizmo, "YHandle"), position, new Vector3(0f, 0.35f, 0f));
            AssertMaps(Part(gizmo, "ZHandle"), position, new Vector3(0.35f, 0f, 0f));
            // The centre is a tenth of the gizmo's size 1.2.
            AssertMaps(Part(gizmo, "Center"), position, new Vector3(0f, 0f, -0.12f));
        }

        private static void AssertMaps(RenderableBase part, Vector3 origin, Vector3 tip)
        {
            var world = part.GetWorldMatrix();
            Assert.True(Vector3.Distance(origin, Vector3.TransformCoordinate(Vector3.Zero, world)) < 1e-5f);
            Assert.True(Vector3.Distance(origin + tip, Vector3.TransformCoordinate(Vector3.UnitX, world)) < 1e-5f);
        }
    }
}

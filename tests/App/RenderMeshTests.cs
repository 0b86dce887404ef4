using System;
using System.IO;
using evveTix.CharacterAnimation;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using Xunit;

namespace Tests.App
{
    public class RenderMeshTests
    {
        [Fact]
        public void SphereMeshPutsEveryVertexOnTheSphereFromPoleToPole()
        {
            var vertices = SphereMesh.CreateSphereVertices(Color.Red, 2f, 3);

            // 3 latitude bands, 7 longitude columns (seam included), two triangles per quad.
            Assert.Equal(3 * 7 * 6, vertices.Length);
            Assert.All(vertices, v => Assert.Equal(1f, v.Position.Length(), 4));
            Assert.Contains(vertices, v => Vector3.Distance(v.Position, Vector3.UnitY) < 1e-4f);
            Assert.Contains(vertices, v => Vector3.Distance(v.Position, -Vector3.UnitY) < 1e-4f);
            Assert.All(vertices, v => Assert.Equal(Color.Red, v.Color));
        }

        [Fact]
        public void SkinnerTakesAFullBatchAndPutsEachRootTranslationAfterTheBones()
        {
            var device = GraphicsDevice.New(null);
            var content = new ContentManager(new DeviceService(device));
            content.Resolvers.Add(new EmptyAsset());
            var character = new Character3D();
            character.AddBone(new Bone3D(character, "Root"));
            character.AddBone(new Bone3D(character, "Spine"));
            var skinner = new BoneSkinner(character, 2, content, device);
            var rotations = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Quaternion>(device, 3 * 2, true);
            skinner.SetRotationBuffer(rotations);
            var poses = new PoseStore[2];
            for (int i = 0; i < poses.Length; i++)
                poses[i] = new PoseStore { KeyPose1 = new Pose3D(new Vector3(i + 1, 0, 0), new[] { Quaternion.Identity, Quaternion.Identity }) };

            skinner.UpdatePoses(poses);

            // Slot batch * bone + frame; the root translations (x, y, z, 1) follow the two bones.
            var data = new Quaternion[6];
            rotations.GetData(data);
            Assert.Equal(new Quaternion(1, 0, 0, 1), data[4]);
            Assert.Equal(new Quaternion(2, 0, 0, 1), data[5]);
        }

        [Fact]
        public void PassDrawsIntoItsOwnTargetAgainAfterDrawingIntoAnother()
        {
            var device = GraphicsDevice.New(null);
            var content = new ContentManager(new DeviceService(device));
            content.Resolvers.Add(new EmptyAsset());
            var pass = new BindRecorder(content);
            var source = Texture2D.New(device, 2, 2, PixelFormats2.R32Float);
            var rect = new Rectangle(0, 0, 2, 2);

            pass.Draw(source);
            pass.DrawWithState(source, RenderTarget2D.New(device, 2, 2, PixelFormats2.R32Float), rect, rect);
            pass.Draw(source);

            // The last draw binds the pass's own targets, as the first did, not the other target.
            Assert.Same(pass.Bound[0], pass.Bound[2]);
        }

        private sealed class BindRecorder : TexturePostProcessor
        {
            public readonly System.Collections.Generic.List<SharpDX.Direct3D11.RenderTargetView[]> Bound = new System.Collections.Generic.List<SharpDX.Direct3D11.RenderTargetView[]>();
            public BindRecorder(ContentManager content) : base(content, "Pass", PixelFormats2.R32Float, 2, 2) { }
            protected override void BindTargets(SharpDX.Direct3D11.RenderTargetView[] a)
            {
                Bound.Add(a);
                base.BindTargets(a);
            }
        }

        internal sealed class EmptyAsset : IContentResolver
        {
            public bool Exists(string assetName) => true;
            public Stream Resolve(string assetName) => new MemoryStream();
        }

        internal sealed class DeviceService : IServiceProvider, IGraphicsDeviceService
        {
            public DeviceService(GraphicsDevice device) { GraphicsDevice = device; }
            public GraphicsDevice GraphicsDevice { get; }
            public object GetService(Type serviceType) => serviceType == typeof(IGraphicsDeviceService) ? this : null;
            public event EventHandler<EventArgs> DeviceCreated { add { } remove { } }
            public event EventHandler<EventArgs> DeviceDisposing { add { } remove { } }
            public event EventHandler<EventArgs> DeviceChangeBegin { add { } remove { } }
            public event EventHandler<EventArgs> DeviceChangeEnd { add { } remove { } }
            public event EventHandler<EventArgs> DeviceLost { add { } remove { } }
        }
    }
}

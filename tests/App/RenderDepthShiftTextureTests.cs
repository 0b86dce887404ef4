using System.Linq;
using System.Runtime.InteropServices;
using K4AdotNet;
using K4AdotNet.Sensor;
using SharpDX.Toolkit.Graphics;
using velveMex;
using Xunit;
using zalleLixMath;

namespace Tests.App
{
    public class RenderDepthShiftTextureTests
    {
        [Fact]
        public void ShiftsBecomeTextureFractionsAndMissingOnesAreMarkedInvalid()
        {
            var texture = Texture2D.New(null, 2, 1, PixelFormats2.Rgba32Float);

            TextureShiftWriter.FillShiftTexture(texture, new DepthCorrectionShiftsTable(2, 1, new Vector2d?[] { new Vector2d(1, 0.5), null }));

            float[] texels = texture.GetData<float>();
            Assert.Equal(new[] { 0.5f, 0.5f, 0f, 1f, 0f, 0f, 0f, 0f }, texels);
        }

        [Fact]
        public void ColourIsMappedOntoTheDepthPixelsThatHaveADepth()
        {
            // Depth and colour cameras 2x1 pixels, the same pinhole, at the same place.
            var camera = new CameraCalibration
            {
                Intrinsics = new CalibrationIntrinsics { Parameters = new CalibrationIntrinsicParameters { Fx = 1, Fy = 1 } },
                ResolutionWidth = 2,
                ResolutionHeight = 1,
            };
            var calibration = new Calibration
            {
                DepthCameraCalibration = camera,
                ColorCameraCalibration = camera,
                Extrinsics = Enumerable.Repeat(new CalibrationExtrinsics { Rotation = new Float3x3(1, 0, 0, 0, 1, 0, 0, 0, 1) }, 16).ToArray(),
            };
            var data = new byte[Marshal.SizeOf<Calibration>()];
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Marshal.StructureToPtr(calibration, handle.AddrOfPinnedObject(), false);
            handle.Free();
            var approximation = new DepthToColorApproximation { SpecCalibrationDataKind = SpecCalibrationDataKind.AzureKinect, SpecCalibrationData = data };
            var device = GraphicsDevice.New(null);
            var color = Texture2D.New(device, 2, 1, PixelFormats2.Rgba8Unorm);
            color.SetData(new uint[] { 0xFF0000FF, 0xFF00FF00 });
            // Points xyzw in metres: the first pixel 1.5 m away, the second without depth.
            var depth = Texture2D.New(device, 2, 1, PixelFormats2.Rgba32Float);
            depth.SetData(new[] { new SharpDX.Vector4(0, 0, 1.5f, 1), SharpDX.Vector4.Zero });

            using (var mapper = new DepthColorMapper(device, approximation))
            {
                var mapped = mapper.MapColor(approximation, color, depth);

                Assert.Equal(new uint[] { 0xFF0000FF, 0 }, mapped.GetData<uint>());
            }
        }
    }
}

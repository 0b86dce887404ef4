using SharpDX.Toolkit.Graphics;
using velveMex;
using Xunit;
using zalleLixMath;

namespace Tests.App
{
    public class RenderDepthShiftTextureTests
    {
        private sealed class ShiftsTable : IDepthCorrectionShiftsTable
        {
            public int Width => 2;
            public int Height => 1;
            public Vector2d?[] AsArray { get; } = { new Vector2d(1, 0.5), null };
            public Vector2d? Get(int x, int y) => AsArray[x];
        }

        [Fact]
        public void ShiftsBecomeTextureFractionsAndMissingOnesAreMarkedInvalid()
        {
            var texture = Texture2D.New(null, 2, 1, PixelFormats2.Rgba32Float);

            TextureShiftWriter.FillShiftTexture(texture, new ShiftsTable());

            float[] texels = texture.GetData<float>();
            Assert.Equal(new[] { 0.5f, 0.5f, 0f, 1f, 0f, 0f, 0f, 0f }, texels);
        }
    }
}

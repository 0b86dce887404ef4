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
    }
}

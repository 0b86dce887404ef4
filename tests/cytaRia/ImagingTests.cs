using cytaRia.Imaging;
using Xunit;

namespace Tests.cytaRia
{
    public class LuminanceCalculatorTests
    {
        [Fact]
        public void Add_CountsBrightPixelsPerFrame()
        {
            var calculator = new LuminanceCalculator(10, 11, 2, 2, BitmapFormat.Rgb24, BitmapFormat.Rgb24.BytesPerPixel());
            // White and 99 grey count (the threshold is inclusive); 98 grey and pure blue do not.
            calculator.Add(new byte[] { 255, 255, 255, 99, 99, 99, 98, 98, 98, 0, 0, 255 });
            calculator.Add(new byte[12]);
            calculator.Add(new byte[] { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 });
            LuminanceData result = calculator.GetResult();
            Assert.Equal(10, result.BeginFrame);
            Assert.Equal(new[] { 2, 0 }, result.LuminanceByFrame);
        }

        [Fact]
        public void Add_WeighsBytesInTheFormatsOrder_AndSamplesLargeImages()
        {
            byte[] pixel = { 0, 100, 255 };
            var rgb = new LuminanceCalculator(0, 0, 1, 1, BitmapFormat.Rgb24, 3);
            var bgr = new LuminanceCalculator(0, 0, 1, 1, BitmapFormat.Bgr24, 3);
            rgb.Add(pixel);
            bgr.Add(pixel);
            Assert.Equal(0, rgb.GetResult().LuminanceByFrame[0]);
            Assert.Equal(1, bgr.GetResult().LuminanceByFrame[0]);

            // 640x480 grey is sampled every second column and every second row.
            var gray = new LuminanceCalculator(0, 0, 640, 480, BitmapFormat.Gray8, BitmapFormat.Gray8.BytesPerPixel());
            var image = new byte[640 * 480];
            for (int i = 0; i < image.Length; i++)
                image[i] = 200;
            gray.Add(image);
            Assert.Equal(320 * 240, gray.GetResult().LuminanceByFrame[0]);
        }
    }
}

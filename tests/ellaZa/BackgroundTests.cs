using System;
using System.Linq;
using cytaRia.Imaging;
using ellaZa.Background;
using ellaZa.Codecs.ImageLike;
using ellaZa.Codecs.ImageLike.Color;
using ellaZa.Codecs.ImageLike.Color.Bayer;
using ellaZa.Codecs.ImageLike.Color.Bitmap;
using ellaZa.Codecs.ImageLike.Color.Yuv;
using ellaZa.Compression;
using Xunit;

namespace Tests.ellaZa
{
    // The App holds a BayerPattern of its own in the global namespace.
    using BayerPattern = global::ellaZa.Codecs.ImageLike.Color.Bayer.BayerPattern;

    public class BackgroundTests
    {
        [Fact]
        public void PerByteAccumulation_GivesMeanAndMaxOfEachByte()
        {
            var accumulator = new BayerBackgroundAccumulator(3);
            accumulator.Add(new byte[] { 10, 200, 7 });
            accumulator.Add(new byte[] { 30, 100, 7 });
            accumulator.Add(new byte[] { 20, 0, 7 });

            var background = accumulator.GetResult();
            Assert.Equal(new byte[] { 20, 100, 7 }, background.Mean);
            Assert.Equal(new byte[] { 30, 200, 7 }, background.Max);
        }

        [Fact]
        public void DepthAccumulation_LeavesOutNearerObjects()
        {
            var accumulator = new DepthBackgroundAccumulator(2 * sizeof(ushort));
            // Pixel 0: a person at 1000 passes in front of a wall at 2000. Pixel 1: seen first
            // through the person, then the wall.
            accumulator.Add(new ushort[] { 2000, 1000 });
            accumulator.Add(new ushort[] { 1000, 1000 });
            accumulator.Add(new ushort[] { 2010, 2000 });

            var background = accumulator.GetResult();
            Assert.Equal(new ushort[] { 2005, 2000 }, ToUShorts(background.Mean));
            Assert.Equal(new ushort[] { 2010, 2000 }, ToUShorts(background.Max));
        }

        [Fact]
        public void BitmapSubtraction_MarksBackgroundBlocksAndRestoreBringsItBack()
        {
            // 4x2 Bgr24: the left 2x2 block is background with a little noise, the right one not.
            var mean = Enumerable.Repeat(new byte[] { 60, 70, 80 }, 8).SelectMany(p => p).ToArray();
            var frame = (byte[])mean.Clone();
            foreach (var i in new[] { 0, 1, 12, 13 })
                frame[i] += 3;
            foreach (var i in new[] { 6, 7, 8, 9, 10, 11, 18, 19, 20, 21, 22, 23 })
                frame[i] = 200;
            var header = new BitmapItemHeader { Width = 4, Height = 2, BitmapFormat = BitmapFormat.Bgr24, Background = new BackgroundData(mean, mean) };

            var encoder = new BackgroundSubtractingItemEncoder(new BitmapItemEncoder(true, header),
                new BitmapBackgroundSubtractor(header.Background, BitmapFormat.Bgr24, 4, 2));
            var encoded = new byte[200];
            var length = encoder.EncodeItem(frame, frame.Length, encoded);
            var decoder = new BitmapItemDecoder(encoder.EncodedHeader, encoder.EncodedTail);
            var decoded = new byte[frame.Length];
            decoder.DecodeItem(encoded, 0, length, decoded);

            var marker = new byte[] { BitmapBackgroundSubtractor.BACKGROUND_B, BitmapBackgroundSubtractor.BACKGROUND_G, BitmapBackgroundSubtractor.BACKGROUND_R };
            Assert.Equal(marker, decoded.Take(3));
            Assert.Equal(frame.Skip(6).Take(6), decoded.Skip(6).Take(6));

            var restored = new byte[frame.Length];
            new BitmapBackgroundRestorer(decoder.Background, decoder.BitmapFormat).Restore(decoded, restored);
            var expected = (byte[])frame.Clone();
            foreach (var i in new[] { 0, 1, 12, 13 })
                expected[i] -= 3;
            Assert.Equal(expected, restored);
        }

        [Fact]
        public void BitmapSubtraction_OfOddWidth_MarksTheBlocksOfEveryBlockRow()
        {
            // 3x4 Bgr24, all background: the blocks cover columns 0-1 of rows 0-1 and 2-3; the
            // odd last column is left untouched.
            var mean = Enumerable.Repeat(new byte[] { 60, 70, 80 }, 12).SelectMany(p => p).ToArray();
            var dst = new byte[mean.Length];
            new BitmapBackgroundSubtractor(new BackgroundData(mean, mean), BitmapFormat.Bgr24, 3, 4).Subtract(mean, mean.Length, dst);

            var marker = new byte[] { BitmapBackgroundSubtractor.BACKGROUND_B, BitmapBackgroundSubtractor.BACKGROUND_G, BitmapBackgroundSubtractor.BACKGROUND_R };
            var empty = new byte[3];
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 3; x++)
                    Assert.Equal(x < 2 ? marker : empty, dst.Skip((y * 3 + x) * 3).Take(3));
        }

        [Fact]
        public void BayerSubtraction_MarksBackgroundCellsAndRestoreBringsThemBack()
        {
            // 4x2 GRBG mosaic: the left 2x2 cell is background with a little noise, the right one not.
            var mean = new byte[] { 100, 150, 100, 150, 50, 100, 50, 100 };
            var frame = new byte[] { 105, 145, 200, 20, 55, 96, 30, 210 };
            var header = new BayerItemHeader { Width = 4, Height = 2, BayerPattern = BayerPattern.Grbg, Background = new BackgroundData(mean, mean) };

            var encoder = new BackgroundSubtractingItemEncoder(new BayerItemEncoder(true, header),
                new BayerBackgroundSubtractor(header.Background, 4, 2, BayerPattern.Grbg));
            var encoded = new byte[200];
            var length = encoder.EncodeItem(frame, frame.Length, encoded);
            var decoder = new BayerItemDecoder(encoder.EncodedHeader, encoder.EncodedTail);
            Assert.True(decoder.IsBackgroundSubtracted);
            var decoded = new byte[frame.Length];
            decoder.DecodeItem(encoded, 0, length, decoded);

            // GRBG cell: G1 R on the top row, B G2 below; the foreground cell is kept.
            Assert.Equal(new byte[] { BayerBackgroundSubtractor.BACKGROUND_G1, BayerBackgroundSubtractor.BACKGROUND_R, 200, 20,
                BayerBackgroundSubtractor.BACKGROUND_B, BayerBackgroundSubtractor.BACKGROUND_G2, 30, 210 }, decoded);

            var restored = new byte[frame.Length];
            new BayerBackgroundRestorer(decoder.Background, 4, 2, decoder.Header.BayerPattern).Restore(decoded, restored);
            Assert.Equal(new byte[] { 100, 150, 200, 20, 50, 100, 30, 210 }, restored);
        }

        [Fact]
        public void YuvI420Subtraction_MarksBackgroundBlocksAndRestoreBringsThemBack()
        {
            // 4x2 I420 (Y plane, then U and V of one sample per 2x2 block): the left block is
            // background with a little noise, the right one not.
            var mean = new byte[] { 100, 100, 100, 100, 100, 100, 100, 100, 120, 120, 130, 130 };
            var frame = new byte[] { 110, 95, 200, 200, 104, 100, 200, 200, 125, 60, 124, 60 };
            var header = new YuvItemHeader { Width = 4, Height = 2, YuvSampling = YuvSampling.I420, Background = new BackgroundData(mean, mean) };

            var encoder = new BackgroundSubtractingItemEncoder(new YuvItemEncoder(true, header),
                new YuvBackgroundSubtractor(header.Background, 4, 2, YuvSampling.I420));
            var encoded = new byte[200];
            var length = encoder.EncodeItem(frame, frame.Length, encoded);
            var decoder = new YuvItemDecoder(encoder.EncodedHeader, encoder.EncodedTail);
            var decoded = new byte[frame.Length];
            decoder.DecodeItem(encoded, 0, length, decoded);

            byte y1 = YuvBackgroundSubtractor.BACKGROUND_Y1, y2 = YuvBackgroundSubtractor.BACKGROUND_Y2;
            Assert.Equal(new byte[] { y1, y2, 200, 200, y1, y2, 200, 200, YuvBackgroundSubtractor.BACKGROUND_U, 60, YuvBackgroundSubtractor.BACKGROUND_V, 60 }, decoded);

            var restored = new byte[frame.Length];
            new YuvBackgroundRestorer(decoder.Background, 4, 2, decoder.Header.YuvSampling).Restore(decoded, restored);
            Assert.Equal(new byte[] { 100, 100, 200, 200, 100, 100, 200, 200, 120, 60, 130, 60 }, restored);
        }

        [Fact]
        public void JpegAccumulation_GivesJpegEncodedMeanAndMax()
        {
            var compressor = new JpegCompressor();
            var info = new BitmapInfo { Width = 32, Height = 32, Format = BitmapFormat.Bgr24 };
            var accumulator = new JpegBackgroundAccumulator(info.ImageSizeInBytes, new JpegDecompressor(BitmapFormat.Bgr24), compressor);
            foreach (var level in new byte[] { 100, 120 })
            {
                var image = Enumerable.Repeat(level, info.ImageSizeInBytes).ToArray();
                var jpeg = new byte[info.ImageSizeInBytes];
                var length = compressor.Compress(image, image.Length, info, 90, jpeg);
                accumulator.Add(jpeg.Take(length).ToArray());
            }

            var background = accumulator.GetResult();
            BitmapInfo decodedInfo;
            var mean = new byte[info.ImageSizeInBytes];
            new JpegDecompressor(BitmapFormat.Bgr24).Decompress(background.Mean, 0, background.Mean.Length, mean, out decodedInfo);
            Assert.Equal(info, decodedInfo);
            Assert.All(mean, v => Assert.InRange(v, 108, 112));
        }

        static ushort[] ToUShorts(byte[] bytes)
        {
            var result = new ushort[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
            return result;
        }
    }
}

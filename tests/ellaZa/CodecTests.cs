using System;
using System.Linq;
using cytaRia.Imaging;
using ellaZa.Codecs;
using ellaZa.Codecs.Gyro;
using ellaZa.Codecs.ImageLike;
using ellaZa.Codecs.ImageLike.Color;
using ellaZa.Codecs.ImageLike.Color.Bayer;
using ellaZa.Codecs.ImageLike.Color.BayerJpeg;
using ellaZa.Codecs.ImageLike.Color.Bitmap;
using ellaZa.Codecs.ImageLike.Color.Jpeg;
using ellaZa.Codecs.ImageLike.Color.Yuv;
using ellaZa.Codecs.ImageLike.Depth;
using ellaZa.Codecs.Sound;
using ellaZa.Format;
using ellaZa.Player;
using velveMex;
using Xunit;
using zalleLixMath;

namespace Tests.ellaZa
{
    // The App holds a BayerPattern of its own in the global namespace.
    using BayerPattern = global::ellaZa.Codecs.ImageLike.Color.Bayer.BayerPattern;

    public class CodecTests
    {
        static byte[] Encode(IItemEncoder encoder, byte[] data)
        {
            var output = new byte[data.Length * 2 + 1024];
            var length = encoder.EncodeItem(data, data.Length, output);
            return output.Take(length).ToArray();
        }

        static byte[] Decode(IItemDecoder decoder, byte[] encoded, int size)
        {
            // The item sits after a few other bytes, as it does inside a frame.
            var data = new byte[] { 9, 9, 9 }.Concat(encoded).ToArray();
            var output = new byte[size];
            Assert.Equal(size, decoder.DecodeItem(data, 3, encoded.Length, output));
            return output;
        }

        static byte[] Pattern(int length, int seed)
        {
            return Enumerable.Range(0, length).Select(i => (byte)((i * 7 + seed) % 50 + 100)).ToArray();
        }

        [Fact]
        public void Bitmap_BackgroundSubtractedLz4Item_RoundTrips()
        {
            var frame = Pattern(4 * 2 * 3, 1);
            var encoder = new BitmapItemEncoder(true, new BitmapItemHeader { Width = 4, Height = 2, BitmapFormat = BitmapFormat.Rgb24 });
            var decoder = new BitmapItemDecoder(encoder.EncodedHeader, encoder.EncodedTail);

            Assert.Equal(CodecTypeId.BitmapSubtractedBackgroundLz4, decoder.TypeId);
            Assert.True(decoder.IsBackgroundSubtracted);
            Assert.Equal(BitmapFormat.Rgb24, decoder.BitmapFormat);
            Assert.Equal(frame, Decode(decoder, Encode(encoder, frame), frame.Length));
        }

        [Fact]
        public void Bitmap_LzfItem_DecodesLiteralsAndBackReferences()
        {
            var header = new BitmapItemEncoder(false, new BitmapItemHeader { Width = 3, Height = 1, BitmapFormat = BitmapFormat.Bgr24 }).EncodedHeader;
            var itemHeader = new ItemHeader { TypeId = (short)CodecTypeId.BitmapSubtractedBackgroundLzf, Data = header.Data };
            var decoder = new BitmapItemDecoder(itemHeader, new ItemTail());

            // Three literals "abc", then 6 bytes copied from 3 back (overlapping its own output).
            var lzf = new byte[] { 2, (byte)'a', (byte)'b', (byte)'c', (4 << 5) | 0, 2 };
            Assert.Equal("abcabcabc".Select(c => (byte)c).ToArray(), Decode(decoder, lzf, 9));
        }

        [Fact]
        public void Depth_Lz4ItemAndBackground_RoundTrip()
        {
            var mean = Pattern(4 * 3 * 2, 2);
            var header = new DepthItemHeader
            {
                Width = 4, Height = 3,
                HorizontalFovInDegrees = 58,
                Background = new BackgroundData(mean, Enumerable.Reverse(mean).ToArray()),
                DepthToColorApproximation = new DepthToColorApproximation { DepthCoefficient = 2, HorizontalXCoefficient = 1, VerticalYCoefficient = 1 }
            };
            var encoder = new DepthItemEncoder(true, header);
            var decoder = new DepthItemDecoder(encoder.EncodedHeader, encoder.EncodedTail);

            Assert.True(decoder.IsBackgroundSubtracted);
            Assert.Equal(58, decoder.Header.HorizontalFovInDegrees);
            Assert.Null(decoder.Header.VerticalFovInDegrees);
            Assert.Equal(mean, decoder.Background.Mean);
            Assert.Equal(Enumerable.Reverse(mean), decoder.Background.Max);
            Assert.Equal(2, decoder.Header.DepthToColorApproximation.DepthCoefficient);

            var depth = Enumerable.Range(0, 12).Select(i => (ushort)(1000 + 37 * i)).ToArray();
            var bytes = new byte[24];
            Buffer.BlockCopy(depth, 0, bytes, 0, 24);
            var encoded = Encode(encoder, bytes);
            var output = new ushort[12];
            Assert.Equal(12, decoder.DecodeItem(encoded, 0, encoded.Length, output));
            Assert.Equal(depth, output);
        }

        [Fact]
        public void Depth_ItemOfWrongSize_IsAFormatError()
        {
            var encoder = new DepthItemEncoder(false, new DepthItemHeader { Width = 4, Height = 3 });
            var decoder = new DepthItemDecoder(encoder.EncodedHeader, encoder.EncodedTail);
            var encoded = Encode(encoder, new byte[10]);
            Assert.Throws<global::ellaZa.FileFormatException>(() => decoder.DecodeItem(encoded, 0, encoded.Length, new byte[24]));
        }

        [Fact]
        public void Yuv_Item_RoundTripsAndConvertsToBgr()
        {
            var header = new YuvItemHeader { Width = 2, Height = 2, YuvSampling = YuvSampling.Yuv422 };
            Assert.Equal(8, header.ItemDataSizeInBytes);
            // Y0 U Y1 V: a grey pair, then a pair of pure red.
            var frame = new byte[] { 128, 128, 128, 128, 76, 85, 76, 255 };
            var encoder = new YuvItemEncoder(true, header);
            var decoder = new YuvItemDecoder(encoder.EncodedHeader, encoder.EncodedTail);
            Assert.Equal(YuvSampling.Yuv422, decoder.Header.YuvSampling);
            var decoded = Decode(decoder, Encode(encoder, frame), 8);
            Assert.Equal(frame, decoded);

            var bgr = new byte[2 * 2 * 4];
            ImageConverters.YuyvToBgr(decoded, 2, 2, bgr, 4);
            Assert.Equal(new byte[] { 128, 128, 128, 255 }, bgr.Take(4));
            Assert.Equal(new byte[] { 0, 0, 254, 255 }, bgr.Skip(12).Take(4));
        }

        [Fact]
        public void Bayer_ItemRoundTripsAndDemosaicsByPattern()
        {
            // A uniform scene: red 200, green 100, blue 50, sampled through each pattern.
            foreach (var pattern in new[] { BayerPattern.Rggb, BayerPattern.Grbg })
            {
                var mosaic = new byte[4 * 4];
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 4; x++)
                    {
                        bool redRow = y % 2 == 0, redColumn = x % 2 == (pattern == BayerPattern.Rggb ? 0 : 1);
                        mosaic[y * 4 + x] = (byte)(redRow && redColumn ? 200 : !redRow && !redColumn ? 50 : 100);
                    }
                var encoder = new BayerItemEncoder(true, new BayerItemHeader { Width = 4, Height = 4, BayerPattern = pattern });
                var decoder = new BayerItemDecoder(encoder.EncodedHeader, encoder.EncodedTail);
                var decoded = Decode(decoder, Encode(encoder, mosaic), 16);
                Assert.Equal(mosaic, decoded);

                var producer = new BayerImageProducer(decoder.Header);
                var source = producer.CreateSourceBuffer();
                source.AccessBits(bits => Buffer.BlockCopy(decoded, 0, bits, 0, 16));
                producer.ProduceImageFromBuffer(source);
                Assert.Equal(BitmapFormat.Bgr32, producer.LastImage.Info.Format);
                producer.LastImage.AccessBits(bits =>
                    Assert.Equal(Enumerable.Repeat(new byte[] { 50, 100, 200, 255 }, 16).SelectMany(p => p), bits));
            }
        }

        [Fact]
        public void Jpeg_ItemAndBackground_RoundTripWithinJpegLoss()
        {
            var frame = Enumerable.Range(0, 16 * 8).SelectMany(i => new byte[] { 40, (byte)(100 + i % 16), 200 }).ToArray();
            var header = new JpegItemHeader { Width = 16, Height = 8, CompressionQualityFrom1To100 = 95, Background = new BackgroundData(frame, frame) };
            var encoder = new JpegItemEncoder(header, BitmapFormat.Bgr24, new JpegCompressorFactory().Create());
            var decoder = new JpegItemDecoder(encoder.EncodedHeader, encoder.EncodedTail, new JpegDecompressorFactory().Create(BitmapFormat.Bgr24));

            Assert.Equal(95, decoder.Header.CompressionQualityFrom1To100);
            AssertClose(frame, decoder.Background.Mean, 8);
            var encoded = Encode(encoder, frame);
            Assert.Equal(0xFF, encoded[0]);
            Assert.Equal(0xD8, encoded[1]);
            AssertClose(frame, Decode(decoder, encoded, frame.Length), 8);
        }

        [Fact]
        public void BayerJpeg_ItemRoundTripsWithinJpegLoss()
        {
            var mosaic = Enumerable.Range(0, 16 * 16).Select(i => (byte)((i / 16) % 2 == 0 ? (i % 2 == 0 ? 200 : 100) : (i % 2 == 0 ? 100 : 50))).ToArray();
            var header = new BayerJpegItemHeader { Width = 16, Height = 16, BayerPattern = BayerPattern.Rggb, CompressionQualityFrom1To100 = 90 };
            var encoder = new BayerJpegItemEncoder(header, new JpegCompressor());
            var decoder = new BayerJpegItemDecoder(encoder.EncodedHeader, encoder.EncodedTail, new JpegDecompressor(BitmapFormat.Gray8));

            Assert.Equal(BayerPattern.Rggb, decoder.Header.BayerPattern);
            AssertClose(mosaic, Decode(decoder, Encode(encoder, mosaic), mosaic.Length), 3);
        }

        [Fact]
        public void JpegAfterImageProducer_StoresTheProducedImageAsJpeg()
        {
            // A uniform RGGB mosaic (red 200, green 100, blue 50) is demosaiced, then stored as JPEG.
            var mosaic = Enumerable.Range(0, 16 * 16).Select(i => (byte)((i / 16) % 2 == 0 ? (i % 2 == 0 ? 200 : 100) : (i % 2 == 0 ? 100 : 50))).ToArray();
            var header = new BayerItemHeader { Width = 16, Height = 16, BayerPattern = BayerPattern.Rggb, Background = new BackgroundData(mosaic, mosaic) };
            var encoder = new global::ellaZa.Compression.JpegAfterImageProducerItemEncoder(header, 95, new BayerImageProducer(header), new JpegCompressor());
            var decoder = new JpegItemDecoder(encoder.EncodedHeader, encoder.EncodedTail, new JpegDecompressor(BitmapFormat.Bgr24));

            var expected = Enumerable.Repeat(new byte[] { 50, 100, 200 }, 16 * 16).SelectMany(p => p).ToArray();
            AssertClose(expected, decoder.Background.Mean, 4);
            AssertClose(expected, Decode(decoder, Encode(encoder, mosaic), expected.Length), 4);
        }

        [Fact]
        public void Gyro_ItemCarriesRotationTimeStampAndRawPackets()
        {
            var writer = new GyroBinaryWriter(3, 10);
            var encoder = new GyroItemEncoder(new GyroItemHeader { HasMagnitometer = true, MaxItemDataSizeInBytes = writer.SizeInBytes, CalibrationInformation = "cal" });
            writer.SetRotationAndItsTimeStamp(new Quaternion(0.5, 0.1, 0.2, 0.3), TimeSpan.FromTicks(1234));
            Assert.True(writer.AppendRawDataPacket(TimeSpan.FromTicks(5), new byte[] { 0, 1, 2, 3 }, 1, 3));
            var encoded = new byte[writer.SizeInBytes];
            var length = writer.Flush(encoder, encoded);

            var reader = new GyroBinaryReader(new GyroItemDecoder(encoder.EncodedHeader, encoder.EncodedTail));
            Assert.Equal("cal", reader.Decoder.Header.CalibrationInformation);
            reader.Decode(encoded, 0, length);
            Assert.Equal(new Quaternion(0.5, 0.1, 0.2, 0.3), reader.Rotation);
            Assert.Equal(TimeSpan.FromTicks(1234), reader.RotationTimeStamp);
            var packet = reader.RawDataItems.Single();
            Assert.Equal(TimeSpan.FromTicks(5), packet.TimeStamp);
            Assert.Equal(new byte[] { 1, 2, 3 }, packet.RawDataPackage);

            // Old (upside-down) hardware: the X and Z axes are flipped on reading.
            var oldItemHeader = new ItemHeader { TypeId = (short)CodecTypeId.GyroQuaternionUpsideDown, Data = encoder.EncodedHeader.Data };
            var oldReader = new GyroBinaryReader(new GyroItemDecoder(oldItemHeader, new ItemTail()));
            oldReader.Decode(encoded, 0, length);
            Assert.Equal(new Quaternion(0.5, -0.1, 0.2, -0.3), oldReader.Rotation);
        }

        [Fact]
        public void Sound_ItemAndHeader_RoundTrip()
        {
            var encoder = new SoundItemEncoder(new SoundItemHeader { Channels = 2, FrequencyHz = 8000, BytesPerChannel = 2 });
            var decoder = new SoundItemDecoder(encoder.EncodedHeader, encoder.EncodedTail);
            Assert.Equal(2, decoder.Header.Channels);
            Assert.Equal(8000 * 2 * 2 * 3, decoder.Header.MaxItemSizeInBytes);
            var samples = Pattern(40, 3);
            Assert.Equal(samples, Decode(decoder, Encode(encoder, samples), samples.Length));
        }

        static void AssertClose(byte[] expected, byte[] actual, int tolerance)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.InRange(actual[i], expected[i] - tolerance, expected[i] + tolerance);
        }
    }
}

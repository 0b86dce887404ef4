using System;
using cytaRia.Imaging;
using ellaZa.Background;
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
using ellaZa.Format;
using ellaZa.Properties;

namespace ellaZa.Player
{
    /// <summary>
    /// Builds the player's channel for an item from its type id: the decoder, the image producer
    /// (Bitmap, JPEG, Bayer and Bayer-JPEG items; YUV and depth items have none) and the background
    /// subtractor and restorer. JPEG items are supported only when a decompressor factory is given.
    /// </summary>
    internal class ChannelFactory
    {
        private readonly IJpegDecompressorFactory jpegDecompressorFactory;

        public ChannelFactory(IJpegDecompressorFactory jpegDecompressorFactory)
        {
            this.jpegDecompressorFactory = jpegDecompressorFactory;
        }

        public bool IsSupportedItemType(short typeId)
        {
            switch ((CodecTypeId)typeId)
            {
                case CodecTypeId.Jpeg:
                case CodecTypeId.BayerJpeg:
                    return jpegDecompressorFactory != null;
                case CodecTypeId.BitmapUncompressed:
                case CodecTypeId.BitmapSubtractedBackgroundLzf:
                case CodecTypeId.BitmapSubtractedBackgroundLz4:
                case CodecTypeId.BayerUncompressed:
                case CodecTypeId.BayerSubtractedBackgroundLzf:
                case CodecTypeId.BayerSubtractedBackgroundLz4:
                case CodecTypeId.YuvUncompressed:
                case CodecTypeId.YuvSubtractedBackgroundLzf:
                case CodecTypeId.YuvSubtractedBackgroundLz4:
                case CodecTypeId.DepthLzf:
                case CodecTypeId.DepthSubtractedBackgroundLzf:
                case CodecTypeId.DepthLz4:
                case CodecTypeId.DepthSubtractedBackgroundLz4:
                case CodecTypeId.GyroQuaternionUpsideDown:
                case CodecTypeId.GyroQuaternion:
                    return true;
                default:
                    return false;
            }
        }

        public IChannel CreateChannel(int trackIndex, int itemIndex, IItemHeaderReadonly header, IDataReadonly tail)
        {
            var typeId = (CodecTypeId)header.TypeId;
            switch (typeId)
            {
                case CodecTypeId.BitmapUncompressed:
                case CodecTypeId.BitmapSubtractedBackgroundLzf:
                case CodecTypeId.BitmapSubtractedBackgroundLz4:
                {
                    var decoder = new BitmapItemDecoder(header, tail);
                    return CreateVideoChannel(trackIndex, itemIndex, header, Resources.BitmapChannelName, decoder,
                        new BitmapImageProducer(decoder.Header, decoder.BitmapFormat),
                        new BitmapBackgroundSubtractor(decoder.Background, decoder.BitmapFormat, decoder.ItemWidth, decoder.ItemHeight),
                        new BitmapBackgroundRestorer(decoder.Background, decoder.BitmapFormat));
                }
                case CodecTypeId.Jpeg:
                {
                    var decoder = new JpegItemDecoder(header, tail, jpegDecompressorFactory.Create(BitmapFormat.Bgr32));
                    return CreateVideoChannel(trackIndex, itemIndex, header, Resources.JpegChannelName, decoder,
                        new BitmapImageProducer(decoder.Header, decoder.BitmapFormat),
                        new BitmapBackgroundSubtractor(decoder.Background, decoder.BitmapFormat, decoder.ItemWidth, decoder.ItemHeight),
                        new BitmapBackgroundRestorer(decoder.Background, decoder.BitmapFormat));
                }
                case CodecTypeId.BayerUncompressed:
                case CodecTypeId.BayerSubtractedBackgroundLzf:
                case CodecTypeId.BayerSubtractedBackgroundLz4:
                {
                    var decoder = new BayerItemDecoder(header, tail);
                    var pattern = decoder.Header.BayerPattern;
                    return CreateVideoChannel(trackIndex, itemIndex, header, Resources.BayerChannelName, decoder,
                        new BayerImageProducer(decoder.Header),
                        new BayerBackgroundSubtractor(decoder.Background, decoder.ItemWidth, decoder.ItemHeight, pattern),
                        new BayerBackgroundRestorer(decoder.Background, decoder.ItemWidth, decoder.ItemHeight, pattern));
                }
                case CodecTypeId.BayerJpeg:
                {
                    // The Bayer mosaic travels as a Gray8 tile image, so JPEG is decoded to Gray8.
                    var decoder = new BayerJpegItemDecoder(header, tail, jpegDecompressorFactory.Create(BitmapFormat.Gray8));
                    var pattern = decoder.Header.BayerPattern;
                    return CreateVideoChannel(trackIndex, itemIndex, header, Resources.BayerJpegChannelName, decoder,
                        new BayerImageProducer(decoder.Header, pattern),
                        new BayerBackgroundSubtractor(decoder.Background, decoder.ItemWidth, decoder.ItemHeight, pattern),
                        new BayerBackgroundRestorer(decoder.Background, decoder.ItemWidth, decoder.ItemHeight, pattern));
                }
                case CodecTypeId.YuvUncompressed:
                case CodecTypeId.YuvSubtractedBackgroundLzf:
                case CodecTypeId.YuvSubtractedBackgroundLz4:
                {
                    var decoder = new YuvItemDecoder(header, tail);
                    var sampling = decoder.Header.YuvSampling;
                    return CreateVideoChannel(trackIndex, itemIndex, header, Resources.YuvChannelName, decoder, null,
                        new YuvBackgroundSubtractor(decoder.Background, decoder.ItemWidth, decoder.ItemHeight, sampling),
                        new YuvBackgroundRestorer(decoder.Background, decoder.ItemWidth, decoder.ItemHeight, sampling));
                }
                case CodecTypeId.DepthLzf:
                case CodecTypeId.DepthSubtractedBackgroundLzf:
                case CodecTypeId.DepthLz4:
                case CodecTypeId.DepthSubtractedBackgroundLz4:
                {
                    var decoder = new DepthItemDecoder(header, tail);
                    return CreateVideoChannel(trackIndex, itemIndex, header, Resources.DepthChannelName, decoder, null,
                        new DepthBackgroundSubtractor(decoder.Background),
                        new DepthBackgroundRestorer(decoder.Background));
                }
                case CodecTypeId.GyroQuaternionUpsideDown:
                case CodecTypeId.GyroQuaternion:
                    return new GyroChannel(trackIndex, itemIndex, header.DeviceModel, header.UniqueDeviceName,
                        string.Format(Resources.GyroChannelName, typeId), new GyroItemDecoder(header, tail));
                default:
                    throw new NotSupportedException(string.Format(Resources.ItemTypeNotSupported, header.TypeId));
            }
        }

        /// <summary>
        /// The subtractor and restorer work in place on whole frames, so they are used only when
        /// the item carries a background of one full frame.
        /// </summary>
        private static VideoChannel CreateVideoChannel(int trackIndex, int itemIndex, IItemHeaderReadonly header, string channelName,
            IImageLikeItemDecoder decoder, IImageProducer producer, IBackgroundSubtractor subtractor, IBackgroundRestorer restorer)
        {
            var mean = decoder.Background.Mean;
            var visualizer = mean != null && mean.Length == decoder.ItemDataSizeInBytes
                ? new BackgroundVisualizer(decoder.IsBackgroundSubtracted, subtractor, restorer)
                : new BackgroundVisualizer(decoder.IsBackgroundSubtracted, null, null);
            return new VideoChannel(trackIndex, itemIndex, header.DeviceModel, header.UniqueDeviceName,
                string.Format(channelName, (CodecTypeId)header.TypeId), decoder, producer, visualizer);
        }
    }
}

using System;
using cytaRia;
using ellaZa.Codecs;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Player
{
    /// <summary>
    /// Image-like channel (colour or depth): its decoder, the buffer it decodes into, the
    /// background visualizer applied to that buffer and, where the item has one, the producer
    /// that turns it into an image.
    /// </summary>
    public class VideoChannel : IChannel
    {
        private IRenderer renderer;

        internal VideoChannel(int trackIndex, int itemIndex, string deviceModel, string deviceName, string channelKind,
            IImageLikeItemDecoder decoder, IImageProducer producer, BackgroundVisualizer backgroundVisualizer)
        {
            TrackIndex = trackIndex;
            ItemIndex = itemIndex;
            DeviceModel = deviceModel;
            DeviceName = deviceName;
            ChannelKind = channelKind;
            Decoder = decoder;
            Producer = producer;
            BackgroundVisualizer = backgroundVisualizer;

            // The producer's own source buffer is used where there is one, so produced images can
            // share it.
            Buffer = producer != null ? producer.CreateSourceBuffer() : new LockableBuffer(decoder.ItemDataSizeInBytes);
        }

        #region IChannel Members

        public int TrackIndex { get; private set; }

        public int ItemIndex { get; private set; }

        public string DeviceModel { get; private set; }

        public string DeviceName { get; private set; }

        public string ChannelKind { get; private set; }

        /// <summary>
        /// Accepts null, an IDecodedRenderer, or an IImageRenderer when the channel has a producer;
        /// anything else throws. RendererChanged is raised only when the reference changes.
        /// </summary>
        public IRenderer Renderer
        {
            get { return renderer; }
            set
            {
                if (value != null && !(value is IDecodedRenderer) && !(value is IImageRenderer && Producer != null))
                    throw new ArgumentOutOfRangeException("value");
                if (value != renderer)
                {
                    renderer = value;
                    this.RaiseEvent(RendererChanged);
                }
            }
        }

        public event EventHandler RendererChanged;

        IItemDecoder IChannel.Decoder
        {
            get { return Decoder; }
        }

        #endregion

        public IImageLikeItemHeaderReadonly ItemHeader { get { return Decoder.Header; } }

        public BackgroundVisualizer BackgroundVisualizer { get; private set; }

        internal IImageLikeItemDecoder Decoder { get; private set; }

        internal IImageProducer Producer { get; private set; }

        internal ILockableBits Buffer { get; private set; }
    }
}

/*
 * Describes one gyro channel: its track and item indexes, device model and name, and kind. It also
 * holds the decoder for its items and a GyroBinaryReader built over that decoder in the
 * constructor. The renderer slot is the only mutable state; it accepts only gyro renderers and
 * raises RendererChanged when it changes. ItemHeader reads through the decoder, so it reflects
 * whatever header the decoder currently holds.
 */
using System;
using cytaRia;
using ellaZa.Codecs.Gyro;
using ellaZa.Codecs;

namespace ellaZa.Player
{
    public class GyroChannel : IChannel
    {
        private readonly int trackIndex;
        private readonly int itemIndex;
        private readonly string deviceModel;
        private readonly string deviceName;
        private readonly string channelKind;
        private IRenderer renderer;

        internal GyroChannel(int trackIndex, int itemIndex, string deviceModel, string deviceName, string channelKind, GyroItemDecoder decoder)
        {
            this.trackIndex = trackIndex;
            this.itemIndex = itemIndex;
            this.deviceModel = deviceModel;
            this.deviceName = deviceName;
            this.channelKind = channelKind;
            this.decoder = decoder;

            gyroBinaryReader = new GyroBinaryReader(decoder);
        }

        #region IChannel Members

        public int TrackIndex
        {
            get { return trackIndex; }
        }

        public int ItemIndex
        {
            get { return itemIndex; }
        }

        public string DeviceModel
        {
            get { return deviceModel; }
        }

        public string DeviceName
        {
            get { return deviceName; }
        }

        public string ChannelKind
        {
            get { return channelKind; }
        }

        public IRenderer Renderer
        {
            get { return renderer; }
            set
            {
                // Null clears the renderer. Any non-null value that is not an IGyroRenderer is
                // rejected before the field is touched.
                if (value != null && !(value is IGyroRenderer))
                    throw new ArgumentOutOfRangeException("value");
                // Reference comparison: assigning the renderer that is already set raises no
                // event.
                if (value != renderer)
                {
                    renderer = value;
                    this.RaiseEvent(RendererChanged);
                }
            }
        }

        public event EventHandler RendererChanged;

        #endregion

        public IGyroItemHeaderReadonly ItemHeader { get { return Decoder.Header; } }

        #region Private decoder field.
        private readonly GyroItemDecoder decoder;

        internal GyroItemDecoder Decoder
        {
            get { return decoder; }
        }

        /// <summary>
        /// The explicit implementation gives IChannel callers the decoder as IItemDecoder, while
        /// internal code gets the GyroItemDecoder type.
        /// </summary>
        IItemDecoder IChannel.Decoder
        {
            get { return Decoder; }
        }
        #endregion

        #region Private GyroBinaryReader field.
        private readonly GyroBinaryReader gyroBinaryReader;

        internal GyroBinaryReader GyroBinaryReader
        {
            get { return gyroBinaryReader; }
        }
        #endregion
    }
}

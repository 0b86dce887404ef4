/*
 * One playable track item: track and item indexes, device model, name and kind, its IItemDecoder,
 * and a settable IRenderer paired with a RendererChanged event.
 */
using System;

namespace ellaZa.Player
{
    public interface IChannel
    {
        int TrackIndex { get; }

        int ItemIndex { get; }

        string DeviceModel { get; }

        string DeviceName { get; }

        string ChannelKind { get; }

        Codecs.IItemDecoder Decoder { get; }

        IRenderer Renderer
        {
            get;
            set;
        }

        event EventHandler RendererChanged;
    }
}

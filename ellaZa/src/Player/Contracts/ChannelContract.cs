/*
 * Code Contracts contract class for IChannel; the rewriter copies Contract calls from such a class
 * into the interface's implementers. No member here states any condition, so the throwing bodies
 * and the event only let the abstract class compile against the interface.
 */
using System;
using ellaZa.Codecs;

namespace ellaZa.Player.Contracts
{
    [System.Diagnostics.Contracts.ContractClassFor(typeof(IChannel))]
    abstract class ChannelContract : IChannel
    {
        #region IChannel Members

        public int TrackIndex
        {
            get { throw new NotImplementedException(); }
        }

        public int ItemIndex
        {
            get { throw new NotImplementedException(); }
        }

        public string DeviceModel
        {
            get { throw new NotImplementedException(); }
        }

        public string DeviceName
        {
            get { throw new NotImplementedException(); }
        }

        public string ChannelKind
        {
            get { throw new NotImplementedException(); }
        }

        public IItemDecoder Decoder
        {
            get { throw new NotImplementedException(); }
        }

        public IRenderer Renderer
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public event EventHandler RendererChanged;

        #endregion
    }
}

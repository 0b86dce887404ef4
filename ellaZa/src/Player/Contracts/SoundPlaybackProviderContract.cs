/*
 * Code Contracts contract class for ISoundPlaybackProvider. Neither factory, forward or backward,
 * puts any condition on frequencyHz, bytesPerChannel or channels.
 */
using System;

namespace ellaZa.Player.Contracts
{
    [System.Diagnostics.Contracts.ContractClassFor(typeof(ISoundPlaybackProvider))]
    abstract class SoundPlaybackProviderContract : ISoundPlaybackProvider
    {
        #region ISoundPlaybackProvider Members

        public ISoundPlaybackEngine CreateEngineForward(int frequencyHz, int bytesPerChannel, int channels)
        {
            throw new NotImplementedException();
        }

        public ISoundPlaybackEngine CreateEngineBackward(int frequencyHz, int bytesPerChannel, int channels)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

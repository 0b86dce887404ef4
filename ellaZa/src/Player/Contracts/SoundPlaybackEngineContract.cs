/*
 * Code Contracts contract class for ISoundPlaybackEngine, with members grouped in regions named
 * after the interfaces they come from. Only one condition is declared: TotalReadInBytes ensures
 * its result is at least CurrentPositionInBytes, which the rewriter applies to every implementer's
 * getter. The other members carry no contract. They throw, or in AddDataPortion's case do nothing,
 * only to satisfy the interface.
 */
using System;
using System.Diagnostics.Contracts;

namespace ellaZa.Player.Contracts
{
    [ContractClassFor(typeof(ISoundPlaybackEngine))]
    abstract class SoundPlaybackEngineContract : ISoundPlaybackEngine
    {
        #region ISoundPlaybackEngine Members

        public void AddDataPortion(byte[] data, int offset, int count)
        {
        }

        public void Run()
        {
            throw new NotImplementedException();
        }

        public double Volume
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region IPlayEngine Members

        public int MaxBufferSizeInBytes
        {
            get { throw new NotImplementedException(); }
        }

        public double MaxBufferSizeInSeconds
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public int UsedBufferSizeInBytes
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public double UsedBufferSizeInSeconds
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public double LatencyInSeconds
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region IPositionablePlayEngine Members

        public int RateInBytesPerSecond
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public long CurrentPositionInBytes
        {
            get { throw new NotImplementedException(); }
        }

        public double CurrentPositionInSeconds
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public long TotalReadInBytes
        {
            get
            {
                // Postcondition: bytes read can never trail the playback position. For example, a
                // position of 44,100 bytes requires a total read of 44,100 or more.
                // Contract.Ensures must come before the other statements of the body, so it
                // precedes the throw.
                Contract.Ensures(Contract.Result<long>() >= CurrentPositionInBytes);
                throw new NotImplementedException();
            }
        }

        public double TotalReadInSeconds
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

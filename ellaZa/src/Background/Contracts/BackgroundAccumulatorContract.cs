/*
 * Abstract implementation of IBackgroundAccumulator with no state, where SizeInBytes, Add and
 * GetResult all throw NotImplementedException.
 */
using System;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background.Contracts
{
    abstract class BackgroundAccumulatorContract : IBackgroundAccumulator
    {

        public int SizeInBytes
        {
            get { throw new NotImplementedException(); }
        }

        public void Add(byte[] frameData)
        {
            throw new NotImplementedException();
        }

        public BackgroundData GetResult()
        {
            throw new NotImplementedException();
        }
    }
}

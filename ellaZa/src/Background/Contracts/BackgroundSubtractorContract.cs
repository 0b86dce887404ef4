/*
 * Abstract implementation of IBackgroundSubtractor with no state; both Background and Subtract
 * throw NotImplementedException when called.
 */
using System;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background.Contracts
{
    abstract class BackgroundSubtractorContract : IBackgroundSubtractor
    {
        public BackgroundData Background
        {
            get { throw new NotImplementedException(); }
        }

        public void Subtract(byte[] srcData, int length, byte[] dstData)
        {
            throw new NotImplementedException();
        }
    }
}

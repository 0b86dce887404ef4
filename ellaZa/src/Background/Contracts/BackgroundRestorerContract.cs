/*
 * Abstract implementation of IBackgroundRestorer with no state; both Background and Restore throw
 * NotImplementedException.
 */
using System;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background.Contracts
{
    abstract class BackgroundRestorerContract : IBackgroundRestorer
    {

        public BackgroundData Background
        {
            get { throw new NotImplementedException(); }
        }

        public void Restore(byte[] srcData, byte[] dstData)
        {
            throw new NotImplementedException();
        }
    }
}

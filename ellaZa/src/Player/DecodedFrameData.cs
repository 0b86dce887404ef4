/*
 * Pairs an item header with the buffer holding its decoded bytes, and forwards every ILockableBits
 * call to that buffer.
 */
using System;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Player
{
    internal class DecodedFrameData : IDecodedFrameData
    {
        private readonly IImageLikeItemHeaderReadonly itemHeader;

        private readonly ILockableBits buffer;

        public DecodedFrameData(IImageLikeItemHeaderReadonly itemHeader, ILockableBits buffer = null)
        {
            this.itemHeader = itemHeader;
            // Without a supplied buffer, a fresh one is sized from the header's
            // ItemDataSizeInBytes, so the header must not be null in that case.
            this.buffer = buffer ?? new LockableBuffer(itemHeader.ItemDataSizeInBytes);
        }

        #region IDecodedFrameData Members

        public IImageLikeItemHeaderReadonly ItemHeader
        {
            get { return itemHeader; }
        }

        #endregion

        #region ILockableBits Members

        public byte[] LockBits()
        {
            return buffer.LockBits();
        }

        public void UnlockBits()
        {
            buffer.UnlockBits();
        }

        public void AccessBits(Action<byte[]> bitsAccessor)
        {
            buffer.AccessBits(bitsAccessor);
        }

        #endregion
    }
}

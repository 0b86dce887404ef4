/*
 * Code Contracts contract class for IDecodedFrameData. The header getter states no condition, and
 * the ILockableBits members are left abstract instead of being given contract bodies.
 */
using System;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Player.Contracts
{
    [System.Diagnostics.Contracts.ContractClassFor(typeof(IDecodedFrameData))]
    abstract class DecodedFrameDataContract : IDecodedFrameData
    {
        #region IDecodedFrameData Members

        public IImageLikeItemHeaderReadonly ItemHeader
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region ILockableBits Members

        public abstract byte[] LockBits();

        public abstract void UnlockBits();

        public abstract void AccessBits(Action<byte[]> bitsAccessor);

        #endregion

    }
}

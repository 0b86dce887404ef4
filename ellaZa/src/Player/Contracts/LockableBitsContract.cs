/*
 * Code Contracts contract class for ILockableBits, whose three members state no preconditions or
 * postconditions. The throwing bodies exist so the class implements the interface.
 */
using System;

namespace ellaZa.Player.Contracts
{
    [System.Diagnostics.Contracts.ContractClassFor(typeof(ILockableBits))]
    abstract class LockableBitsContract : ILockableBits
    {
        #region ILockableBits Members

        public byte[] LockBits()
        {
            throw new NotImplementedException();
        }

        public void UnlockBits()
        {
            throw new NotImplementedException();
        }

        public void AccessBits(Action<byte[]> bitsAccessor)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

/*
 * A fixed-size byte array guarded by a monitor. LockBits enters the monitor and returns the array,
 * and UnlockBits exits it, so the two must be called in pairs on the same thread.
 */
using System;

namespace ellaZa.Player
{
    internal class LockableBuffer : ILockableBits
    {
        private readonly byte[] data;
        private readonly object syncObj = new object();

        public LockableBuffer(int size)
        {
            // A negative size throws OverflowException.
            data = new byte[size];
        }

        public int Size { get { return data.Length; } }

        public void AccessBits(Action<byte[]> bitsAccessor)
        {
            lock (syncObj)
                bitsAccessor(data);
        }

        public byte[] LockBits()
        {
            System.Threading.Monitor.Enter(syncObj);
            return data;
        }

        public void UnlockBits()
        {
            System.Threading.Monitor.Exit(syncObj);
        }
    }
}

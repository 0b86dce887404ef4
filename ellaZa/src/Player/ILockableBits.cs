/*
 * Exposes a byte array either through LockBits and UnlockBits or through a callback.
 */
using System;

namespace ellaZa.Player {
	public interface ILockableBits {
		byte[] LockBits();
		void UnlockBits();
		void AccessBits( Action<byte[]> bitsAccessor );
	}
}

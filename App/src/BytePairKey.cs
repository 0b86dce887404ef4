/*
 * Pairs two byte arrays into a key that compares and hashes by array contents rather than by
 * reference, so it can serve as a dictionary key. Empty holds two null arrays, and IsEmpty treats
 * null and zero-length arrays alike. Equality and hashing are both delegated to BinaryExtensions.
 */
using System;


public struct BytePairKey : IEquatable<BytePairKey>
{
    //========================================================================
    // Fields
    public readonly byte[] primaryKey;

    public readonly byte[] secondaryKey;

    //========================================================================
    // Constructors
    internal BytePairKey(int length)
    {
        // Both arrays are zero-filled and of equal length, ready to be written in place. The
        // readonly fields fix the array references, not their contents.
        this.primaryKey = new byte[length];
        this.secondaryKey = new byte[length];
    }

    public BytePairKey(byte[] primaryKey, byte[] secondaryKey)
    {
        this.primaryKey = primaryKey;
        this.secondaryKey = secondaryKey;
    }

    //========================================================================
    // Methods
    public static readonly BytePairKey Empty = new BytePairKey(null, null);

    public bool IsEmpty()
    {
        // The key is empty only when both arrays are null or zero-length. One non-empty array is
        // enough to make it non-empty.
        return (this.primaryKey == null || this.primaryKey.Length == 0) && (this.secondaryKey == null || this.secondaryKey.Length == 0);
    }

    public override bool Equals(object other)
    {
        return other != null && other is BytePairKey && this.Equals((BytePairKey)other);
    }

    public bool Equals(BytePairKey other)
    {
        return BinaryExtensions.ByteArrayEquals(this.primaryKey, other.primaryKey) && BinaryExtensions.ByteArrayEquals(this.secondaryKey, other.secondaryKey);
    }

    public override int GetHashCode()
    {
        // XOR makes the hash independent of which array is primary, so swapped pairs collide.
        // Equals still tells them apart because it compares each slot separately.
        return BinaryExtensions.ByteArrayHash(this.primaryKey) ^ BinaryExtensions.ByteArrayHash(this.secondaryKey);
    }

    public static bool operator ==(BytePairKey left, BytePairKey right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(BytePairKey left, BytePairKey right)
    {
        return !left.Equals(right);
    }
}

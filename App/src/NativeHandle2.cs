/*
 * A SafeHandle that treats zero as invalid and compares by raw handle value. Two wrappers of the
 * same handle are equal even when their subclasses differ.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

internal abstract class NativeHandle2 : SafeHandle, IEquatable<NativeHandle2>
{
    /// <summary>
    /// Uses zero as the invalid value and owns the handle.
    /// </summary>
    protected NativeHandle2()
        : this(IntPtr.Zero, true)
    {
    }

    protected NativeHandle2(IntPtr invalidHandleValue, bool ownsHandle)
        : base(invalidHandleValue, ownsHandle)
    {
    }

    public override bool IsInvalid { get { return handle == IntPtr.Zero; } }

    public override string ToString()
    {
        return GetType().Name + ResourceStrings4.GetString(-194566019) + handle.ToString(ResourceStrings4.GetString(-194566027));
    }

    public override int GetHashCode()
    {
        // Folds the 64-bit value by XOR, so 0x1_0000_0002 gives 2 ^ 1 = 3.
        long value = handle.ToInt64();
        return (int)value ^ (int)(value >> 32);
    }

    public bool Equals(NativeHandle2 other)
    {
        if ((object)other == null)
            return false;

        return other.handle == handle;
    }

    public override bool Equals(object obj)
    {
        var other = obj as NativeHandle2;
        if ((object)other == null)
            return false;

        return Equals(other);
    }

    public static bool operator ==(NativeHandle2 lhs, NativeHandle2 rhs)
    {
        // The casts to object avoid calling this operator again. Two nulls are equal.
        if ((object)lhs == null)
            return (object)rhs == null;

        return lhs.Equals(rhs);
    }

    public static bool operator !=(NativeHandle2 lhs, NativeHandle2 rhs)
    {
        return !(lhs == rhs);
    }
}

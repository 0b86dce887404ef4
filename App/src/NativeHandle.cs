/*
 * Wraps a native animation object, created with a frame count or taken over from an existing
 * SafeDeviceHandle, in a RefCountedHandle. Every native call first goes through GetNativeObject,
 * which throws once the handle has been disposed. RefCountedHandle counts Dispose calls: only the
 * first disposes the value and raises Disposed, and equality and hashing on both classes come from
 * the wrapped value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SharpDX;

// Native animation object owned through a reference-counted handle.
internal sealed class NativeHandle : IDisposable, ISelfCopyable<NativeHandle>, IEquatable<NativeHandle>
{
    /// <summary>
    /// Assigned from a SafeDeviceHandle through RefCountedHandle's implicit conversion, which
    /// rejects null, invalid or closed handles.
    /// </summary>
    private readonly RefCountedHandle<SafeDeviceHandle> handle;

    /// <summary>
    /// Private; reached only through Wrap and CloneSelf.
    /// </summary>
    private NativeHandle(SafeDeviceHandle nativeHandle)
    {
        this.handle = nativeHandle;
    }

    public NativeHandle(int frameCount)
    {
        // Zero or negative counts are rejected before the native call; the count is passed as an
        // unsigned UIntPtr.
        if (frameCount <= 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194571948), ResourceStrings4.GetString(-194571921));
        }
        SafeDeviceHandle created;
        // The native result code goes to ErrorChecker.Verify before the created handle is wrapped.
        ErrorChecker.Verify(FbxNative.StbtFbxAnimationCreate(new UIntPtr((uint)frameCount), out created), ResourceStrings4.GetString(-194571901));
        this.handle = created;
    }

    internal static NativeHandle Wrap(SafeDeviceHandle nativeHandle)
    {
        return new NativeHandle(nativeHandle);
    }

    public void Dispose()
    {
        // Repeated calls reach the native object only once, because RefCountedHandle ignores every
        // Dispose after the first.
        this.handle.Dispose();
    }

    public NativeHandle CloneSelf()
    {
        // The clone gets its own RefCountedHandle, so disposing one wrapper does not mark the
        // other as disposed.
        return new NativeHandle(this.handle.Acquire().CloneSelf());
    }

    internal SafeDeviceHandle GetNativeObject()
    {
        // Acquire throws ObjectDisposedException after Dispose, which stops use of a released
        // handle before any FbxNative call.
        return this.handle.Acquire();
    }

    public int GetLength()
    {
        UIntPtr length;
        ErrorChecker.Verify(FbxNative.StbtFbxAnimationGetFrameCount(GetNativeObject(), out length), ResourceStrings4.GetString(-194571863));
        return (int)length.ToUInt32();
    }

    public string Name
    {
        get
        {
            return NativeStringReader.ReadNativeString<SafeDeviceHandle>(GetNativeObject(), new NativeStringReader.NativeStringQuery<SafeDeviceHandle>(FbxNative.StbtFbxAnimationGetName), ResourceStrings4.GetString(-194571850));
        }
        set
        {
            // Null is rejected here; an empty string is passed on to the native setter.
            if (value == null)
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194571811));
            }
            ErrorChecker.Verify(FbxNative.StbtFbxAnimationSetName(GetNativeObject(), value), ResourceStrings4.GetString(-194571800));
        }
    }

    public NativeItemList OpenView()
    {
        return new NativeItemList(this);
    }

    public bool Equals(NativeHandle other)
    {
        if ((object)other == null)
        {
            return false;
        }
        // Compares wrapped values, so two wrappers produced by Wrap around the same
        // SafeDeviceHandle are equal.
        return other.handle.Equals(this.handle);
    }

    public override bool Equals(object obj)
    {
        NativeHandle other = obj as NativeHandle;
        if ((object)other == null)
        {
            return false;
        }
        return Equals(other);
    }

    public override int GetHashCode()
    {
        // Taken from the same wrapped value as Equals, keeping the two consistent.
        return this.handle.GetHashCode();
    }

    public static bool operator ==(NativeHandle left, NativeHandle right)
    {
        // Two nulls are equal and a null left with a non-null right is not; otherwise Equals
        // handles a null right.
        if ((object)left == null && (object)right == null)
        {
            return true;
        }
        if ((object)left == null)
        {
            return false;
        }
        return left.Equals(right);
    }

    public static bool operator !=(NativeHandle left, NativeHandle right)
    {
        return !(left == right);
    }

    public override string ToString()
    {
        return this.handle.ToString();
    }
}

// Handle that disposes its value once and reports it.
internal sealed class RefCountedHandle<T> : IDisposable, IEquatable<RefCountedHandle<T>> where T : NativeHandle2
{
    /// <summary>
    /// Incremented atomically by Dispose; any value above zero means Dispose has run.
    /// </summary>
    private volatile int disposeCount;
    private readonly T value;

    public RefCountedHandle(T value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194566003));
        }
        if (value.IsInvalid || value.IsClosed)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194565992), ResourceStrings4.GetString(-194565981));
        }
        this.value = value;
    }

    public T Value
    {
        get
        {
            return this.value;
        }
    }

    public event EventHandler Disposed;

    public T Acquire()
    {
        ThrowIfDisposed();
        return Value;
    }

    public void Dispose()
    {
        // Only the call that moves the count from 0 to 1 continues, so concurrent calls dispose
        // the value and raise Disposed once.
        if (Interlocked.Increment(ref this.disposeCount) != 1)
        {
            return;
        }
        Value.Dispose();
        // The handler is copied to a local before the null check, so a handler removed
        // concurrently cannot cause a null call.
        EventHandler handler = Disposed;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    public bool IsReferenced()
    {
        // True as soon as Dispose has been called at least once.
        return this.disposeCount > 0;
    }

    public void ThrowIfDisposed()
    {
        if (this.disposeCount > 0)
        {
            // The message comes from Value.ToString(), which stays readable after disposal.
            throw new ObjectDisposedException(Value.ToString());
        }
    }

    public static implicit operator RefCountedHandle<T>(T value)
    {
        // Runs the constructor checks, so converting a null, invalid or closed value throws.
        return new RefCountedHandle<T>(value);
    }

    public override string ToString()
    {
        return Value.ToString();
    }

    public override int GetHashCode()
    {
        return Value.GetHashCode();
    }

    public bool Equals(RefCountedHandle<T> other)
    {
        if ((object)other == null)
        {
            return false;
        }
        return other.Value.Equals(Value);
    }

    public override bool Equals(object obj)
    {
        // The type test rejects both null and objects of other types.
        if (!(obj is RefCountedHandle<T>))
        {
            return false;
        }
        return Equals((RefCountedHandle<T>)obj);
    }

    public static bool operator ==(RefCountedHandle<T> left, RefCountedHandle<T> right)
    {
        if ((object)left == null && (object)right == null)
        {
            return true;
        }
        if ((object)left == null)
        {
            return false;
        }
        return left.Equals(right);
    }

    public static bool operator !=(RefCountedHandle<T> left, RefCountedHandle<T> right)
    {
        return !(left == right);
    }
}


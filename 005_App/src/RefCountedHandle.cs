using System;
using System.Threading;

// Handle that disposes its value once and reports it.
internal sealed class RefCountedHandle<T> : IDisposable, IEquatable<RefCountedHandle<T>> where T : NativeHandle2
{
    private volatile int disposeCount;
    private readonly T value;

    public RefCountedHandle(T value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194566003));
        }
        // Rejects handles that are already invalid or closed, so Value is always live until this
        // wrapper is disposed.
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
        // Fails after disposal so no caller gets a native object that has already been released.
        ThrowIfDisposed();
        return Value;
    }

    public void Dispose()
    {
        // Only the first Dispose call increments the count to 1, so the value is released and
        // Disposed is raised once even under concurrent calls.
        if (Interlocked.Increment(ref this.disposeCount) != 1)
        {
            return;
        }
        Value.Dispose();
        EventHandler handler = Disposed;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    public bool IsReferenced()
    {
        // Returns true once Dispose has run, since the count only ever grows from zero.
        return this.disposeCount > 0;
    }

    public void ThrowIfDisposed()
    {
        if (this.disposeCount > 0)
        {
            throw new ObjectDisposedException(Value.ToString());
        }
    }

    /// <summary>
    /// Lets a raw native handle be assigned straight to the field, as the NativeHandle constructors
    /// do.
    /// </summary>
    public static implicit operator RefCountedHandle<T>(T value)
    {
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
        // Equality and hashing go by the wrapped native value, not by this wrapper instance.
        return other.Value.Equals(Value);
    }

    public override bool Equals(object obj)
    {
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

using System;
using System.Threading;

/// <summary>
/// Gives locked access to a byte buffer.
/// </summary>
internal class LockedByteSource : IFrameBuffer
{
    /// <summary>
    /// Serialized message.
    /// </summary>
    private readonly byte[] messageBuffer;

    /// <summary>
    /// Object locked while the buffer is in use.
    /// </summary>
    private readonly object syncRoot = new object();

    /// <summary>
    /// Initializes a new instance of the <see cref="LockedByteSource"/> class.
    /// </summary>
    /// <param name="threadBytes">Buffer to guard.</param>
    public LockedByteSource(byte[] threadBytes)
    {
        messageBuffer = threadBytes;
    }

    /// <summary>
    /// Guards a new zero-filled buffer of the given length.
    /// </summary>
    public LockedByteSource(int length) : this(new byte[length])
    {
    }

    public int GetLength()
    {
        return messageBuffer.Length;
    }

    /// <summary>
    /// Runs the callback while holding the lock; the buffer should not be kept after the callback
    /// returns.
    /// </summary>
    public void Subscribe(Action<byte[]> fillMethod)
    {
        lock (syncRoot)
        {
            fillMethod.Invoke(messageBuffer);
        }
    }

    /// <summary>
    /// Returns with the lock held. Reset must be called afterwards on the same thread to release
    /// it.
    /// </summary>
    public byte[] GetData()
    {
        Monitor.Enter(syncRoot);
        return messageBuffer;
    }

    public void Reset()
    {
        Monitor.Exit(syncRoot);
    }
}

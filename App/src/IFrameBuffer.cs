using System;

public interface IFrameBuffer
{
    byte[] GetData();
    void Reset();
    void Subscribe(Action<byte[]> handler);
}
